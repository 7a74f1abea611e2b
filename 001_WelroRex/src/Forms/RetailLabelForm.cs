/*
 * Shows the active retail price rows in an editable grid with a unit lookup, lets the user add,
 * delete and save rows, manages label report templates, and prints labels for the checked rows.
 * Each action opens its own short-lived SuiteDbContext on MainForm.ConnectionString. The grid is
 * bound to a List<RetailPrice> built by LoadData, and edits stay in that list until SaveData
 * copies them to the database. Two pieces of state are shared across methods: units, which feeds
 * the lookup, the default unit for new rows and the printed unit code, and selectedTemplateId,
 * which is set by ReloadDefaultTemplate or the selector and read by the designer and by printing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Drawing;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    /// <summary>
    /// Perakende Ürün Etiket Yönetimi Formu
    /// Fiyatlar ve Etiketler menüsünden açılır
    /// </summary>
    public class RetailLabelForm : DevExpress.XtraEditors.XtraForm
    {
        private GridControl gridControl;
        private GridView gridView;
        private ToolStrip toolbar;
        /// <summary>
        /// Stays null until a template is found, and PrintSelected refuses to print while it is
        /// null. ReloadDefaultTemplate overwrites it whenever it finds a template, which replaces
        /// any choice the user made in the selector.
        /// </summary>
        private int? selectedTemplateId;

        /// <summary>
        /// Active units ordered by name. LoadData fills this before ConfigureGrid binds it to the
        /// unit lookup. PrintSelected later maps a row's UnitID to the unit's Code through this
        /// list.
        /// </summary>
        private List<Unit> units;

        /// <summary>
        /// Controls are built first and the data is fetched by the Load handler, so the grid exists
        /// before LoadData assigns its DataSource.
        /// </summary>
        public RetailLabelForm()
        {
            InitializeComponent();
            this.Text = Localization.LanguageManager.T("Form.RetailLabel.Title");
            this.WindowState = FormWindowState.Maximized;
            this.Load += RetailLabelForm_Load;
        }

        /// <summary>
        /// Builds six toolbar buttons, each forwarding to one method, and a grid that fills the
        /// rest of the form. The grid is added before the top-docked toolbar so that the fill
        /// control does not slide under the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.ClientSize = new Size(1000, 600);
            this.SuspendLayout();

            // Toolbar
            toolbar = new ToolStrip { Dock = DockStyle.Top };
            var btnDesign = new ToolStripButton(Localization.LanguageManager.T("Form.RetailLabel.DesignReport"));
            btnDesign.Click += (s, e) => OpenReportDesigner();
            toolbar.Items.Add(btnDesign);

            var btnSelect = new ToolStripButton(Localization.LanguageManager.T("Form.RetailLabel.SelectTemplate"));
            btnSelect.Click += (s, e) => OpenTemplateSelector();
            toolbar.Items.Add(btnSelect);

            toolbar.Items.Add(new ToolStripSeparator());

            var btnAdd = new ToolStripButton(Localization.LanguageManager.T("Common.AddRow"));
            btnAdd.Click += (s, e) => AddRow();
            toolbar.Items.Add(btnAdd);

            var btnDelete = new ToolStripButton(Localization.LanguageManager.T("Common.DeleteRow"));
            btnDelete.Click += (s, e) => DeleteRow();
            toolbar.Items.Add(btnDelete);

            toolbar.Items.Add(new ToolStripSeparator());

            var btnSave = new ToolStripButton(Localization.LanguageManager.T("Common.Save"));
            btnSave.Click += (s, e) => SaveData();
            toolbar.Items.Add(btnSave);

            var btnPrint = new ToolStripButton(Localization.LanguageManager.T("Form.RetailLabel.PrintSelected"));
            btnPrint.Click += (s, e) => PrintSelected();
            toolbar.Items.Add(btnPrint);

            // Grid
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView();
            gridControl.MainView = gridView;

            this.Controls.Add(gridControl);
            this.Controls.Add(toolbar);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs the first data load once the form is loading. LoadData also picks the initial
        /// template.
        /// </summary>
        private void RetailLabelForm_Load(object sender, EventArgs e)
        {
            LoadData();
        }


        /// <summary>
        /// Units are loaded before the rows because ConfigureGrid binds the lookup to the units
        /// list. Rows are materialised with ToList, and AddRow and SaveData depend on the
        /// DataSource being exactly a List&lt;RetailPrice&gt; when they cast it back. Calling this
        /// again replaces the list, which drops any unsaved grid edits, and resets
        /// selectedTemplateId through ReloadDefaultTemplate.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // The context is disposed when the block ends, so the loaded entities are no
                // longer tracked. Grid edits change only the in-memory objects until SaveData
                // writes them back.
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Birimleri yükle
                    units = db.units.Where(u => u.IsActive).OrderBy(u => u.Name).ToList();

                    var list = db.retailPrices
                        .Where(r => r.IsActive)
                        .OrderBy(r => r.ProductName)
                        .ToList();
                    gridControl.DataSource = list;
                    ConfigureGrid();
                    
                    // Seçili şablonu yükle
                    ReloadDefaultTemplate();
                }
            }
            catch (Exception ex)
            {
                // Database errors often carry the real cause in InnerException. That message is
                // appended as a separate detail paragraph only when it is non-empty.
                string innerMsg = ex.InnerException?.Message ?? "";
                string message = string.Format(Localization.LanguageManager.T("Form.RetailLabel.LoadError"), ex.Message);
                if (!string.IsNullOrEmpty(innerMsg))
                {
                    message += "\n\n" + string.Format(Localization.LanguageManager.T("Common.Detail"), innerMsg);
                }
                XtraMessageBox.Show(message, Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Columns are cleared first because every LoadData call runs this method again. Without
        /// the clear, each reload would add another set of the four columns.
        /// </summary>
        private void ConfigureGrid()
        {
            gridView.Columns.Clear();

            // ProductName
            gridView.Columns.Add(new GridColumn
            {
                FieldName = "ProductName",
                Caption = Localization.LanguageManager.T("Entity.RetailLabel.ProductName"),
                Width = 200,
                VisibleIndex = 0
            });

            // Price
            gridView.Columns.Add(new GridColumn
            {
                FieldName = "Price",
                Caption = Localization.LanguageManager.T("Common.Price"),
                Width = 100,
                VisibleIndex = 1
            });

            // UnitID - LookUpEdit ile
            var unitColumn = new GridColumn
            {
                FieldName = "UnitID",
                Caption = Localization.LanguageManager.T("Common.Unit"),
                Width = 120,
                VisibleIndex = 2
            };
            // The lookup stores the unit ID in the row and shows the unit Name. Its source is the
            // units list as it stood when this method ran.
            var unitLookup = new RepositoryItemLookUpEdit();
            unitLookup.DataSource = units;
            unitLookup.DisplayMember = "Name";
            unitLookup.ValueMember = "ID";
            unitLookup.NullText = Localization.LanguageManager.T("Common.Select");
            unitLookup.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", Localization.LanguageManager.T("Entity.RetailLabel.UnitName")));
            unitColumn.ColumnEdit = unitLookup;
            gridView.Columns.Add(unitColumn);

            // FontSize
            gridView.Columns.Add(new GridColumn
            {
                FieldName = "FontSize",
                Caption = Localization.LanguageManager.T("Entity.RetailLabel.FontSize"),
                Width = 80,
                VisibleIndex = 3
            });

            // Options
            gridView.OptionsView.ShowGroupPanel = false;
            // Row selection uses check boxes. DeleteRow and PrintSelected read the checked rows
            // through GetSelectedRows.
            gridView.OptionsSelection.MultiSelect = true;
            gridView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
        }

        /// <summary>
        /// Inserts the new row into the database at once with a placeholder name, price 0 and the
        /// first active unit, or unit ID 1 if there are no units. It then appends the entity to the
        /// bound list instead of reloading, so unsaved edits in the other rows are kept.
        /// </summary>
        private void AddRow()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var newProduct = new RetailPrice
                    {
                        ProductName = Localization.LanguageManager.T("Form.RetailLabel.NewProduct"),
                        Price = 0,
                        UnitID = units.FirstOrDefault()?.ID ?? 1,
                        IsActive = true,
                        CreatedDate = DateTime.Now
                    };
                    db.retailPrices.Add(newProduct);
                    db.SaveChanges();
                    var list = gridControl.DataSource as List<RetailPrice>;
                    if (list != null)
                    {
                        list.Add(newProduct);
                        gridControl.RefreshDataSource();
                    }
                    else
                    {
                        // Used only when the DataSource is not the expected list. A full reload
                        // then shows the new row, at the cost of discarding pending edits.
                        LoadData();
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(Localization.LanguageManager.T("Common.ErrorFormat"), ex.Message), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Deletes physically with Remove, unlike template deletion, which only sets IsActive to
        /// false. Only the row at selected[0] is removed even when several rows are checked. The
        /// reload afterwards discards unsaved edits in the other rows.
        /// </summary>
        private void DeleteRow()
        {
            var selected = gridView.GetSelectedRows();
            // With no checked rows, the user gets a warning and nothing is touched.
            if (selected.Length == 0)
            {
                XtraMessageBox.Show(Localization.LanguageManager.T("Common.SelectRow"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                var product = gridView.GetRow(selected[0]) as RetailPrice;
                if (product != null)
                {
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // Find looks the row up by key in a fresh context. If another action
                        // already removed it, the method does nothing and no reload happens.
                        var dbProduct = db.retailPrices.Find(product.ID);
                        if (dbProduct != null)
                        {
                            db.retailPrices.Remove(dbProduct);
                            db.SaveChanges();
                            LoadData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(Localization.LanguageManager.T("Common.ErrorFormat"), ex.Message), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Copies ProductName, Price, UnitID and FontSize from every row in the bound list onto a
        /// freshly found database record, then commits everything with one SaveChanges. IsActive
        /// and the other fields are not copied. Rows whose record no longer exists are skipped
        /// silently.
        /// </summary>
        private void SaveData()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var list = gridControl.DataSource as List<RetailPrice>;
                    if (list != null)
                    {
                        foreach (var item in list)
                        {
                            // The context is new, so each Find queries the database. A grid of N
                            // rows costs up to N lookups before the single save.
                            var dbItem = db.retailPrices.Find(item.ID);
                            if (dbItem != null)
                            {
                                dbItem.ProductName = item.ProductName;
                                dbItem.Price = item.Price;
                                dbItem.UnitID = item.UnitID;
                                dbItem.FontSize = item.FontSize;
                            }
                        }
                        db.SaveChanges();
                        // The confirmation shows only when the list cast succeeded. If the
                        // DataSource has another type, nothing is saved and no message appears.
                        XtraMessageBox.Show(Localization.LanguageManager.T("Common.Saved"), Localization.LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(Localization.LanguageManager.T("Common.ErrorFormat"), ex.Message), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ════════════════════════════════════════════════════════════════════════════════
        // RAPOR TASARIMI
        // ════════════════════════════════════════════════════════════════════════════════

        private void OpenReportDesigner()
        {
            // Report designer formunu aç (RetailLabel tipi)
            using (var designer = new ReportDesignerForm("RetailLabel", selectedTemplateId))
            {
                // The designer receives the current selectedTemplateId, which can still be null if
                // no template has been found yet.
                designer.StartPosition = FormStartPosition.CenterParent;
                designer.ShowDialog(this);
                
                // Formu kapattıktan sonra şablonları yeniden yükle
                // Kullanıcı yeni şablon ekledi veya default'u değiştirdi olabilir
                ReloadDefaultTemplate();
            }
        }

        /// <summary>
        /// Chooses the active RetailLabel template, with IsDefault descending so a default one
        /// wins. For example, with A (not default) and B (default), B is chosen. When none is
        /// marked default, the first row of the otherwise unordered result is taken.
        /// </summary>
        private void ReloadDefaultTemplate()
        {
            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var defaultTemplate = db.reportTemplates
                        .Where(t => t.IsActive && t.Type == "RetailLabel")
                        .OrderByDescending(t => t.IsDefault)
                        .FirstOrDefault();

                    // If no template exists, the previous selection is left as it was rather than
                    // cleared.
                    if (defaultTemplate != null)
                    {
                        selectedTemplateId = defaultTemplate.ID;
                    }
                }
            }
            catch
            {
                // Any query failure is swallowed and leaves no template selected, so PrintSelected
                // will warn instead of printing.
                selectedTemplateId = null;
            }
        }

        /// <summary>
        /// Builds a modal dialog in code that lists the RetailLabel templates and offers five
        /// actions on the focused row. Select, Copy and Set Default close the dialog, while Design
        /// and Delete rebind the grid and keep it open. Only Select changes selectedTemplateId. The
        /// caller ignores the dialog result.
        /// </summary>
        private void OpenTemplateSelector()
        {
            // Kaydedilmiş şablonları getir (RetailLabel tipine göre filtrele)
            var templates = ReportDesignerForm.GetAvailableTemplates("RetailLabel");
            
            // A null or empty template list shows an information message, and the dialog is never
            // built.
            if (templates == null || templates.Count == 0)
            {
                XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.NoTemplateFound"), Localization.LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Şablon seçim formu
            using (var form = new DevExpress.XtraEditors.XtraForm())
            {
                form.Text = Localization.LanguageManager.T("Form.RetailLabel.SelectTemplate");
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(800, 450);

                var grid = new DevExpress.XtraGrid.GridControl();
                grid.Dock = DockStyle.Fill;
                var view = new DevExpress.XtraGrid.Views.Grid.GridView(grid);
                grid.MainView = view;
                grid.ViewCollection.Add(view);
                // The view is read-only, so clicks only move focus. Every button works on
                // FocusedRowHandle.
                view.OptionsBehavior.Editable = false;
                view.OptionsSelection.EnableAppearanceFocusedRow = true;
                view.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFullFocus;
                // Columns are generated from the template objects. Each tweak below is guarded by
                // a null check and an empty catch, so a missing column leaves the generated layout
                // as it is.
                grid.DataSource = templates;

                // ReportLayout kolonunu gizle
                try
                {
                    // Hides the stored layout data, which is not meant for display.
                    if (view.Columns["ReportLayout"] != null)
                        view.Columns["ReportLayout"].Visible = false;
                }
                catch { }

                // Name kolonunu görünür yap ve başlığı düzelt
                try
                {
                    if (view.Columns["Name"] != null)
                    {
                        view.Columns["Name"].Caption = Localization.LanguageManager.T("Common.Name");
                        view.Columns["Name"].VisibleIndex = 0;
                    }
                }
                catch { }

                // Description
                try
                {
                    if (view.Columns["Description"] != null)
                    {
                        view.Columns["Description"].Caption = Localization.LanguageManager.T("Common.Description");
                        view.Columns["Description"].VisibleIndex = 1;
                    }
                }
                catch { }

                // IsDefault
                try
                {
                    if (view.Columns["IsDefault"] != null)
                    {
                        view.Columns["IsDefault"].Caption = Localization.LanguageManager.T("Common.Default");
                        view.Columns["IsDefault"].VisibleIndex = 2;
                    }
                }
                catch { }

                // Butonlar
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40 };
                var btnSelect = new SimpleButton { Text = Localization.LanguageManager.T("Common.Select"), Width = 100 };
                var btnCopy = new SimpleButton { Text = Localization.LanguageManager.T("Common.Copy"), Width = 100 };
                var btnSetDefault = new SimpleButton { Text = Localization.LanguageManager.T("Form.RetailLabel.SetDefault"), Width = 120 };
                var btnDesign = new SimpleButton { Text = Localization.LanguageManager.T("Common.Design"), Width = 120 };
                var btnDelete = new SimpleButton { Text = Localization.LanguageManager.T("Common.Delete"), Width = 100 };
                panel.Controls.AddRange(new Control[] { btnSelect, btnCopy, btnSetDefault, btnDesign, btnDelete });

                // The fill grid is added before the bottom-docked button panel for the same
                // docking reason as in InitializeComponent.
                form.Controls.Add(grid);
                form.Controls.Add(panel);

                // Negative handles mean no data row is focused, and the button then does nothing.
                // A valid choice replaces selectedTemplateId and closes the dialog with OK.
                btnSelect.Click += (s, e) =>
                {
                    var focusedRowHandle = view.FocusedRowHandle;
                    if (focusedRowHandle >= 0)
                    {
                        var tpl = view.GetRow(focusedRowHandle) as ReportTemplate;
                        if (tpl != null)
                        {
                            selectedTemplateId = tpl.ID;
                            form.DialogResult = DialogResult.OK;
                            form.Close();
                        }
                    }
                };

                // Prompts for a name prefilled with the source name plus "_copy", and returns on
                // cancel or empty input. The copy keeps the layout, type and active flag but is
                // never default, so the existing default stays the only one. The dialog then
                // closes, so the copy appears only when the selector is reopened.
                btnCopy.Click += (s, e) =>
                {
                    var focusedRowHandle = view.FocusedRowHandle;
                    if (focusedRowHandle < 0) return;

                    var tpl = view.GetRow(focusedRowHandle) as ReportTemplate;
                    if (tpl == null) return;

                    var newName = DevExpress.XtraEditors.XtraInputBox.Show(Localization.LanguageManager.T("Form.RetailLabel.NewTemplateName"), Localization.LanguageManager.T("Form.RetailLabel.CopyTemplate"), tpl.Name + "_copy");
                    if (string.IsNullOrEmpty(newName))
                        return;

                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var copy = new ReportTemplate
                        {
                            Name = newName,
                            Description = tpl.Description,
                            ReportLayout = tpl.ReportLayout,
                            Type = tpl.Type,
                            IsActive = tpl.IsActive,
                            IsDefault = false,
                            CreatedDate = DateTime.Now
                        };
                        db.reportTemplates.Add(copy);
                        db.SaveChanges();

                        XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.TemplateCopied"), Localization.LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    // Formu kapat
                    form.Close();
                };

                // Opens the designer on the focused template's own type and ID, owned by this
                // dialog. The list is then fetched again and rebound so that changes made in the
                // designer show.
                btnDesign.Click += (s, e) =>
                {
                    var focusedRowHandle = view.FocusedRowHandle;
                    if (focusedRowHandle < 0) return;

                    var tpl = view.GetRow(focusedRowHandle) as ReportTemplate;
                    if (tpl == null) return;

                    // Tasarım ekranını aç
                    using (var designer = new ReportDesignerForm(tpl.Type, tpl.ID))
                    {
                        designer.StartPosition = FormStartPosition.CenterParent;
                        designer.ShowDialog(form);
                    }

                    // Grid'i yenile
                    var list = ReportDesignerForm.GetAvailableTemplates("RetailLabel");
                    grid.DataSource = list;
                };

                // Clears IsDefault on every template of the same type, active or not, then marks
                // the focused one. Both changes go through a single SaveChanges, and that call
                // happens only if the focused template is still found. If it is not found, the
                // cleared flags are never saved.
                btnSetDefault.Click += (s, e) =>
                {
                    var focusedRowHandle = view.FocusedRowHandle;
                    if (focusedRowHandle < 0) return;

                    var tpl = view.GetRow(focusedRowHandle) as ReportTemplate;
                    if (tpl == null) return;

                    // Önce aynı tipteki tüm şablonların default'unu false yap
                    using (var db = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // Uses the clicked template's own Type rather than the literal
                        // "RetailLabel", so only templates of that type are touched.
                        var existingDefaults = db.reportTemplates
                            .Where(t => t.Type == tpl.Type && t.IsDefault)
                            .ToList();
                        
                        foreach (var existing in existingDefaults)
                        {
                            existing.IsDefault = false;
                        }

                        // Seçili şablonu default yap
                        var template = db.reportTemplates.Find(tpl.ID);
                        if (template != null)
                        {
                            template.IsDefault = true;
                            db.SaveChanges();
                            XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.SetAsDefault"), Localization.LanguageManager.T("MsgTitle.Info"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }

                    // Formu kapat
                    form.Close();
                };

                // After confirmation, "deleting" only sets IsActive to false.
                // ReloadDefaultTemplate and the active filter then skip that template, but the
                // record remains.
                btnDelete.Click += (s, e) =>
                {
                    var focusedRowHandle = view.FocusedRowHandle;
                    if (focusedRowHandle < 0) return;

                    var tpl = view.GetRow(focusedRowHandle) as ReportTemplate;
                    if (tpl == null) return;

                    if (XtraMessageBox.Show(string.Format(Localization.LanguageManager.T("Form.ReportTemplate.DeleteConfirm"), tpl.Name), Localization.LanguageManager.T("MsgTitle.Confirm"), 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        using (var db = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            var template = db.reportTemplates.Find(tpl.ID);
                            if (template != null)
                            {
                                template.IsActive = false;
                                db.SaveChanges();
                            }
                        }
                        var list = ReportDesignerForm.GetAvailableTemplates("RetailLabel");
                        grid.DataSource = list;
                    }
                };

                // Blocks until the dialog is closed by a button or by the user.
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Collects the checked data rows, loads the selected template's layout and builds one
        /// report per product. Each report gets the product's parameters, and its product-name
        /// label gets the row's font size. The pages are merged into the first report, and the
        /// result is shown in a print preview.
        /// </summary>
        private void PrintSelected()
        {
            // Seçili satırları al
            var selectedRows = gridView.GetSelectedRows();
            var products = new List<RetailPrice>();
            
            foreach (var rowHandle in selectedRows)
            {
                // Negative handles are not data rows and are skipped.
                if (rowHandle >= 0)
                {
                    var product = gridView.GetRow(rowHandle) as RetailPrice;
                    if (product != null)
                        products.Add(product);
                }
            }

            if (products.Count == 0)
            {
                XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.SelectRowsToPrint"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Printing needs a template chosen by ReloadDefaultTemplate or the selector.
            if (!selectedTemplateId.HasValue)
            {
                XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.SelectReportTemplate"), Localization.LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var template = db.reportTemplates.Find(selectedTemplateId.Value);
                    // A missing template or an empty layout stops printing before any report is
                    // built.
                    if (template == null || template.ReportLayout == null || template.ReportLayout.Length == 0)
                    {
                        XtraMessageBox.Show(Localization.LanguageManager.T("Form.RetailLabel.TemplateLoadError"), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // Tüm seçili ürünler için rapor oluştur
                    XtraReport combinedReport = null;
                    
                    foreach (var selectedProduct in products)
                    {
                        // Yeni bir rapor oluştur ve layout'u yükle
                        var currentReport = new XtraReport();
                        // Each product gets its own report instance loaded from the same layout,
                        // so parameter values and BeforePrint handlers do not carry over between
                        // products.
                        ReportLayoutHelper.TryLoadLayout(currentReport, template.ReportLayout);

                        // Ürün bilgilerini doldur
                        var unit = units.FirstOrDefault(u => u.ID == selectedProduct.UnitID)?.Code ?? "";
                        var displayProductName = FormatProductName(selectedProduct.ProductName ?? "");
                        
                        // ProductName, Price and Unit are set without a presence check. PrintDate
                        // is filled only when the layout defines that parameter.
                        currentReport.Parameters["ProductName"].Value = displayProductName;
                        // A null price prints as 0.
                        currentReport.Parameters["Price"].Value = selectedProduct.Price ?? 0;
                        currentReport.Parameters["Unit"].Value = unit;
                        if (currentReport.Parameters["PrintDate"] != null)
                            currentReport.Parameters["PrintDate"].Value = DateTime.Now.ToString("dd.MM.yyyy");

                        // A FontSize of 0 or below falls back to 72. For example, FontSize 0
                        // prints at 72 and FontSize 48 prints at 48.
                        int fontSize = selectedProduct.FontSize > 0 ? selectedProduct.FontSize : 72;

                        // The BeforePrint handlers must be attached before CreateDocument, which
                        // generates the pages and raises those events.
                        SetupLabelBeforePrint(currentReport, fontSize);
                        // The pages must exist before they can be copied into the combined report.
                        currentReport.CreateDocument();

                        // Sayfaları combined report'a ekle
                        if (combinedReport == null)
                        {
                            // The first product's report becomes the container, and later reports
                            // only give up their pages. With three one-page products, the preview
                            // shows three pages.
                            combinedReport = currentReport;
                        }
                        else
                        {
                            combinedReport.Pages.AddRange(currentReport.Pages);
                        }
                    }

                    if (combinedReport != null)
                    {
                        // print the combined report
                        var printTool = new ReportPrintTool(combinedReport, false);
                        // Shows a preview with the print commands rather than sending straight to
                        // the printer.
                        printTool.ShowPreviewDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(string.Format(Localization.LanguageManager.T("Form.RetailLabel.PrintError"), ex.Message), Localization.LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Ürün adını boşluklara göre satırlara böl
        /// "N'age M'age" -> "N'age\nM'age"
        /// </summary>
        private string FormatProductName(string productName)
        {
            // Null, empty or whitespace-only names are returned unchanged.
            if (string.IsNullOrWhiteSpace(productName))
                return productName;

            // Boşluklara göre böl ve her kelimeyi yeni satıra yaz
            var words = productName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Splitting only on spaces drops repeated spaces, so "Red  Apple Large" becomes three
            // lines. Tabs are not split on.
            return string.Join("\n", words);
        }

        /// <summary>
        /// Fiyat etiketi raporunu yazdırma öncesi hazırla
        /// ProductName label'ını bul, BeforePrint event'ini bağla
        /// Font boyutu, Bold/Italic stilini koru
        /// </summary>
        private void SetupLabelBeforePrint(XtraReport report, int customFontSize)
        {
            // Each band is searched separately, so one product-name label can be adjusted per
            // band.
            foreach (XRControl band in report.Bands)
            {
                SetupLabelBeforePrintInContainer(band, customFontSize);
            }
        }

        /// <summary>
        /// Container içindeki ProductName label'ını bul ve BeforePrint ekle
        /// Font boyutu sadece belirlenen boyutta olsun, diğer özellikler korunsun
        /// Bold/Italic stil bilgisi korunuyor
        /// </summary>
        private void SetupLabelBeforePrintInContainer(XRControl container, int customFontSize)
        {
            // A label counts as the product-name label when any of its expression bindings
            // mentions ProductName, or when its name matches one of the listed names or contains
            // ProductName. Controls that are not matched are searched recursively through their
            // children.
            foreach (XRControl ctrl in container.Controls)
            {
                if (ctrl is XRLabel label)
                {
                    // Label'ın ExpressionBindings'ine bak, ProductName olup olmadığını kontrol et
                    bool isProductNameLabel = false;
                    foreach (ExpressionBinding binding in label.ExpressionBindings)
                    {
                        if (binding.Expression.Contains("ProductName"))
                        {
                            isProductNameLabel = true;
                            break;
                        }
                    }

                    // Veya label'ın name'ini kontrol et
                    if (!isProductNameLabel && (label.Name == "lblProductName" || label.Name == "label1" ||
                        (label.Name != null && label.Name.Contains("ProductName"))))
                    {
                        isProductNameLabel = true;
                    }

                    if (isProductNameLabel)
                    {
                        // Copied into a local variable so that the handler keeps this report's
                        // size.
                        int fontSize = customFontSize;
                        label.BeforePrint += (sender, e) =>
                        {
                            if (sender is XRLabel senderLabel)
                            {
                                // Font boyutu değiştir, ama Bold/Italic stilini koru
                                string fontName = senderLabel.Font.Name;
                                DXFontStyle style = DXFontStyle.Regular;
                                
                                if (senderLabel.Font.Bold)
                                    style |= DXFontStyle.Bold;
                                if (senderLabel.Font.Italic)
                                    style |= DXFontStyle.Italic;
                                
                                // Only the font family and the Bold and Italic flags are carried
                                // over. The size is replaced by the row's value when the label is
                                // printed.
                                senderLabel.Font = new DXFont(fontName, fontSize, style);
                                
                                // TextAlignment'ı MiddleCenter yap - Ortalanmış
                                senderLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
                            }
                        };
                        // Returning stops the scan of this container after the first match,
                        // including its later siblings. The outer band loop and any enclosing
                        // recursion continue with their own remaining controls.
                        return;
                    }
                }

                // İç içe container'lar için recursive arama
                if (ctrl.Controls.Count > 0)
                {
                    // Descends into nested containers such as panels or tables to find labels
                    // placed inside them.
                    SetupLabelBeforePrintInContainer(ctrl, customFontSize);
                }
            }
        }
    }
}
