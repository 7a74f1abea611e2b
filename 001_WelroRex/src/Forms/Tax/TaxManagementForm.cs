/*
 * Lets the user switch the active company between TR and EU tax modes and, in EU mode, maintain
 * its tax zones with their countries, its tax classes and its tax rules in three grids. Each data
 * operation opens its own short-lived SuiteDbContext, reads or writes, disposes it, and then
 * reloads the affected grid. Grid rows are therefore detached objects: the grid edits them in
 * place, and the CellValueChanged handlers copy the edits onto a row freshly found by ID. The
 * company scope is read from MainForm.ActiveCompanyId on every access. Seeding creates per-country
 * zones, five default classes and rate rules. Validation reports missing zone, class and category
 * combinations and EU countries that no zone holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Services;

namespace WelroRex.Forms.Tax
{
    /// <summary>
    /// EU tax management form with tabs for Tax Zones, Tax Classes, and Tax Rules.
    /// Supports seeding EU-27 default data and validation.
    /// </summary>
    public partial class TaxManagementForm : XtraForm
    {
        #region Fields

        /// <summary>
        /// Holds the last zone list loaded for the active company and bound to gridZones. LoadZones
        /// replaces it and uses its first item to choose which zone's countries to show.
        /// </summary>
        private List<TaxZone> _zones;
        /// <summary>
        /// Holds the class list last bound to gridClasses. The grid edits these objects directly,
        /// and gridViewClasses_CellValueChanged copies the changes to the database.
        /// </summary>
        private List<TaxClass> _classes;

        #endregion

        #region Constructor

        public TaxManagementForm()
        {
            InitializeComponent();
            // The Load handler is attached here rather than in InitializeComponent. It reads the
            // stored mode and fills the grids once, before the form is first shown.
            Load += TaxManagementForm_Load;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read from MainForm.ActiveCompanyId on every use. With no active company it yields 0, so
        /// every query then filters on CompanyId 0 and new rows are stored with CompanyId 0.
        /// </summary>
        private int CompanyId => MainForm.ActiveCompanyId ?? 0;

        #endregion

        #region Form Load

        private void TaxManagementForm_Load(object sender, EventArgs e)
        {
            // Load TaxMode toggle
            bool isEu = TaxModeHelper.IsEuMode();
            toggleTaxMode.IsOn = isEu;
            // Visibility is set before any loading. In TR mode the tabs and EU buttons stay hidden
            // and no zone, class or rule query is made.
            UpdateEuControlsVisibility(isEu);

            if (isEu)
            {
                LoadZones();
                LoadClasses();
                LoadRules();
            }
        }

        private void toggleTaxMode_Toggled(object sender, EventArgs e)
        {
            bool isOn = toggleTaxMode.IsOn;
            // The toggle's on state maps to the stored mode string: on gives "EU" and off gives
            // "TR".
            string newMode = isOn ? "EU" : "TR";

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // If no company row matches, for example when CompanyId is 0, nothing is
                    // saved. The helper cache is still cleared and the controls still switch
                    // below.
                    var company = db.companies.FirstOrDefault(c => c.ID == CompanyId);
                    if (company != null)
                    {
                        company.TaxMode = newMode;
                        db.SaveChanges();
                    }
                }

                TaxModeHelper.ClearCache();
                UpdateEuControlsVisibility(isOn);

                // Only turning the mode on loads data. Turning it off just hides the EU controls
                // and leaves the hidden grids holding their last contents.
                if (isOn)
                {
                    // Switching to EU — load data
                    LoadZones();
                    LoadClasses();
                    LoadRules();

                    // Auto-seed on first EU activation
                    using (var seedDb = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // A separate context checks whether this company has any zone at all. The
                        // seeding offer appears only when it has none, so switching back on after
                        // zones exist goes straight to the loaded grids.
                        bool hasZones = seedDb.taxZones.Any(z => z.CompanyId == CompanyId);
                        if (!hasZones)
                        {
                            var result = XtraMessageBox.Show(
                                "AB vergi modu aktif edildi. AB-27 varsayılan verilerini oluşturmak ister misiniz?",
                                "İlk Kurulum", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (result == DialogResult.Yes)
                            {
                                // A seeding failure here, such as a missing customer tax category,
                                // propagates to the catch below and is shown as a mode-change
                                // error. By then the new mode has already been saved.
                                SeedEu27Data();
                                LoadZones();
                                LoadClasses();
                                LoadRules();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Mod değiştirme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The tab control, btnSeedEu27 and btnValidate are the EU-only controls. The toggle and
        /// its label in panelTop stay visible in both modes.
        /// </summary>
        private void UpdateEuControlsVisibility(bool isEu)
        {
            tabControl.Visible = isEu;
            btnSeedEu27.Visible = isEu;
            btnValidate.Visible = isEu;
        }

        #endregion

        #region Tab 1: Tax Zones

        /// <summary>
        /// Reloads this company's zones into gridZones. It then shows the countries of the first
        /// zone in name order, or clears the country grid when the company has no zones. Load
        /// errors are reported in a message box.
        /// </summary>
        private void LoadZones()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Zones are ordered by name and bound directly, so the editable grid cells
                    // change these objects in place.
                    _zones = db.taxZones
                        .Where(z => z.CompanyId == CompanyId)
                        .OrderBy(z => z.Name)
                        .ToList();
                    gridZones.DataSource = _zones;

                    // The hidden columns are ID, CompanyId and CreatedDate. Name, Description and
                    // IsActive get captions; these are the fields gridViewZones_CellValueChanged
                    // copies back.
                    gridViewZones.Columns["ID"].Visible = false;
                    gridViewZones.Columns["CompanyId"].Visible = false;
                    gridViewZones.Columns["CreatedDate"].Visible = false;
                    gridViewZones.Columns["Name"].Caption = "Bölge Adı";
                    gridViewZones.Columns["Name"].Width = 200;
                    gridViewZones.Columns["Description"].Caption = "Açıklama";
                    gridViewZones.Columns["IsActive"].Caption = "Aktif";
                    gridViewZones.Columns["IsActive"].Width = 60;
                    gridViewZones.BestFitColumns();
                }

                // Load countries for first zone
                if (_zones.Count > 0)
                    LoadZoneCountries(_zones[0].ID);
                else
                    gridZoneCountries.DataSource = null;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Bölge yükleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Binds one zone's countries, ordered by country name, to the read-only country grid. Each
        /// column lookup is null-checked before it is changed. Any exception is swallowed without a
        /// message.
        /// </summary>
        private void LoadZoneCountries(int zoneId)
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var countries = db.taxZoneCountries
                        .Where(c => c.TaxZoneId == zoneId)
                        .OrderBy(c => c.CountryName)
                        .ToList();
                    gridZoneCountries.DataSource = countries;

                    if (gridViewZoneCountries.Columns["ID"] != null)
                        gridViewZoneCountries.Columns["ID"].Visible = false;
                    if (gridViewZoneCountries.Columns["TaxZoneId"] != null)
                        gridViewZoneCountries.Columns["TaxZoneId"].Visible = false;
                    if (gridViewZoneCountries.Columns["CountryCode"] != null)
                        gridViewZoneCountries.Columns["CountryCode"].Caption = "Kod";
                    if (gridViewZoneCountries.Columns["CountryName"] != null)
                        gridViewZoneCountries.Columns["CountryName"].Caption = "Ülke";
                    gridViewZoneCountries.BestFitColumns();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Negative row handles do not refer to data rows, so they are ignored. A data row switches
        /// the country grid to that zone.
        /// </summary>
        private void gridViewZones_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            if (e.FocusedRowHandle < 0) return;
            var zone = gridViewZones.GetRow(e.FocusedRowHandle) as TaxZone;
            if (zone != null)
                LoadZoneCountries(zone.ID);
        }

        /// <summary>
        /// The grid has already written the new cell value into the bound TaxZone. This handler
        /// copies its Name, Description and IsActive onto the row found by ID in a fresh context
        /// and saves. Rows with ID 0 have never been saved and are skipped.
        /// </summary>
        private void gridViewZones_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var zone = gridViewZones.GetFocusedRow() as TaxZone;
            if (zone == null || zone.ID == 0) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = db.taxZones.Find(zone.ID);
                    if (existing != null)
                    {
                        existing.Name = zone.Name;
                        existing.Description = zone.Description;
                        existing.IsActive = zone.IsActive;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Kaydetme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnAddZone_Click(object sender, EventArgs e)
        {
            // A null, empty or whitespace-only answer adds nothing.
            string name = XtraInputBox.Show("Bölge adını girin:", "Yeni Vergi Bölgesi", "");
            if (string.IsNullOrWhiteSpace(name)) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The new zone is active, stamped with local time, owned by the current
                    // CompanyId, and its name is trimmed.
                    db.taxZones.Add(new TaxZone
                    {
                        Name = name.Trim(),
                        CompanyId = CompanyId,
                        IsActive = true,
                        CreatedDate = DateTime.Now
                    });
                    db.SaveChanges();
                }
                // After the reload the country grid shows the first zone by name, which is not
                // necessarily the zone just added.
                LoadZones();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Ekleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes the focused zone after a Yes confirmation, together with its country rows and
        /// its rules.
        /// </summary>
        private void btnDeleteZone_Click(object sender, EventArgs e)
        {
            var zone = gridViewZones.GetFocusedRow() as TaxZone;
            if (zone == null) return;

            if (XtraMessageBox.Show("'" + zone.Name + "' bölgesini silmek istiyor musunuz?",
                "Onay", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            try
            {
                // The dependent country and rule rows are marked for removal in the same context
                // as the zone, so one SaveChanges sends all the deletes. If the zone row is
                // already gone, its dependents are still removed.
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Remove countries and rules first
                    var countries = db.taxZoneCountries.Where(c => c.TaxZoneId == zone.ID).ToList();
                    db.taxZoneCountries.RemoveRange(countries);

                    var rules = db.taxRules.Where(r => r.TaxZoneId == zone.ID).ToList();
                    db.taxRules.RemoveRange(rules);

                    var z = db.taxZones.Find(zone.ID);
                    if (z != null) db.taxZones.Remove(z);

                    db.SaveChanges();
                }
                LoadZones();
                // Rules are reloaded too, because the zone's rules were deleted with it.
                LoadRules();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Silme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Adds a country to the focused zone from text typed as a code, a dash and a name. It
        /// refuses when no zone is focused.
        /// </summary>
        private void btnAddCountry_Click(object sender, EventArgs e)
        {
            var zone = gridViewZones.GetFocusedRow() as TaxZone;
            if (zone == null)
            {
                XtraMessageBox.Show("Önce bir bölge seçin.");
                return;
            }

            string input = XtraInputBox.Show(
                "Ülke kodu ve adı (örn: DE - Almanya):", "Ülke Ekle", "");
            if (string.IsNullOrWhiteSpace(input)) return;

            // Splits once on a hyphen, en dash or em dash. "de – Almanya" gives code DE and name
            // Almanya. "fr" alone gives FR for both code and name. "Almanya" gives code ALMANYA,
            // which the length check then rejects.
            var parts = input.Split(new[] { '-', '–', '—' }, 2);
            string code = parts[0].Trim().ToUpperInvariant();
            string countryName = parts.Length > 1 ? parts[1].Trim() : code;

            // Only the length of the upper-cased code is checked here.
            if (code.Length != 2)
            {
                XtraMessageBox.Show("Ülke kodu 2 karakter olmalıdır (ISO 3166-1 alpha-2).");
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Check if already exists in any zone of this company
                    var companyZoneIds = db.taxZones
                        .Where(z => z.CompanyId == CompanyId)
                        .Select(z => z.ID).ToList();
                    // A country code may belong to only one zone per company. The company's zone
                    // IDs are gathered first, and the code is looked up among the countries of
                    // those zones, so the same code in another company's zone does not block it.
                    // This message also appears when the code is already in the selected zone
                    // itself.
                    var existing = db.taxZoneCountries.FirstOrDefault(c => c.CountryCode == code && companyZoneIds.Contains(c.TaxZoneId));
                    if (existing != null)
                    {
                        XtraMessageBox.Show("'" + code + "' zaten başka bir bölgede kayıtlı.");
                        return;
                    }

                    db.taxZoneCountries.Add(new TaxZoneCountry
                    {
                        TaxZoneId = zone.ID,
                        CountryCode = code,
                        CountryName = countryName
                    });
                    db.SaveChanges();
                }
                // Only the selected zone's countries are reloaded; the zone grid is left
                // unchanged.
                LoadZoneCountries(zone.ID);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Ekleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnRemoveCountry_Click(object sender, EventArgs e)
        {
            // Removal happens at once, with no confirmation prompt. The row is looked up by ID, so
            // a row already deleted elsewhere is skipped without a message.
            var country = gridViewZoneCountries.GetFocusedRow() as TaxZoneCountry;
            if (country == null) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = db.taxZoneCountries.Find(country.ID);
                    if (existing != null)
                    {
                        db.taxZoneCountries.Remove(existing);
                        db.SaveChanges();
                    }
                }

                // The country grid is refreshed from whichever zone row is focused after the
                // delete.
                var zone = gridViewZones.GetFocusedRow() as TaxZone;
                if (zone != null)
                    LoadZoneCountries(zone.ID);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Silme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Tab 2: Tax Classes

        /// <summary>
        /// Reloads the company's classes into gridClasses. It is called after class changes and,
        /// with the other loads, after seeding or switching to EU mode.
        /// </summary>
        private void LoadClasses()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Classes are ordered by code and, like the zone list, are edited in place by
                    // the grid.
                    _classes = db.taxClasses
                        .Where(c => c.CompanyId == CompanyId)
                        .OrderBy(c => c.Code)
                        .ToList();
                    gridClasses.DataSource = _classes;

                    // The hidden columns are ID and CompanyId. Code, Name, IsDefault and IsActive
                    // get captions; these are the fields gridViewClasses_CellValueChanged copies
                    // back.
                    gridViewClasses.Columns["ID"].Visible = false;
                    gridViewClasses.Columns["CompanyId"].Visible = false;
                    gridViewClasses.Columns["Code"].Caption = "Kod";
                    gridViewClasses.Columns["Code"].Width = 100;
                    gridViewClasses.Columns["Name"].Caption = "Sınıf Adı";
                    gridViewClasses.Columns["Name"].Width = 250;
                    gridViewClasses.Columns["IsDefault"].Caption = "Varsayılan";
                    gridViewClasses.Columns["IsDefault"].Width = 80;
                    gridViewClasses.Columns["IsActive"].Caption = "Aktif";
                    gridViewClasses.Columns["IsActive"].Width = 60;
                    gridViewClasses.BestFitColumns();
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Sınıf yükleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies Name, Code, IsDefault and IsActive from the edited TaxClass onto the stored row,
        /// skipping unsaved rows with ID 0. Ticking IsDefault on one class leaves the flag on the
        /// others untouched.
        /// </summary>
        private void gridViewClasses_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var cls = gridViewClasses.GetFocusedRow() as TaxClass;
            if (cls == null || cls.ID == 0) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = db.taxClasses.Find(cls.ID);
                    if (existing != null)
                    {
                        existing.Name = cls.Name;
                        existing.Code = cls.Code;
                        existing.IsDefault = cls.IsDefault;
                        existing.IsActive = cls.IsActive;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Kaydetme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnAddClass_Click(object sender, EventArgs e)
        {
            // Both prompts must return non-blank text; cancelling either one adds nothing. The
            // code is trimmed and upper-cased, so " standard " is stored as STANDARD.
            string code = XtraInputBox.Show("Sınıf kodu (örn: STANDARD):", "Yeni Vergi Sınıfı", "");
            if (string.IsNullOrWhiteSpace(code)) return;

            string name = XtraInputBox.Show("Sınıf adı (örn: Standart Oran):", "Yeni Vergi Sınıfı", "");
            if (string.IsNullOrWhiteSpace(name)) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // IsDefault is evaluated before the Add runs. The company's first class
                    // therefore becomes the default, and every later class does not.
                    db.taxClasses.Add(new TaxClass
                    {
                        Code = code.Trim().ToUpperInvariant(),
                        Name = name.Trim(),
                        CompanyId = CompanyId,
                        IsDefault = !db.taxClasses.Any(c => c.CompanyId == CompanyId),
                        IsActive = true
                    });
                    db.SaveChanges();
                }
                LoadClasses();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Ekleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnDeleteClass_Click(object sender, EventArgs e)
        {
            var cls = gridViewClasses.GetFocusedRow() as TaxClass;
            if (cls == null) return;

            if (XtraMessageBox.Show("'" + cls.Name + "' sınıfını silmek istiyor musunuz?",
                "Onay", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Rules that use the class are removed in the same SaveChanges as the class,
                    // and the rule grid is reloaded afterwards.
                    var rules = db.taxRules.Where(r => r.TaxClassId == cls.ID).ToList();
                    db.taxRules.RemoveRange(rules);
                    var c = db.taxClasses.Find(cls.ID);
                    if (c != null) db.taxClasses.Remove(c);
                    db.SaveChanges();
                }
                LoadClasses();
                LoadRules();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Silme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Tab 3: Tax Rules

        private void gridViewRules_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Rows here are TaxRuleViewModel objects, not entities. Only Rate, IsReverseCharge,
            // InvoiceText and IsActive are copied to the stored TaxRule; an edit to any other cell
            // is not written by this handler.
            var rule = gridViewRules.GetFocusedRow() as TaxRuleViewModel;
            if (rule == null || rule.ID == 0) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var existing = db.taxRules.Find(rule.ID);
                    if (existing != null)
                    {
                        existing.Rate = rule.Rate;
                        existing.IsReverseCharge = rule.IsReverseCharge;
                        existing.InvoiceText = rule.InvoiceText;
                        existing.IsActive = rule.IsActive;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Kaydetme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnAddRule_Click(object sender, EventArgs e)
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The dialog is offered only this company's active zones and classes, each
                    // sorted. Customer tax categories are read without a company filter.
                    var zones = db.taxZones.Where(z => z.CompanyId == CompanyId && z.IsActive)
                        .OrderBy(z => z.Name).ToList();
                    var classList = db.taxClasses.Where(c => c.CompanyId == CompanyId && c.IsActive)
                        .OrderBy(c => c.Code).ToList();
                    var categories = db.customerTaxCategories.ToList();

                    // Returning here also skips the LoadRules call further down.
                    if (zones.Count == 0 || classList.Count == 0)
                    {
                        XtraMessageBox.Show("Önce en az bir bölge ve bir sınıf tanımlayın.");
                        return;
                    }

                    // The dialog runs while the context is open, so the chosen values are saved
                    // through the same db. A cancelled dialog saves nothing, but the rule grid is
                    // still reloaded afterwards.
                    using (var dlg = new TaxRuleInputDialog(zones, classList, categories))
                    {
                        if (dlg.ShowDialog(this) == DialogResult.OK)
                        {
                            // The rule is stored as active for the current company, with whatever
                            // zone, class, category, rate, reverse-charge flag and invoice text
                            // the dialog returns.
                            db.taxRules.Add(new TaxRule
                            {
                                TaxZoneId = dlg.SelectedZoneId,
                                TaxClassId = dlg.SelectedClassId,
                                CustomerTaxCategoryId = dlg.SelectedCategoryId,
                                Rate = dlg.SelectedRate,
                                IsReverseCharge = dlg.SelectedIsReverseCharge,
                                InvoiceText = dlg.SelectedInvoiceText,
                                CompanyId = CompanyId,
                                IsActive = true
                            });
                            db.SaveChanges();
                        }
                    }
                }
                LoadRules();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Ekleme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnDeleteRule_Click(object sender, EventArgs e)
        {
            var rule = gridViewRules.GetFocusedRow() as TaxRuleViewModel;
            if (rule == null) return;

            if (XtraMessageBox.Show("Bu kuralı silmek istiyor musunuz?",
                "Onay", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // The rule is looked up by ID, so one that is already gone is skipped. The
                    // grid is reloaded in either case.
                    var r = db.taxRules.Find(rule.ID);
                    if (r != null)
                    {
                        db.taxRules.Remove(r);
                        db.SaveChanges();
                    }
                }
                LoadRules();
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Silme hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region Seed EU-27 Data

        /// <summary>
        /// Asks for confirmation, seeds, then reloads all three grids before reporting how many
        /// zones were created. Unlike the toggle path, this runs whether or not zones already
        /// exist.
        /// </summary>
        private void btnSeedEu27_Click(object sender, EventArgs e)
        {
            var result = XtraMessageBox.Show(
                "27 AB ülkesi + Türkiye için varsayılan bölgeler, sınıflar ve kurallar oluşturulacak.\n\n" +
                "Devam edilsin mi?",
                "Varsayılan Veriler", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            if (result != DialogResult.Yes) return;

            try
            {
                // The count is the number of new zones, one per country code not yet assigned;
                // added classes and rules are not counted. A rerun after every code is assigned
                // reports 0.
                int created = SeedEu27Data();
                LoadZones();
                LoadClasses();
                LoadRules();
                XtraMessageBox.Show(string.Format("{0} yeni bölge oluşturuldu.", created),
                    "Başarılı", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // The inner exception's message, when present, is appended, because Entity
                // Framework save errors often carry their detail there.
                XtraMessageBox.Show("Seed hatası: " + ex.Message + "\n\n" +
                    (ex.InnerException != null ? ex.InnerException.Message : ""),
                    "Hata", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates default tax data for the current company in one context and returns how many
        /// zones it made. Classes are added and saved first so their IDs exist. Next the STANDARD
        /// and REDUCED classes and four customer tax categories are fetched with First, which
        /// throws if any is missing, all before any zone is added. Each country whose code is not
        /// yet in a company zone then gets its own zone, country row and rules, saved country by
        /// country, so a failure partway keeps the countries already done.
        /// </summary>
        private int SeedEu27Data()
        {
            int count = 0;

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // ═══ 1. Tax Classes ═══
                var existingClassCodes = db.taxClasses
                    .Where(c => c.CompanyId == CompanyId)
                    .Select(c => c.Code)
                    .ToList();

                // Only codes the company lacks are added, so a rerun adds none of these again.
                // Existing classes with these codes are left unchanged.
                var defaultClasses = new[]
                {
                    new { Code = "STANDARD", Name = "Standart Oran", IsDefault = true },
                    new { Code = "REDUCED", Name = "İndirimli Oran", IsDefault = false },
                    new { Code = "SUPER_REDUCED", Name = "Süper İndirimli Oran", IsDefault = false },
                    new { Code = "ZERO", Name = "Sıfır Oran", IsDefault = false },
                    new { Code = "EXEMPT", Name = "Muaf", IsDefault = false }
                };

                foreach (var cls in defaultClasses)
                {
                    if (!existingClassCodes.Contains(cls.Code))
                    {
                        // STANDARD is marked default only when the company had no classes at all
                        // before seeding. A company that already had some other class gets
                        // STANDARD added without the default flag.
                        db.taxClasses.Add(new TaxClass
                        {
                            Code = cls.Code,
                            Name = cls.Name,
                            IsDefault = cls.IsDefault && !existingClassCodes.Any(),
                            CompanyId = CompanyId,
                            IsActive = true
                        });
                    }
                }
                db.SaveChanges();

                // Reload classes
                var standardClass = db.taxClasses.First(c => c.Code == "STANDARD" && c.CompanyId == CompanyId);
                var reducedClass = db.taxClasses.First(c => c.Code == "REDUCED" && c.CompanyId == CompanyId);
                // SUPER_REDUCED is read with FirstOrDefault, so its absence only skips
                // super-reduced rules. STANDARD and REDUCED are required.
                var superReducedClass = db.taxClasses.FirstOrDefault(c => c.Code == "SUPER_REDUCED" && c.CompanyId == CompanyId);

                // ═══ 2. Customer Tax Categories (must already exist) ═══
                var domesticCat = db.customerTaxCategories.First(c => c.Code == "DOMESTIC");
                // These four categories are looked up by code with no company filter. A missing
                // code makes First throw, and the caller reports it as an error.
                var euB2BCat = db.customerTaxCategories.First(c => c.Code == "EU_B2B");
                var euB2CCat = db.customerTaxCategories.First(c => c.Code == "EU_B2C");
                var thirdCountryCat = db.customerTaxCategories.First(c => c.Code == "THIRD_COUNTRY");

                // ═══ 3. EU-27 VAT Rates ═══
                // Format: CountryCode, CountryName, StandardRate, ReducedRate, SuperReducedRate, IsReverseChargePossible
                var euData = new[]
                {
                    new { Code = "AT", Name = "Avusturya", Std = 20m, Red = 10m, SR = 0m, RC = true },
                    new { Code = "BE", Name = "Belçika", Std = 21m, Red = 6m, SR = 0m, RC = true },
                    new { Code = "BG", Name = "Bulgaristan", Std = 20m, Red = 9m, SR = 0m, RC = true },
                    new { Code = "HR", Name = "Hırvatistan", Std = 25m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "CY", Name = "Kıbrıs", Std = 19m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "CZ", Name = "Çekya", Std = 21m, Red = 12m, SR = 0m, RC = true },
                    new { Code = "DK", Name = "Danimarka", Std = 25m, Red = 0m, SR = 0m, RC = true },
                    new { Code = "EE", Name = "Estonya", Std = 24m, Red = 9m, SR = 0m, RC = true },
                    new { Code = "FI", Name = "Finlandiya", Std = 25.5m, Red = 10m, SR = 0m, RC = true },
                    new { Code = "FR", Name = "Fransa", Std = 20m, Red = 5.5m, SR = 0m, RC = true },
                    new { Code = "DE", Name = "Almanya", Std = 19m, Red = 7m, SR = 0m, RC = true },
                    new { Code = "GR", Name = "Yunanistan", Std = 24m, Red = 6m, SR = 0m, RC = true },
                    new { Code = "HU", Name = "Macaristan", Std = 27m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "IE", Name = "İrlanda", Std = 23m, Red = 9m, SR = 0m, RC = true },
                    new { Code = "IT", Name = "İtalya", Std = 22m, Red = 10m, SR = 0m, RC = true },
                    new { Code = "LV", Name = "Letonya", Std = 21m, Red = 12m, SR = 0m, RC = true },
                    new { Code = "LT", Name = "Litvanya", Std = 21m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "LU", Name = "Lüksemburg", Std = 17m, Red = 8m, SR = 0m, RC = true },
                    new { Code = "MT", Name = "Malta", Std = 18m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "NL", Name = "Hollanda", Std = 21m, Red = 9m, SR = 0m, RC = true },
                    new { Code = "PL", Name = "Polonya", Std = 23m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "PT", Name = "Portekiz", Std = 23m, Red = 6m, SR = 0m, RC = true },
                    new { Code = "RO", Name = "Romanya", Std = 21m, Red = 11m, SR = 0m, RC = true },
                    new { Code = "SK", Name = "Slovakya", Std = 23m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "SI", Name = "Slovenya", Std = 22m, Red = 5m, SR = 0m, RC = true },
                    new { Code = "ES", Name = "İspanya", Std = 21m, Red = 10m, SR = 0m, RC = true },
                    new { Code = "SE", Name = "İsveç", Std = 25m, Red = 6m, SR = 0m, RC = true },
                    new { Code = "TR", Name = "Türkiye", Std = 20m, Red = 10m, SR = 1m, RC = false },
                };

                // Get existing zone countries to skip duplicates
                var companyZoneIds = db.taxZones
                    .Where(z => z.CompanyId == CompanyId)
                    .Select(z => z.ID).ToList();
                // Codes already in any of this company's zones are read once, before the loop, and
                // those countries are skipped.
                var existingZoneCountries = db.taxZoneCountries
                    .Where(c => companyZoneIds.Contains(c.TaxZoneId))
                    .Select(c => c.CountryCode).ToList();

                // For DE (19, 7, 0, RC true) this creates zone "Almanya (DE)" and five rules:
                // domestic standard 19, domestic reduced 7, EU B2B standard 0 with reverse charge,
                // EU B2C standard 19 and third-country standard 0. TR (20, 10, 1, RC false) gets
                // four rules: domestic 20, 10 and super-reduced 1, plus third-country 0 with the
                // Turkish invoice text.
                foreach (var eu in euData)
                {
                    if (existingZoneCountries.Contains(eu.Code)) continue;

                    // Create zone
                    var zone = new TaxZone
                    {
                        Name = eu.Name + " (" + eu.Code + ")",
                        Description = eu.Name + " vergi bölgesi",
                        CompanyId = CompanyId,
                        IsActive = true,
                        CreatedDate = DateTime.Now
                    };
                    db.taxZones.Add(zone);
                    // The zone is saved on its own first, so that zone.ID holds its generated key
                    // before the country row and the rules use it.
                    db.SaveChanges();

                    // Add country to zone
                    db.taxZoneCountries.Add(new TaxZoneCountry
                    {
                        TaxZoneId = zone.ID,
                        CountryCode = eu.Code,
                        CountryName = eu.Name
                    });

                    // 1) Domestic × Standard
                    db.taxRules.Add(new TaxRule
                    {
                        TaxZoneId = zone.ID, TaxClassId = standardClass.ID,
                        CustomerTaxCategoryId = domesticCat.ID,
                        Rate = eu.Std, CompanyId = CompanyId, IsActive = true
                    });

                    // Domestic × Reduced (if reduced rate > 0)
                    if (eu.Red > 0)
                    {
                        // Skipped when the reduced rate is 0, as for DK, so that zone gets no
                        // domestic reduced rule.
                        db.taxRules.Add(new TaxRule
                        {
                            TaxZoneId = zone.ID, TaxClassId = reducedClass.ID,
                            CustomerTaxCategoryId = domesticCat.ID,
                            Rate = eu.Red, CompanyId = CompanyId, IsActive = true
                        });
                    }

                    // Domestic × Super-Reduced (if applicable)
                    if (eu.SR > 0 && superReducedClass != null)
                    {
                        // In the table above only TR has a super-reduced rate greater than 0.
                        db.taxRules.Add(new TaxRule
                        {
                            TaxZoneId = zone.ID, TaxClassId = superReducedClass.ID,
                            CustomerTaxCategoryId = domesticCat.ID,
                            Rate = eu.SR, CompanyId = CompanyId, IsActive = true
                        });
                    }

                    // 2) EU B2B × Standard → Reverse Charge
                    if (eu.RC)
                    {
                        // Countries with RC true get a 0 rate reverse-charge rule for the EU_B2B
                        // category and a standard-rate rule for the EU_B2C category. TR has RC
                        // false, so it gets neither EU rule.
                        db.taxRules.Add(new TaxRule
                        {
                            TaxZoneId = zone.ID, TaxClassId = standardClass.ID,
                            CustomerTaxCategoryId = euB2BCat.ID,
                            Rate = 0, IsReverseCharge = true,
                            CompanyId = CompanyId, IsActive = true,
                            InvoiceText = "Steuerschuldnerschaft des Leistungsempfängers — Reverse Charge, " +
                                         "Article 196 Council Directive 2006/112/EC"
                        });
                        db.taxRules.Add(new TaxRule
                        {
                            TaxZoneId = zone.ID, TaxClassId = standardClass.ID,
                            CustomerTaxCategoryId = euB2CCat.ID,
                            Rate = eu.Std, CompanyId = CompanyId, IsActive = true
                        });
                    }

                    // 3) Third country × Standard → 0% tax-free export
                    db.taxRules.Add(new TaxRule
                    {
                        TaxZoneId = zone.ID, TaxClassId = standardClass.ID,
                        CustomerTaxCategoryId = thirdCountryCat.ID,
                        Rate = 0, CompanyId = CompanyId, IsActive = true,
                        InvoiceText = eu.RC ? "Tax-free export delivery" : "İhracat istisnası — KDV Kanunu Md. 11"
                    });

                    // The country row and all rules of this zone are saved together, and count
                    // rises only after that save succeeds.
                    db.SaveChanges();
                    count++;
                }
            }

            return count;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Collects readable issues from the company's active zones, classes and rules, then shows
        /// either the issue list or a success message when the list is empty.
        /// </summary>
        private void btnValidate_Click(object sender, EventArgs e)
        {
            try
            {
                var issues = new List<string>();

                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var zones = db.taxZones.Where(z => z.CompanyId == CompanyId && z.IsActive).ToList();
                    var classes = db.taxClasses.Where(c => c.CompanyId == CompanyId && c.IsActive).ToList();
                    var categories = db.customerTaxCategories.ToList();
                    var rules = db.taxRules.Where(r => r.CompanyId == CompanyId && r.IsActive).ToList();

                    if (zones.Count == 0)
                        issues.Add("Hiç vergi bölgesi tanımlı değil.");

                    if (classes.Count == 0)
                        issues.Add("Hiç vergi sınıfı tanımlı değil.");

                    // Check each zone × class × domestic category has a rule
                    var regularClasses = classes.Where(c => c.Code == "STANDARD" || c.Code == "REDUCED").ToList();
                    // Only active classes coded STANDARD or REDUCED are checked. Each active zone
                    // needs an active rule with the DOMESTIC category for each of those classes.
                    // Any active rule in the zone with the EU_B2B category, whatever its class,
                    // satisfies the B2B check. A zone with both classes and no rules yields three
                    // issues. If a category code does not exist, its check is skipped rather than
                    // reported.
                    foreach (var zone in zones)
                    {
                        foreach (var cls in regularClasses)
                        {
                            var domesticCat = categories.FirstOrDefault(c => c.Code == "DOMESTIC");
                            if (domesticCat != null)
                            {
                                bool hasRule = rules.Any(r => r.TaxZoneId == zone.ID &&
                                    r.TaxClassId == cls.ID && r.CustomerTaxCategoryId == domesticCat.ID);
                                if (!hasRule)
                                    issues.Add("Eksik kural: " + zone.Name + " × " + cls.Name + " × " + domesticCat.Name);
                            }
                        }

                        // EU B2B × Standard should exist (for EU zones)
                        var euB2BCat = categories.FirstOrDefault(c => c.Code == "EU_B2B");
                        if (euB2BCat != null)
                        {
                            bool hasRule = rules.Any(r => r.TaxZoneId == zone.ID && r.CustomerTaxCategoryId == euB2BCat.ID);
                            if (!hasRule)
                                issues.Add("Eksik kural: " + zone.Name + " × EU B2B (Reverse Charge)");
                        }
                    }

                    // Check EU country coverage
                    var assignedCountries = db.taxZoneCountries.Select(c => c.CountryCode).ToList();
                    // Country codes are read from every zone-country row, with no company or
                    // zone-active filter. Each code in EuTaxService.EuCountryCodes that is not
                    // among them is listed.
                    var missingCountries = EuTaxService.EuCountryCodes.Where(c => !assignedCountries.Contains(c)).ToList();
                    if (missingCountries.Count > 0)
                        issues.Add("Bölgeye atanmamış AB ülkeleri: " + string.Join(", ", missingCountries));
                }

                if (issues.Count == 0)
                {
                    XtraMessageBox.Show("Vergi yapılandırması eksiksiz.", "Doğrulama Başarılı",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    // At most 20 issues are listed. With 25 issues, the message shows the count
                    // 25, the first 20 issues and a note that 5 more exist.
                    string msg = string.Format("{0} sorun bulundu:\n\n", issues.Count) +
                        string.Join("\n", issues.Take(20));
                    if (issues.Count > 20) msg += "\n\n... ve " + (issues.Count - 20) + " sorun daha.";
                    XtraMessageBox.Show(msg, "Doğrulama Sonucu", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Doğrulama hatası: " + ex.Message, "Hata",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        #region UI Controls (Designer Fields)

        // Grid and control declarations for the designer-less form
        private DevExpress.XtraTab.XtraTabControl tabControl;
        private DevExpress.XtraTab.XtraTabPage tabZones, tabClasses, tabRules;

        // Tax Zones tab
        private DevExpress.XtraGrid.GridControl gridZones, gridZoneCountries;
        /// <summary>
        /// Each grid control shows one GridView, linked through MainView in InitializeComponent.
        /// The handlers read rows through these views, not through the grid controls.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewZones, gridViewZoneCountries;
        private DevExpress.XtraEditors.SplitContainerControl splitterZones;

        // Classes tab
        private DevExpress.XtraGrid.GridControl gridClasses;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewClasses;

        // Rules tab
        private DevExpress.XtraGrid.GridControl gridRules;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewRules;

        // Buttons
        private DevExpress.XtraEditors.SimpleButton btnAddZone, btnDeleteZone, btnAddCountry, btnRemoveCountry;
        private DevExpress.XtraEditors.SimpleButton btnAddClass, btnDeleteClass;
        private DevExpress.XtraEditors.SimpleButton btnAddRule, btnDeleteRule;
        private DevExpress.XtraEditors.SimpleButton btnSeedEu27, btnValidate;

        // Button panels
        private DevExpress.XtraEditors.PanelControl panelZoneButtons, panelClassButtons, panelRuleButtons;

        // Top panel: TaxMode toggle
        private DevExpress.XtraEditors.PanelControl panelTop;
        /// <summary>
        /// On means EU mode. Its Toggled event is the only place in this form where the stored mode
        /// changes.
        /// </summary>
        private DevExpress.XtraEditors.ToggleSwitch toggleTaxMode;
        private DevExpress.XtraEditors.LabelControl lblTaxMode;

        // Components
        private IContainer components = null;

        /// <summary>
        /// Disposes the components container when one exists, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout in code. A top panel holds the mode toggle and the seed and validate
        /// buttons, above a tab control with the zones, classes and rules tabs. Each tab has a
        /// button panel docked at the top and a grid filling the rest. In every container the
        /// Fill-docked control is added before the Top-docked panel, because WinForms docks the
        /// last-added control first; the panel takes its strip and the Fill control gets what
        /// remains. The zone tab is split horizontally at 300 pixels between the editable zone
        /// grid, which shows no new-item row, and the read-only country grid. Every event handler
        /// except Load is attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new DevExpress.XtraTab.XtraTabControl();
            this.tabZones = new DevExpress.XtraTab.XtraTabPage();
            this.tabClasses = new DevExpress.XtraTab.XtraTabPage();
            this.tabRules = new DevExpress.XtraTab.XtraTabPage();

            // ─── Zones Tab ───
            this.gridZones = new DevExpress.XtraGrid.GridControl();
            this.gridViewZones = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridZoneCountries = new DevExpress.XtraGrid.GridControl();
            this.gridViewZoneCountries = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelZoneButtons = new DevExpress.XtraEditors.PanelControl();
            this.btnAddZone = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeleteZone = new DevExpress.XtraEditors.SimpleButton();
            this.btnAddCountry = new DevExpress.XtraEditors.SimpleButton();
            this.btnRemoveCountry = new DevExpress.XtraEditors.SimpleButton();
            this.splitterZones = new DevExpress.XtraEditors.SplitContainerControl();

            // ─── Classes Tab ───
            this.gridClasses = new DevExpress.XtraGrid.GridControl();
            this.gridViewClasses = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelClassButtons = new DevExpress.XtraEditors.PanelControl();
            this.btnAddClass = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeleteClass = new DevExpress.XtraEditors.SimpleButton();

            // ─── Rules Tab ───
            this.gridRules = new DevExpress.XtraGrid.GridControl();
            this.gridViewRules = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelRuleButtons = new DevExpress.XtraEditors.PanelControl();
            this.btnAddRule = new DevExpress.XtraEditors.SimpleButton();
            this.btnDeleteRule = new DevExpress.XtraEditors.SimpleButton();

            // ─── Top panel ───
            this.panelTop = new DevExpress.XtraEditors.PanelControl();
            this.toggleTaxMode = new DevExpress.XtraEditors.ToggleSwitch();
            this.lblTaxMode = new DevExpress.XtraEditors.LabelControl();
            this.btnSeedEu27 = new DevExpress.XtraEditors.SimpleButton();
            this.btnValidate = new DevExpress.XtraEditors.SimpleButton();

            // Suspend layout
            this.SuspendLayout();

            // ─── TopPanel ───
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Height = 50;
            this.panelTop.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelTop.Padding = new System.Windows.Forms.Padding(8);

            this.lblTaxMode.Text = "AB Vergi Modu:";
            this.lblTaxMode.Location = new System.Drawing.Point(10, 15);
            this.lblTaxMode.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Default;

            this.toggleTaxMode.Location = new System.Drawing.Point(120, 10);
            this.toggleTaxMode.Size = new System.Drawing.Size(100, 30);
            this.toggleTaxMode.Properties.OffText = "TR";
            this.toggleTaxMode.Properties.OnText = "EU";
            this.toggleTaxMode.Toggled += new System.EventHandler(this.toggleTaxMode_Toggled);

            this.btnSeedEu27.Text = "AB-27 Varsayılan Veriler";
            this.btnSeedEu27.Location = new System.Drawing.Point(250, 10);
            this.btnSeedEu27.Size = new System.Drawing.Size(200, 30);
            this.btnSeedEu27.Click += new System.EventHandler(this.btnSeedEu27_Click);

            this.btnValidate.Text = "Doğrulama Kontrolü";
            this.btnValidate.Location = new System.Drawing.Point(460, 10);
            this.btnValidate.Size = new System.Drawing.Size(180, 30);
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);

            this.panelTop.Controls.Add(this.lblTaxMode);
            this.panelTop.Controls.Add(this.toggleTaxMode);
            this.panelTop.Controls.Add(this.btnSeedEu27);
            this.panelTop.Controls.Add(this.btnValidate);

            // ─── TabControl ───
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { this.tabZones, this.tabClasses, this.tabRules });

            // ─── Zones Tab ───
            this.tabZones.Text = "Vergi Bölgeleri";

            this.splitterZones.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitterZones.Horizontal = true;
            this.splitterZones.SplitterPosition = 300;

            this.gridZones.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridZones.MainView = this.gridViewZones;
            this.gridViewZones.OptionsBehavior.Editable = true;
            this.gridViewZones.OptionsView.ShowGroupPanel = false;
            this.gridViewZones.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
            this.gridViewZones.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gridViewZones_FocusedRowChanged);
            this.gridViewZones.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewZones_CellValueChanged);

            this.gridZoneCountries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridZoneCountries.MainView = this.gridViewZoneCountries;
            this.gridViewZoneCountries.OptionsBehavior.Editable = false;
            this.gridViewZoneCountries.OptionsView.ShowGroupPanel = false;

            this.panelZoneButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelZoneButtons.Height = 40;
            this.panelZoneButtons.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            this.btnAddZone.Text = "Yeni Bölge";
            this.btnAddZone.Location = new System.Drawing.Point(5, 5);
            this.btnAddZone.Size = new System.Drawing.Size(120, 28);
            this.btnAddZone.Click += new System.EventHandler(this.btnAddZone_Click);

            this.btnDeleteZone.Text = "Bölge Sil";
            this.btnDeleteZone.Location = new System.Drawing.Point(130, 5);
            this.btnDeleteZone.Size = new System.Drawing.Size(100, 28);
            this.btnDeleteZone.Click += new System.EventHandler(this.btnDeleteZone_Click);

            this.btnAddCountry.Text = "Ülke Ekle";
            this.btnAddCountry.Location = new System.Drawing.Point(250, 5);
            this.btnAddCountry.Size = new System.Drawing.Size(100, 28);
            this.btnAddCountry.Click += new System.EventHandler(this.btnAddCountry_Click);

            this.btnRemoveCountry.Text = "Ülke Çıkar";
            this.btnRemoveCountry.Location = new System.Drawing.Point(355, 5);
            this.btnRemoveCountry.Size = new System.Drawing.Size(100, 28);
            this.btnRemoveCountry.Click += new System.EventHandler(this.btnRemoveCountry_Click);

            this.panelZoneButtons.Controls.AddRange(new Control[] { this.btnAddZone, this.btnDeleteZone, this.btnAddCountry, this.btnRemoveCountry });

            this.splitterZones.Panel1.Controls.Add(this.gridZones);
            this.splitterZones.Panel2.Controls.Add(this.gridZoneCountries);
            this.tabZones.Controls.Add(this.splitterZones);
            this.tabZones.Controls.Add(this.panelZoneButtons);

            // ─── Classes Tab ───
            this.tabClasses.Text = "Vergi Sınıfları";

            this.panelClassButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelClassButtons.Height = 40;
            this.panelClassButtons.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            this.btnAddClass.Text = "Yeni Sınıf";
            this.btnAddClass.Location = new System.Drawing.Point(5, 5);
            this.btnAddClass.Size = new System.Drawing.Size(120, 28);
            this.btnAddClass.Click += new System.EventHandler(this.btnAddClass_Click);

            this.btnDeleteClass.Text = "Sınıf Sil";
            this.btnDeleteClass.Location = new System.Drawing.Point(130, 5);
            this.btnDeleteClass.Size = new System.Drawing.Size(100, 28);
            this.btnDeleteClass.Click += new System.EventHandler(this.btnDeleteClass_Click);

            this.panelClassButtons.Controls.AddRange(new Control[] { this.btnAddClass, this.btnDeleteClass });

            this.gridClasses.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridClasses.MainView = this.gridViewClasses;
            this.gridViewClasses.OptionsBehavior.Editable = true;
            this.gridViewClasses.OptionsView.ShowGroupPanel = false;
            this.gridViewClasses.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewClasses_CellValueChanged);

            this.tabClasses.Controls.Add(this.gridClasses);
            this.tabClasses.Controls.Add(this.panelClassButtons);

            // ─── Rules Tab ───
            this.tabRules.Text = "Vergi Kuralları";

            this.panelRuleButtons.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelRuleButtons.Height = 40;
            this.panelRuleButtons.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;

            this.btnAddRule.Text = "Yeni Kural";
            this.btnAddRule.Location = new System.Drawing.Point(5, 5);
            this.btnAddRule.Size = new System.Drawing.Size(120, 28);
            this.btnAddRule.Click += new System.EventHandler(this.btnAddRule_Click);

            this.btnDeleteRule.Text = "Kural Sil";
            this.btnDeleteRule.Location = new System.Drawing.Point(130, 5);
            this.btnDeleteRule.Size = new System.Drawing.Size(100, 28);
            this.btnDeleteRule.Click += new System.EventHandler(this.btnDeleteRule_Click);

            this.panelRuleButtons.Controls.AddRange(new Control[] { this.btnAddRule, this.btnDeleteRule });

            this.gridRules.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRules.MainView = this.gridViewRules;
            this.gridViewRules.OptionsBehavior.Editable = true;
            this.gridViewRules.OptionsView.ShowGroupPanel = false;
            this.gridViewRules.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewRules_CellValueChanged);

            this.tabRules.Controls.Add(this.gridRules);
            this.tabRules.Controls.Add(this.panelRuleButtons);

            // ─── Form ───
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.panelTop);
            this.Name = "TaxManagementForm";
            this.Text = "Vergi Yönetimi";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;

            this.ResumeLayout(false);
        }

        #endregion
    }
}
