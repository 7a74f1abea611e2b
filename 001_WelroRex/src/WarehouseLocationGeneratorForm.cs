/*
 * Builds a grid of warehouse locations from four nested counts and then inserts them as a
 * parent-linked hierarchy through WarehouseLocationService. BuildForm lays out the count editors,
 * the preview grid and the buttons. BtnGenerate_Click expands the counts into a flat list of
 * LocationPreviewRow, one row per deepest-level location, and binds it to the grid. BtnSave_Click
 * reads the same editors again and saves aisle, rack, section and cell records in nested loops.
 * Each saved parent's returned id becomes the ParentId of its children. Save is enabled only by a
 * successful preview, and changing any count or the aisle pattern disables it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Localization;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Pairs a WarehouseLocationType with display text; ToString returns the text, so a list
    /// control that shows items by ToString displays the text rather than the enum name.
    /// </summary>
    internal class LocationTypeItem
    {
        public WarehouseLocationType Value { get; }
        public string DisplayText { get; }
        public LocationTypeItem(WarehouseLocationType value, string displayText) { Value = value; DisplayText = displayText; }
        public override string ToString() => DisplayText;
    }

    public class WarehouseLocationGeneratorForm : XtraForm
    {
        /// <summary>
        /// Stamped as WarehouseId on every record that BtnSave_Click creates.
        /// </summary>
        private readonly int _warehouseId;
        private readonly string _warehouseName;
        /// <summary>
        /// Created in the constructor from MainForm.ConnectionString; every SaveLocation call in
        /// BtnSave_Click goes through this instance.
        /// </summary>
        private readonly WarehouseLocationService _service;

        private SpinEdit _spinKoridorCount;
        /// <summary>
        /// Index 0 produces letter aisle codes through AlphaCode; index 1 produces two-digit
        /// numbers. BtnGenerate_Click and BtnSave_Click both read SelectedIndex, so they must
        /// agree.
        /// </summary>
        private ComboBoxEdit _cmbKoridorPattern; // A,B,C vs 01,02,03
        private SpinEdit _spinRafCount;
        private SpinEdit _spinBolmeCount;
        private SpinEdit _spinHucreCount;
        private TextEdit _txtSeparator;
        private GridControl _previewGrid;
        private GridView _previewView;
        private SimpleButton _btnGenerate;
        private SimpleButton _btnSave;
        private SimpleButton _btnCancel;
        private LabelControl _lblSummary;
        /// <summary>
        /// Holds the last preview and is cleared at the start of each preview run. BtnSave_Click
        /// uses its Count only as a guard and in messages, not as the source of records.
        /// </summary>
        private List<LocationPreviewRow> _previewData = new List<LocationPreviewRow>();

        public WarehouseLocationGeneratorForm(int warehouseId, string warehouseName)
        {
            _warehouseId = warehouseId;
            _warehouseName = warehouseName;
            _service = new WarehouseLocationService(MainForm.ConnectionString);
            BuildForm();
        }

        /// <summary>
        /// Builds a fixed-size dialog with a settings panel on top, the preview grid filling the
        /// middle and the action buttons at the bottom. It also wires the handlers that gate the
        /// save button.
        /// </summary>
        private void BuildForm()
        {
            Text = LanguageManager.T("Form.LocationGenerator.Title");
            Size = new Size(850, 650);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            // === Üst Panel: Ayarlar ===
            var topPanel = new Panel { Dock = DockStyle.Top, Height = 220, Padding = new Padding(15, 10, 15, 5) };

            var lblInfo = new LabelControl
            {
                Text = string.Format(LanguageManager.T("Form.LocationGenerator.Subtitle"), _warehouseName),
                Location = new Point(15, 10),
                Font = new Font("Tahoma", 10, FontStyle.Bold),
                AutoSizeMode = LabelAutoSizeMode.None
            };
            topPanel.Controls.Add(lblInfo);

            // Layout cursor: each settings row moves it down 32 pixels, and the labels sit 3
            // pixels lower than their inputs so the text lines up.
            int y = 40;
            int labelWidth = 140;
            int inputX = 160;
            int inputWidth = 120;

            // Koridor sayısı
            var lblKor = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.AisleCount"), Location = new Point(15, y + 3), Width = labelWidth };
            _spinKoridorCount = new SpinEdit { Location = new Point(inputX, y), Width = inputWidth };
            // A zero aisle count is allowed in the editor but is rejected by BtnGenerate_Click
            // with a warning.
            _spinKoridorCount.Properties.MinValue = 0;
            _spinKoridorCount.Properties.MaxValue = 50;
            _spinKoridorCount.Properties.IsFloatValue = false;
            _spinKoridorCount.EditValue = 3;
            topPanel.Controls.Add(lblKor);
            topPanel.Controls.Add(_spinKoridorCount);

            // Koridor numaralama deseni
            var lblPattern = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.NamingPattern"), Location = new Point(300, y + 3), Width = labelWidth };
            _cmbKoridorPattern = new ComboBoxEdit { Location = new Point(450, y), Width = 150 };
            _cmbKoridorPattern.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            _cmbKoridorPattern.Properties.Items.AddRange(new object[] { "A, B, C, D...", "01, 02, 03..." });
            _cmbKoridorPattern.SelectedIndex = 0;
            topPanel.Controls.Add(lblPattern);
            topPanel.Controls.Add(_cmbKoridorPattern);
            y += 32;

            // Raf sayısı
            var lblRaf = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.RackCount"), Location = new Point(15, y + 3), Width = labelWidth };
            _spinRafCount = new SpinEdit { Location = new Point(inputX, y), Width = inputWidth };
            _spinRafCount.Properties.MinValue = 0;
            // Racks allow up to 100, so their codes can grow to three digits ("100"), because "D2"
            // pads to a minimum of two digits, not a maximum.
            _spinRafCount.Properties.MaxValue = 100;
            _spinRafCount.Properties.IsFloatValue = false;
            _spinRafCount.EditValue = 5;
            topPanel.Controls.Add(lblRaf);
            topPanel.Controls.Add(_spinRafCount);
            y += 32;

            // Bölüm sayısı
            var lblBolme = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.SectionCount"), Location = new Point(15, y + 3), Width = labelWidth };
            _spinBolmeCount = new SpinEdit { Location = new Point(inputX, y), Width = inputWidth };
            _spinBolmeCount.Properties.MinValue = 0;
            _spinBolmeCount.Properties.MaxValue = 50;
            _spinBolmeCount.Properties.IsFloatValue = false;
            _spinBolmeCount.EditValue = 3;
            topPanel.Controls.Add(lblBolme);
            topPanel.Controls.Add(_spinBolmeCount);
            y += 32;

            // Hücre sayısı
            var lblHucre = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.CellCount"), Location = new Point(15, y + 3), Width = labelWidth };
            _spinHucreCount = new SpinEdit { Location = new Point(inputX, y), Width = inputWidth };
            _spinHucreCount.Properties.MinValue = 0;
            _spinHucreCount.Properties.MaxValue = 50;
            _spinHucreCount.Properties.IsFloatValue = false;
            // Defaults to 0, which stops the hierarchy at sections. In both handlers a zero count
            // at any level ends nesting there.
            _spinHucreCount.EditValue = 0;
            topPanel.Controls.Add(lblHucre);
            topPanel.Controls.Add(_spinHucreCount);

            var lblHucreHint = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.CellHint"), Location = new Point(300, y + 3), ForeColor = Color.Gray, AutoSizeMode = LabelAutoSizeMode.None };
            topPanel.Controls.Add(lblHucreHint);
            y += 32;

            // Ayraç
            var lblSep = new LabelControl { Text = LanguageManager.T("Form.LocationGenerator.Separator"), Location = new Point(15, y + 3), Width = labelWidth };
            // Defaults to "-". The separator only joins segments in the preview's FullPath; each
            // saved record stores just its own segment in Code.
            _txtSeparator = new TextEdit { Location = new Point(inputX, y), Width = 50, Text = "-" };
            topPanel.Controls.Add(lblSep);
            topPanel.Controls.Add(_txtSeparator);

            _btnGenerate = new SimpleButton { Text = LanguageManager.T("Form.LocationGenerator.Preview"), Location = new Point(300, y - 2), Width = 140, Height = 28 };
            _btnGenerate.Click += BtnGenerate_Click;
            topPanel.Controls.Add(_btnGenerate);

            _lblSummary = new LabelControl { Text = "", Location = new Point(460, y + 3), ForeColor = Color.DarkBlue, Font = new Font("Tahoma", 9, FontStyle.Bold), AutoSizeMode = LabelAutoSizeMode.None };
            topPanel.Controls.Add(_lblSummary);

            Controls.Add(topPanel);

            // === Orta: Önizleme Grid ===
            _previewGrid = new GridControl { Dock = DockStyle.Fill };
            _previewView = new GridView(_previewGrid);
            _previewGrid.MainView = _previewView;
            _previewGrid.ViewCollection.Add(_previewView);
            _previewView.OptionsBehavior.Editable = false;
            _previewView.OptionsBehavior.ReadOnly = true;
            _previewView.OptionsView.ShowGroupPanel = false;
            _previewView.OptionsView.ShowAutoFilterRow = true;
            Controls.Add(_previewGrid);

            // === Alt Panel: Butonlar ===
            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 50, Padding = new Padding(15, 10, 15, 10) };
            // Starts disabled, so saving always requires a preview first.
            _btnSave = new SimpleButton { Text = LanguageManager.T("Form.LocationGenerator.CreateAll"), Width = 180, Height = 30, Dock = DockStyle.Right, Enabled = false };
            _btnSave.Appearance.Font = new Font("Tahoma", 9, FontStyle.Bold);
            _btnSave.Click += BtnSave_Click;

            _btnCancel = new SimpleButton { Text = LanguageManager.T("Common.Cancel"), Width = 100, Height = 30, Dock = DockStyle.Right };
            // Sets DialogResult.Cancel explicitly so callers can tell a cancel from the OK that
            // BtnSave_Click sets after a successful save.
            _btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

            bottomPanel.Controls.Add(_btnSave);
            bottomPanel.Controls.Add(_btnCancel);
            Controls.Add(bottomPanel);

            // The Fill-docked grid must be at the front of the z-order so that docking lays it out
            // last, in the space left by the top and bottom panels; otherwise the panels would
            // overlap it.
            _previewGrid.BringToFront();

            // Any change to a count or to the pattern invalidates the preview, so the records
            // saved always come from the counts last previewed. The separator editor is not hooked
            // because it does not affect saved data.
            _spinKoridorCount.EditValueChanged += (s, e) => _btnSave.Enabled = false;
            _spinRafCount.EditValueChanged += (s, e) => _btnSave.Enabled = false;
            _spinBolmeCount.EditValueChanged += (s, e) => _btnSave.Enabled = false;
            _spinHucreCount.EditValueChanged += (s, e) => _btnSave.Enabled = false;
            _cmbKoridorPattern.SelectedIndexChanged += (s, e) => _btnSave.Enabled = false;
        }

        /// <summary>
        /// Converts a 1-based index into base-26 letters with no zero digit: decrementing before
        /// each step maps 1..26 to A..Z. Example: 27 becomes 26, giving 26 % 26 = 0 → "A" and 26 /
        /// 26 = 1; then 1 becomes 0 → "A", giving "AA". For 50, the aisle maximum: 49 → "X", then 1
        /// → "A", giving "AX". Zero or a negative number returns an empty string.
        /// </summary>
        private static string AlphaCode(int n)
        {
            string s = "";
            while (n > 0)
            {
                n--;
                s = (char)('A' + n % 26) + s;
                n /= 26;
            }
            return s;
        }

        /// <summary>
        /// Expands the counts depth-first into rows whose FullPath joins the aisle, rack, section
        /// and cell codes with the separator. Only the deepest populated level produces rows: with
        /// counts 3, 5, 3, 0 it yields 45 section rows, from "A-01-01" to "C-05-03".
        /// </summary>
        private void BtnGenerate_Click(object sender, EventArgs e)
        {
            // SpinEdit.Value is a decimal; IsFloatValue = false keeps it whole, so the int cast
            // drops nothing.
            int koridorCount = (int)_spinKoridorCount.Value;
            int rafCount = (int)_spinRafCount.Value;
            int bolmeCount = (int)_spinBolmeCount.Value;
            int hucreCount = (int)_spinHucreCount.Value;
            bool useAlpha = _cmbKoridorPattern.SelectedIndex == 0; // A,B,C
            // A cleared text box gives an empty string rather than null, so in that case the path
            // segments are joined with nothing between them.
            string separator = _txtSeparator.Text ?? "-";

            // An aisle is the root of every path, so with no aisles nothing can be generated; the
            // preview and the save button keep their previous state.
            if (koridorCount == 0)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.LocationGenerator.AtLeastOneAisle"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            _previewData.Clear();

            for (int k = 1; k <= koridorCount; k++)  
            {
                // Uses letters (A, B, ... Z, AA...) or zero-padded numbers ("01", "02"...). The
                // same expression appears in BtnSave_Click, so both handlers produce identical
                // codes.
                string koridorCode = useAlpha ? AlphaCode(k) : k.ToString("D2");

                // With no racks the aisle itself is the leaf, so the aisle gets a level 1 row and
                // the rack loop is skipped. The section and cell checks below follow the same
                // pattern one level deeper.
                if (rafCount == 0)
                {
                    _previewData.Add(new LocationPreviewRow
                    {
                        FullPath = koridorCode,
                        LocationType = LanguageManager.T("Form.WarehouseLocation.TypeKoridor"),
                        Level = 1
                    });
                    continue;
                }

                for (int r = 1; r <= rafCount; r++) 
                {
                    string rafCode = r.ToString("D2");

                    if (bolmeCount == 0)  
                    {
                        _previewData.Add(new LocationPreviewRow
                        {
                            FullPath = $"{koridorCode}{separator}{rafCode}",
                            LocationType = LanguageManager.T("Form.WarehouseLocation.TypeRaf"),
                            Level = 2
                        });
                        continue;
                    }

                    for (int b = 1; b <= bolmeCount; b++)  
                    {
                        string bolmeCode = b.ToString("D2");

                        if (hucreCount == 0) {
                            _previewData.Add(new LocationPreviewRow
                            {
                                FullPath = $"{koridorCode}{separator}{rafCode}{separator}{bolmeCode}",
                                LocationType = LanguageManager.T("Form.WarehouseLocation.TypeBolme"),
                                Level = 3
                            });
                            continue;
                        }

                        // Cell rows multiply through every level; at the editors' maximums of 50 ×
                        // 100 × 50 × 50 this builds 12,500,000 rows in memory.
                        for (int h = 1; h <= hucreCount; h++)  
                        {
                            string hucreCode = h.ToString("D2");
                            _previewData.Add(new LocationPreviewRow
                            {
                                FullPath = $"{koridorCode}{separator}{rafCode}{separator}{bolmeCode}{separator}{hucreCode}",
                                LocationType = LanguageManager.T("Form.WarehouseLocation.TypeHucre"),
                                Level = 4
                            });
                        }
                    }
                }
            }

            // A new BindingList is wrapped around the same list on each run, so the grid rebinds;
            // PopulateColumns then rebuilds the columns from LocationPreviewRow's properties.
            _previewGrid.DataSource = new System.ComponentModel.BindingList<LocationPreviewRow>(_previewData);
            _previewView.PopulateColumns();

            // Level sütununu gizle
            if (_previewView.Columns["Level"] != null)
                _previewView.Columns["Level"].Visible = false;

            // FullPath sütunu
            var colPath = _previewView.Columns["FullPath"];
            if (colPath != null)
            {
                // The localized caption replaces whatever caption PopulateColumns derived from the
                // property.
                colPath.Caption = LanguageManager.T("Form.WarehouseLocation.FullPath");
                colPath.Width = 200;
            }

            // LocationType sütunu
            var colType = _previewView.Columns["LocationType"];
            if (colType != null)
            {
                colType.Caption = LanguageManager.T("Form.WarehouseLocation.LocationType");
                colType.Width = 120;
            }

            // The count shows only leaf rows, not the parent records that saving also creates.
            _lblSummary.Text = string.Format(LanguageManager.T("Form.LocationGenerator.TotalLocations"), _previewData.Count);
            // Only a non-empty preview enables saving; combined with the change handlers, this
            // keeps save tied to the current counts.
            _btnSave.Enabled = _previewData.Count > 0;
        }

        /// <summary>
        /// Asks for confirmation, then inserts every level top-down. Each record is saved before
        /// its children, because the id that SaveLocation returns becomes their ParentId. With
        /// counts 3, 5, 3, 0 it inserts 3 aisles, 15 racks and 45 sections, 63 records in all,
        /// while the messages report the preview's 45.
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            if (_previewData.Count == 0) return;

            if (XtraMessageBox.Show(
                string.Format(LanguageManager.T("Form.LocationGenerator.ConfirmCreate"), _previewData.Count),
                LanguageManager.T("MsgTitle.Confirm"),
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                Cursor = Cursors.WaitCursor;
                // The values are read from the editors again rather than from the preview rows.
                // This matches the preview only because the change handlers disable saving
                // whenever these values change.
                bool useAlpha = _cmbKoridorPattern.SelectedIndex == 0;
                int koridorCount = (int)_spinKoridorCount.Value;
                int rafCount = (int)_spinRafCount.Value;
                int bolmeCount = (int)_spinBolmeCount.Value;
                int hucreCount = (int)_spinHucreCount.Value;

                // Önce koridorları oluştur
                for (int k = 1; k <= koridorCount; k++)
                {
                    string koridorCode = useAlpha ? AlphaCode(k) : k.ToString("D2");
                    // Aisles have no ParentId and are the roots; SortOrder is the 1-based loop
                    // index, so siblings keep their generation order.
                    var koridor = new WarehouseLocation
                    {
                        WarehouseId = _warehouseId,
                        CompanyId = MainForm.ActiveCompanyId,
                        Code = koridorCode,
                        LocationType = WarehouseLocationType.Koridor,
                        SortOrder = k,
                        IsActive = true
                    };
                    // The returned int is used only as the ParentId of this aisle's racks.
                    int koridorId = _service.SaveLocation(koridor);

                    // Unlike the preview, no zero-count branch is needed here: a zero count simply
                    // skips the inner loop, so the parent record is the last one created along
                    // that path.
                    for (int r = 1; r <= rafCount; r++)
                    {
                        string rafCode = r.ToString("D2");
                        var raf = new WarehouseLocation
                        {
                            WarehouseId = _warehouseId,
                            CompanyId = MainForm.ActiveCompanyId,
                            Code = rafCode,
                            ParentId = koridorId,
                            LocationType = WarehouseLocationType.Raf,
                            SortOrder = r,
                            IsActive = true
                        };
                        int rafId = _service.SaveLocation(raf);

                        for (int b = 1; b <= bolmeCount; b++)
                        {
                            string bolmeCode = b.ToString("D2");
                            var bolme = new WarehouseLocation
                            {
                                WarehouseId = _warehouseId,
                                CompanyId = MainForm.ActiveCompanyId,
                                Code = bolmeCode,
                                ParentId = rafId,
                                LocationType = WarehouseLocationType.Bolme,
                                SortOrder = b,
                                IsActive = true
                            };
                            int bolmeId = _service.SaveLocation(bolme);

                            for (int h = 1; h <= hucreCount; h++)
                            {
                                string hucreCode = h.ToString("D2");
                                var hucre = new WarehouseLocation
                                {
                                    WarehouseId = _warehouseId,
                                    CompanyId = MainForm.ActiveCompanyId,
                                    Code = hucreCode,
                                    ParentId = bolmeId,
                                    LocationType = WarehouseLocationType.Hucre,
                                    SortOrder = h,
                                    IsActive = true
                                };
                                // Cells are leaves, so the returned id is not needed.
                                _service.SaveLocation(hucre);
                            }
                        }
                    }
                }

                // Reset here and again in the catch, because the try has no finally block.
                Cursor = Cursors.Default;

                XtraMessageBox.Show(
                    string.Format(LanguageManager.T("Form.LocationGenerator.CreateSuccess"), _previewData.Count),
                    LanguageManager.T("MsgTitle.Success"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Closing with OK is reached only if every SaveLocation call returned without
                // throwing.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Default;
                XtraMessageBox.Show(
                    LanguageManager.T("Form.LocationGenerator.CreateError") + ": " + ex.Message,
                    LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// A display-only row for the preview grid; nothing here is written to the database.
    /// </summary>
    public class LocationPreviewRow  
    {
        /// <summary>
        /// The DisplayName attributes give the columns default captions, which BtnGenerate_Click
        /// then replaces with localized text.
        /// </summary>
        [System.ComponentModel.DisplayName("Tam Yol")]
        public string FullPath { get; set; }
        [System.ComponentModel.DisplayName("Lokasyon Tipi")]
        public string LocationType { get; set; }
        /// <summary>
        /// Depth of the row's deepest segment, from 1 (aisle) to 4 (cell); the column is hidden
        /// after PopulateColumns.
        /// </summary>
        public int Level { get; set; }
    }
}
