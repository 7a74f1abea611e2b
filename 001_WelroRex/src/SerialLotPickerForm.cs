/*
 * Shows a modal picker in which the user assigns serial numbers or lot quantities to one product
 * line until they match a required quantity. The constructor stores the inputs and builds the
 * controls, and the form's Load event fills the shared grid in one of two modes chosen by the
 * tracking type. In serial mode there is one editable row per required unit, and each edit is
 * checked against the in-stock serial cache (outgoing) or the database (incoming). In lot mode the
 * product's active lots are listed with an editable quantity. OK checks the serial count or lot
 * total and fills the public result lists, which the caller reads after DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Localization;

namespace WelroRex
{
    public class SerialLotPickerForm : XtraForm
    {
        private readonly int _productId;
        private readonly string _productName;
        private readonly ProductTrackingType _trackingType;
        private readonly decimal _requiredQuantity;
        private readonly bool _isIncoming;
        private readonly int? _warehouseId;
        /// <summary>
        /// IDs of serials already chosen, in row order: entry i pre-fills grid row i when the
        /// serial grid is built.
        /// </summary>
        private readonly List<int> _existingSerialIds;
        /// <summary>
        /// Lot quantities already chosen; they are turned into a dictionary keyed by LotId when
        /// lots load, so a repeated LotId makes ToDictionary throw.
        /// </summary>
        private readonly List<(int LotId, decimal Qty)> _existingLotSelections;

        private GridControl gridControl;
        private GridView gridView;
        private SimpleButton btnOk;
        private SimpleButton btnCancel;
        private SimpleButton btnAddNew;
        private DevExpress.XtraEditors.LabelControl lblInfo;
        private DevExpress.XtraEditors.LabelControl lblSelected;

        // Serial grid data (single column + status)
        private BindingList<SerialEntryRow> _serialEntryRows;
        /// <summary>
        /// Active in-stock serials of the product, and of the warehouse if one is given, keyed by
        /// serial text. It is loaded once per grid build for outgoing use and left empty for
        /// incoming.
        /// </summary>
        private Dictionary<string, ProductSerialNumber> _stockSerialCache;

        // Lot grid data
        private BindingList<LotPickerRow> _lotRows;

        // Results
        public List<int> SelectedSerialIds { get; private set; } = new List<int>();
        /// <summary>
        /// The result lists start empty and are replaced only when OK passes its checks, so after
        /// Cancel the caller sees empty lists.
        /// </summary>
        public List<LotSelection> SelectedLots { get; private set; } = new List<LotSelection>();
        public List<string> NewSerialNumbers { get; private set; } = new List<string>();
        public List<NewLotInfo> NewLots { get; private set; } = new List<NewLotInfo>();

        /// <summary>
        /// Null list arguments become empty lists so later Count, indexing and ToDictionary calls
        /// need no null checks; controls are built here, but data is read only when the form loads.
        /// </summary>
        public SerialLotPickerForm(
            int productId,
            string productName,
            ProductTrackingType trackingType,
            decimal requiredQuantity,
            bool isIncoming,
            int? warehouseId = null,
            List<int> existingSerialIds = null,
            List<(int LotId, decimal Qty)> existingLotSelections = null)
        {
            _productId = productId;
            _productName = productName;
            _trackingType = trackingType;
            _requiredQuantity = requiredQuantity;
            _isIncoming = isIncoming;
            _warehouseId = warehouseId;
            _existingSerialIds = existingSerialIds ?? new List<int>();
            _existingLotSelections = existingLotSelections ?? new List<(int, decimal)>();

            InitializeFormControls();
        }

        private void InitializeFormControls()
        {
            Text = _trackingType == ProductTrackingType.Serial
                ? LanguageManager.T("Form.SerialLotPicker.SelectSerials")
                : LanguageManager.T("Form.SerialLotPicker.SelectLots");
            Size = new System.Drawing.Size(650, 500);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new System.Drawing.Size(500, 400);
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            // Header panel
            var headerPanel = new Panel { Dock = DockStyle.Top, Height = 50, Padding = new Padding(10, 6, 10, 6) };

            lblInfo = new DevExpress.XtraEditors.LabelControl
            {
                Location = new System.Drawing.Point(10, 6),
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(620, 16)
            };
            lblInfo.Appearance.Font = new System.Drawing.Font("Tahoma", 9, System.Drawing.FontStyle.Bold);
            lblInfo.Text = string.Format(LanguageManager.T("Form.SerialLotPicker.InfoFormat"), _productName, _requiredQuantity);

            lblSelected = new DevExpress.XtraEditors.LabelControl
            {
                Location = new System.Drawing.Point(10, 28),
                AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal,
                Size = new System.Drawing.Size(620, 16)
            };
            lblSelected.Appearance.ForeColor = System.Drawing.Color.DarkBlue;
            // No grid data exists yet, so the null-conditional counts in UpdateSelectedLabel show
            // zero selected until a grid is loaded.
            UpdateSelectedLabel();

            headerPanel.Controls.AddRange(new Control[] { lblInfo, lblSelected });

            // Grid
            gridControl = new GridControl { Dock = DockStyle.Fill };
            gridView = new GridView(gridControl) { Name = "gridViewPicker" };
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            // Bottom buttons
            var buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(6) };

            btnAddNew = new SimpleButton
            {
                Text = LanguageManager.T("Form.Product.AddLot"),
                Width = 130,
                Height = 30,
                Dock = DockStyle.Left,
                Visible = _isIncoming && _trackingType == ProductTrackingType.Lot
            };
            btnAddNew.Click += BtnAddNew_Click;

            btnCancel = new SimpleButton
            {
                Text = LanguageManager.T("Common.Cancel"),
                Width = 80,
                Height = 30,
                Dock = DockStyle.Right
            };
            btnCancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };

            btnOk = new SimpleButton
            {
                Text = LanguageManager.T("Common.Ok"),
                Width = 100,
                Height = 30,
                Dock = DockStyle.Right
            };
            btnOk.Click += BtnOk_Click;

            buttonPanel.Controls.Add(btnAddNew);
            buttonPanel.Controls.Add(btnCancel);
            buttonPanel.Controls.Add(btnOk);

            // WinForms lays out docked controls starting from the last one added, so the bottom
            // and top panels claim their edges first and the Fill grid takes the space left
            // between them.
            Controls.Add(gridControl);
            Controls.Add(headerPanel);
            Controls.Add(buttonPanel);

            // Load data when the form loads
            Load += (s, e) => LoadData();
        }

        private void LoadData()
        {
            // Any tracking type other than Serial takes the lot path.
            if (_trackingType == ProductTrackingType.Serial)
                LoadSerialEntryGrid();
            else
                LoadLots();
        }

        // ============================================================
        // SERIAL ENTRY GRID
        // ============================================================
        private void LoadSerialEntryGrid()
        {
            // Build stock serial cache for outgoing
            if (!_isIncoming)
            {
                // Outgoing serials must already be in stock, so they are matched against this
                // one-time snapshot instead of querying on every keystroke; stock changes after
                // the form opens are not seen.
                using var context = new SuiteDbContext(MainForm.ConnectionString);

                var inStockQuery = context.productSerialNumbers
                    .Where(s => s.ProductId == _productId && s.IsActive && s.Status == SerialNumberStatus.InStock);

                if (_warehouseId.HasValue)
                    inStockQuery = inStockQuery.Where(s => s.WarehouseId == _warehouseId.Value);

                // Serial text must be unique among the matched rows, since ToDictionary throws on
                // a repeated key.
                _stockSerialCache = inStockQuery.ToDictionary(s => s.SerialNumber, s => s);
            }
            else
            {
                _stockSerialCache = new Dictionary<string, ProductSerialNumber>();
            }

            // Pre-fill existing serials (edit mode)
            Dictionary<int, string> existingSerialDict = null;
            // The pre-filled IDs are looked up in one query to get their serial text; IDs with no
            // matching record simply leave their row blank.
            if (_existingSerialIds.Count > 0)
            {
                using var context = new SuiteDbContext(MainForm.ConnectionString);
                existingSerialDict = context.productSerialNumbers
                    .Where(s => _existingSerialIds.Contains(s.ID))
                    .ToDictionary(s => s.ID, s => s.SerialNumber);
            }

            // Create rows
            int qty = (int)_requiredQuantity;
            var rows = new List<SerialEntryRow>();
            for (int i = 0; i < qty; i++)
            {
                var row = new SerialEntryRow
                {
                    RowNumber = i + 1,
                    SerialNumber = "",
                    Status = "",
                    IsValid = false
                };

                // Pre-fill existing serial if available
                if (existingSerialDict != null && i < _existingSerialIds.Count)
                {
                    int serialId = _existingSerialIds[i];
                    if (existingSerialDict.TryGetValue(serialId, out string serialNumber))
                    {
                        row.SerialNumber = serialNumber;
                        row.StockSerialId = serialId;
                        // Pre-filled rows count as valid and keep their stored ID without a cache
                        // or duplicate check, until the user edits them.
                        row.IsValid = true;
                        row.Status = _isIncoming ? LanguageManager.T("Form.SerialLotPicker.StatusInStock") : LanguageManager.T("Form.SerialLotPicker.StatusInStock");
                    }
                }

                rows.Add(row);
            }

            _serialEntryRows = new BindingList<SerialEntryRow>(rows);
            gridControl.DataSource = _serialEntryRows;

            // Columns are configured after the DataSource is set so each added column binds to the
            // row class's field name.
            ConfigureSerialEntryGrid();
            UpdateSelectedLabel();

            // Focus on first empty row's Serial column
            int firstEmptyRow = rows.FindIndex(r => string.IsNullOrWhiteSpace(r.SerialNumber));
            // FindIndex returns -1 when every row is pre-filled, so focus falls back to the first
            // row.
            gridView.FocusedRowHandle = firstEmptyRow >= 0 ? firstEmptyRow : 0;
            gridView.FocusedColumn = gridView.Columns["SerialNumber"];
            gridView.ShowEditor();
        }

        private void ConfigureSerialEntryGrid()
        {
            gridView.Columns.Clear();
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.ShowAutoFilterRow = false;
            gridView.OptionsView.ColumnAutoWidth = true;

            gridView.OptionsBehavior.Editable = true;
            // With no new-item row the user cannot add rows, so the grid always holds exactly the
            // truncated required quantity.
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

            // Disable Enter key default behavior (row advance) to allow custom Enter = next row
            gridView.OptionsNavigation.EnterMoveNextColumn = false;

            // Row number
            var colRow = gridView.Columns.AddVisible("RowNumber", "#");
            colRow.Width = 40;
            colRow.OptionsColumn.AllowEdit = false;
            colRow.OptionsColumn.FixedWidth = true;
            colRow.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // Serial number (editable)
            var colSerial = gridView.Columns.AddVisible("SerialNumber", LanguageManager.T("Form.Product.ColSerialNumber"));
            colSerial.Width = 300;

            // Status (read-only)
            var colStatus = gridView.Columns.AddVisible("Status", LanguageManager.T("Common.Status"));
            colStatus.Width = 150;
            colStatus.OptionsColumn.AllowEdit = false;

            // Color Status column
            gridView.RowCellStyle += GridView_SerialRowCellStyle;

            // Handle cell value changed for validation
            gridView.CellValueChanged += GridView_SerialCellValueChanged;

            // Auto-advance to next row on Enter
            gridView.KeyDown += GridView_SerialKeyDown;
        }

        private void GridView_SerialRowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Only the serial and status cells are coloured, and blank rows keep the default
            // colour: green for valid entries, red for rejected ones.
            if (e.Column.FieldName != "SerialNumber" && e.Column.FieldName != "Status")
                return;

            var row = gridView.GetRow(e.RowHandle) as SerialEntryRow;
            if (row == null) return;

            if (!string.IsNullOrWhiteSpace(row.SerialNumber))
            {
                if (row.IsValid)
                    e.Appearance.ForeColor = System.Drawing.Color.DarkGreen;
                else
                    e.Appearance.ForeColor = System.Drawing.Color.Red;
            }
        }

        /// <summary>
        /// Runs after an edit is committed: the row is re-validated, redrawn so its colour follows
        /// IsValid, and the header count is recomputed.
        /// </summary>
        private void GridView_SerialCellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName != "SerialNumber")
                return;

            var row = gridView.GetRow(e.RowHandle) as SerialEntryRow;
            if (row == null) return;

            ValidateSerialRow(row);
            gridView.RefreshRow(e.RowHandle);
            UpdateSelectedLabel();
        }

        private void ValidateSerialRow(SerialEntryRow row)
        {
            // Trimmed text is used for every comparison below, though the row keeps the text as
            // typed until OK trims it.
            string serial = row.SerialNumber?.Trim();

            if (string.IsNullOrWhiteSpace(serial))
            {
                row.Status = "";
                row.IsValid = false;
                row.StockSerialId = null;
                return;
            }

            // Check duplicate within grid
            int dupeCount = _serialEntryRows.Count(r => r != row && !string.IsNullOrWhiteSpace(r.SerialNumber) && r.SerialNumber.Trim() == serial);
            if (dupeCount > 0)
            {
                row.Status = LanguageManager.T("Form.SerialLotPicker.Duplicate");
                row.IsValid = false;
                row.StockSerialId = null;
                return;
            }

            if (_isIncoming)
            {
                // Incoming: check duplicate of this product in DB
                using var context = new SuiteDbContext(MainForm.ConnectionString);
                bool existsForProduct = context.productSerialNumbers.Any(
                    s => s.ProductId == _productId && s.SerialNumber == serial && s.IsActive);

                if (existsForProduct)
                {
                    row.Status = LanguageManager.T("Form.Product.SerialExists");
                    row.IsValid = false;
                    row.StockSerialId = null;
                    return;
                }

                row.Status = LanguageManager.T("Form.SerialLotPicker.New");
                row.IsValid = true;
                // A new incoming serial has no database ID, so OK routes it to NewSerialNumbers
                // rather than SelectedSerialIds.
                row.StockSerialId = null;
            }
            else
            {
                // Outgoing: must exist in cache (InStock)
                if (_stockSerialCache.TryGetValue(serial, out var stockSerial))
                {
                    row.Status = LanguageManager.T("Form.SerialLotPicker.StatusInStock");
                    row.IsValid = true;
                    row.StockSerialId = stockSerial.ID;
                }
                else
                {
                    row.Status = LanguageManager.T("Form.SerialLotPicker.NotInStock");
                    row.IsValid = false;
                    row.StockSerialId = null;
                }
            }
        }

        private void GridView_SerialKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            var view = sender as GridView;
            if (view == null) return;

            // Close current editor and commit
            if (view.ActiveEditor != null)
            {
                // Closing the editor commits the typed value, which raises CellValueChanged and
                // validates the row before focus moves.
                view.CloseEditor();
                view.UpdateCurrentRow();
            }

            // Move to next row
            int nextRow = view.FocusedRowHandle + 1;
            // On the last row focus stays put, but the key is still consumed.
            if (nextRow < view.RowCount)
            {
                view.FocusedRowHandle = nextRow;
                view.FocusedColumn = view.Columns["SerialNumber"];
                view.ShowEditor();
            }

            // Marking the key handled keeps the grid's own Enter processing from acting as well.
            e.Handled = true;
        }

        // ============================================================
        // LOT GRID
        // ============================================================
        private void LoadLots()
        {
            // Grid rows come only from this query, so earlier lot selections for lots that are
            // missing or inactive are dropped.
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var lots = context.productLots
                    .Where(l => l.ProductId == _productId && l.IsActive)
                    .OrderBy(l => l.LotNumber)
                    .ToList();

                var existingLotDict = _existingLotSelections.ToDictionary(x => x.LotId, x => x.Qty);

                _lotRows = new BindingList<LotPickerRow>(
                    lots.Select(l => new LotPickerRow
                    {
                        ID = l.ID,
                        LotNumber = l.LotNumber,
                        ExpiryDate = l.ExpiryDate,
                        SupplierLotNumber = l.SupplierLotNumber,
                        SelectedQuantity = existingLotDict.ContainsKey(l.ID) ? existingLotDict[l.ID] : 0
                    }).ToList());
            }

            gridControl.DataSource = _lotRows;
            ConfigureLotGrid();
        }

        private void ConfigureLotGrid()
        {
            gridView.Columns.Clear();
            gridView.OptionsView.ShowGroupPanel = false;
            // The filter row lets the user search a long lot list; lot mode also turns column
            // auto-width off, so the fixed widths apply.
            gridView.OptionsView.ShowAutoFilterRow = true;
            gridView.OptionsView.ColumnAutoWidth = false;

            gridView.OptionsBehavior.Editable = true;

            var colLotNumber = gridView.Columns.AddVisible("LotNumber", LanguageManager.T("Form.Product.ColLotNumber"));
            colLotNumber.Width = 150;
            colLotNumber.OptionsColumn.AllowEdit = false;

            var colExpiry = gridView.Columns.AddVisible("ExpiryDate", LanguageManager.T("Form.SerialLotPicker.ExpiryDate"));
            colExpiry.Width = 100;
            colExpiry.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colExpiry.DisplayFormat.FormatString = "dd.MM.yyyy";
            colExpiry.OptionsColumn.AllowEdit = false;

            var colSupplierLot = gridView.Columns.AddVisible("SupplierLotNumber", LanguageManager.T("Form.Product.ColSupplierLot"));
            colSupplierLot.Width = 130;
            colSupplierLot.OptionsColumn.AllowEdit = false;

            var colQty = gridView.Columns.AddVisible("SelectedQuantity", LanguageManager.T("Form.SerialLotPicker.SelectQuantity"));
            colQty.Width = 100;
            colQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // Quantities display with three decimals, matching the decimal totals compared on OK.
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Handle cell value changed to update label
            gridView.CellValueChanged -= GridView_CellValueChanged_Lot;
            gridView.CellValueChanged += GridView_CellValueChanged_Lot;
        }

        private void GridView_CellValueChanged_Lot(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column?.FieldName == "SelectedQuantity")
                UpdateSelectedLabel();
        }

        // ============================================================
        // BUTTONS
        // ============================================================
        private void BtnAddNew_Click(object sender, EventArgs e)
        {
            if (_trackingType != ProductTrackingType.Lot) return;

            using var entryForm = new SerialLotEntryForm(_productId, ProductTrackingType.Lot);
            if (entryForm.ShowDialog(this) == DialogResult.OK)
            {
                using var context = new SuiteDbContext(MainForm.ConnectionString);
                // After the entry dialog returns OK, the newest lot is taken to be the highest ID
                // among the product's active lots. It is added with zero quantity unless the grid
                // already shows it.
                var newLot = context.productLots
                    .Where(l => l.ProductId == _productId && l.IsActive)
                    .OrderByDescending(l => l.ID)
                    .FirstOrDefault();

                if (newLot != null && _lotRows.All(l => l.ID != newLot.ID))
                {
                    _lotRows.Add(new LotPickerRow
                    {
                        ID = newLot.ID,
                        LotNumber = newLot.LotNumber,
                        ExpiryDate = newLot.ExpiryDate,
                        SupplierLotNumber = newLot.SupplierLotNumber,
                        SelectedQuantity = 0
                    });
                }
            }
        }

        private void BtnOk_Click(object sender, EventArgs e)
        {
            // Committing any open edit first makes the last typed serial or quantity part of the
            // checks below.
            gridView.CloseEditor();

            if (_trackingType == ProductTrackingType.Serial)
            {
                // Collect non-blank rows
                var filledRows = _serialEntryRows.Where(r => !string.IsNullOrWhiteSpace(r.SerialNumber)).ToList();

                // Check all filled rows are valid
                var invalidRows = filledRows.Where(r => !r.IsValid).ToList();
                if (invalidRows.Count > 0)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(
                        LanguageManager.T("Form.SerialLotPicker.HasInvalidSerials"),
                        LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // Focus the first invalid row
                    int invalidIndex = _serialEntryRows.IndexOf(invalidRows[0]);
                    gridView.FocusedRowHandle = invalidIndex;
                    gridView.FocusedColumn = gridView.Columns["SerialNumber"];
                    return;
                }

                // Check quantity matches
                int requiredQty = (int)_requiredQuantity;
                if (filledRows.Count != requiredQty)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(
                        string.Format(LanguageManager.T("Form.SerialLotPicker.SerialCountMismatch"), requiredQty, filledRows.Count),
                        LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Extract results
                SelectedSerialIds = filledRows
                    .Where(r => r.StockSerialId.HasValue)
                    .Select(r => r.StockSerialId.Value)
                    .ToList();

                NewSerialNumbers = filledRows
                    .Where(r => !r.StockSerialId.HasValue)
                    .Select(r => r.SerialNumber.Trim())
                    .ToList();
            }
            else
            {
                // Only positive quantities are collected, so zero and negative entries are left
                // out of both the total and the result.
                var selectedLots = _lotRows?.Where(l => l.SelectedQuantity > 0).ToList() ?? new List<LotPickerRow>();
                decimal totalSelected = selectedLots.Sum(l => l.SelectedQuantity);

                // The total must match exactly as a decimal: with 10 required, lots of 4 and 6
                // pass, while 4 and 5.999 fail.
                if (totalSelected != _requiredQuantity)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(
                        string.Format(LanguageManager.T("Form.SerialLotPicker.LotQtyMismatch"), _requiredQuantity, totalSelected),
                        LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                SelectedLots = selectedLots.Select(l => new LotSelection
                {
                    LotId = l.ID,
                    Quantity = l.SelectedQuantity
                }).ToList();
            }

            // Setting DialogResult to OK is what tells the caller to read the result lists.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void UpdateSelectedLabel()
        {
            if (_trackingType == ProductTrackingType.Serial)
            {
                // Only filled rows that passed validation are counted, so a typed but rejected
                // serial does not raise the count.
                int filledCount = _serialEntryRows?.Count(s => !string.IsNullOrWhiteSpace(s.SerialNumber) && s.IsValid) ?? 0;
                int requiredQty = (int)_requiredQuantity;
                lblSelected.Text = string.Format(LanguageManager.T("Form.SerialLotPicker.SelectedSerialCount"), filledCount, requiredQty);
                // The label turns green only when the valid count equals the truncated required
                // quantity.
                lblSelected.Appearance.ForeColor = filledCount == requiredQty ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkBlue;
            }
            else
            {
                // Sums the positive lot quantities the same way OK does, so a green label here
                // means the total check on OK will pass.
                decimal selectedTotal = _lotRows?.Where(l => l.SelectedQuantity > 0).Sum(l => l.SelectedQuantity) ?? 0;
                lblSelected.Text = string.Format(LanguageManager.T("Form.SerialLotPicker.SelectedLotQty"), selectedTotal, _requiredQuantity);
                lblSelected.Appearance.ForeColor = selectedTotal == _requiredQuantity ? System.Drawing.Color.DarkGreen : System.Drawing.Color.DarkBlue;
            }
        }

        // ============================================================
        // ROW CLASSES
        // ============================================================
        public class SerialEntryRow
        {
            public int RowNumber { get; set; }
            public string SerialNumber { get; set; }
            public string Status { get; set; }
            public bool IsValid { get; set; }
            public int? StockSerialId { get; set; }
        }

        /// <summary>
        /// Grid row for one lot; SelectedQuantity is the only column the grid lets the user edit.
        /// </summary>
        public class LotPickerRow
        {
            public int ID { get; set; }
            public string LotNumber { get; set; }
            public DateTime? ExpiryDate { get; set; }
            public string SupplierLotNumber { get; set; }
            public decimal SelectedQuantity { get; set; }
        }

        /// <summary>
        /// Result pair of lot ID and the positive quantity taken from it.
        /// </summary>
        public class LotSelection
        {
            public int LotId { get; set; }
            public decimal Quantity { get; set; }
        }

        public class NewLotInfo
        {
            public string LotNumber { get; set; }
            public DateTime? ExpiryDate { get; set; }
            public string SupplierLotNumber { get; set; }
            public decimal Quantity { get; set; }
        }
    }
}
