/*
 * Edits one price list: its header fields, a grid of product or service price lines, and a grid of
 * firm assignments. LoadData sets defaults and configures both grids; for an existing RecordId it
 * then loads the header, lines and assignments through PriceListService into two BindingLists that
 * the grids edit in place. A line row stores only ItemType and a product or service ID, and its
 * code and name are shown through unbound columns read from two in-memory caches. The caches are
 * filled at load and again whenever a row is resolved by typing a code or name or by picking from
 * ProductListForSelect. SaveRecord rebuilds entities from both lists and passes them to the
 * service in a single Save call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace WelroRex.Forms.PriceList
{
    public partial class PriceListProcessForm : BaseProcessForm
    {
        // Satır tablosundaki Mal/Hizmet ComboBox için repository item
        private RepositoryItemLookUpEdit _repoItemType;

        // Atamalar tablosundaki Firma ComboBox için repository item
        private RepositoryItemLookUpEdit _repoFirm;

        // Shift+Del için ActiveEditor referansı
        private BaseEdit _activeEditor;

        /// <summary>
        /// Bound as the line grid's DataSource, so rows added, edited or deleted in the grid change
        /// this list directly, and SaveRecord reads it back.
        /// </summary>
        private readonly BindingList<PriceListLineModel> _lines = new BindingList<PriceListLineModel>();
        private readonly BindingList<PriceListAssignmentModel> _assignments = new BindingList<PriceListAssignmentModel>();

        // Mümkün olan en hafif arama için Code/Name burada önbellekleniyor
        private readonly Dictionary<int, ProductDisplayInfo> _productDisplayCache =
            new Dictionary<int, ProductDisplayInfo>();

        /// <summary>
        /// Same shape as the product cache but keyed by service ID; the two are kept apart because
        /// a product and a service may share the same numeric ID.
        /// </summary>
        private readonly Dictionary<int, ProductDisplayInfo> _serviceDisplayCache =
            new Dictionary<int, ProductDisplayInfo>();

        /// <summary>
        /// Only builds the designer controls and sets the title; no data is read here, since
        /// LoadData does that.
        /// </summary>
        public PriceListProcessForm()
        {
            InitializeComponent();
            FormTitle = "Fiyat Listesi";
        }

        /// <summary>
        /// A positive recordId makes LoadData open an existing list; zero or less leaves the form
        /// in new-record mode with default values.
        /// </summary>
        public PriceListProcessForm(int recordId) : this()
        {
            RecordId = recordId;
        }

        /// <summary>
        /// Ties this form to the PriceLists permission of the base form.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.PriceLists;

        #region Data Loading

        /// <summary>
        /// Runs in a fixed order: combo items and defaults first, then grid configuration, then the
        /// optional record load, then data binding. Columns must be set up before the DataSource is
        /// assigned, because the line grid has auto-population turned off and relies on the columns
        /// added in ConfigureLineGrid.
        /// </summary>
        protected override void LoadData()
        {
            // Index 0 is "Satış" and index 1 is "Alış"; both loading and SaveRecord rely on this
            // order when mapping ListType.
            cmbListType.Properties.Items.Clear();
            cmbListType.Properties.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem("Satış"));
            cmbListType.Properties.Items.Add(new DevExpress.XtraEditors.Controls.ComboBoxItem("Alış"));
            cmbListType.SelectedIndex = 0;

            // Defaults for a new record, valid for one year: opened on 1 March, the end date is 1
            // March of the next year, which passes the end-after-start check in ValidateForm.
            dtStartDate.DateTime = DateTime.Today;
            dtEndDate.DateTime = DateTime.Today.AddYears(1);
            spnPriority.Value = 0;
            chkIsActive.Checked = true;
            chkIsTaxIncluded.Checked = false;

            // Both grids get their columns, repository items and event handlers before any data
            // arrives, so a reloaded record is shown with the lookups already in place.
            ConfigureLineGrid();
            ConfigureAssignmentGrid();

            if (RecordId > 0)
            {
                // A fresh service per call, built from the main form's connection string.
                var service = new PriceListService(MainForm.ConnectionString);
                var pl = service.Load(RecordId);
                // If the record is not found, the method returns here, before the grids receive
                // their data sources and before the assignment ID column is hidden.
                if (pl == null) return;

                txtCode.Text = pl.Code;
                txtName.Text = pl.Name;
                // A stored ListType of 1 selects index 1; any other value, including 2, selects
                // index 0.
                cmbListType.SelectedIndex = pl.ListType == 1 ? 1 : 0;
                dtStartDate.DateTime = pl.StartDate;
                dtEndDate.DateTime = pl.EndDate;
                chkIsTaxIncluded.Checked = pl.IsTaxIncluded;
                spnPriority.Value = pl.Priority;
                chkIsActive.Checked = pl.IsActive;
                txtDescription.Text = pl.Description;

                var dbLines = service.LoadLines(RecordId);
                // The display caches are filled before the rows are added, so the unbound code and
                // name cells already have values when the grid first draws them.
                LoadDisplayCacheForLines(dbLines);
                foreach (var ln in dbLines)
                    _lines.Add(new PriceListLineModel
                    {
                        ID = ln.ID,
                        ItemType = ln.ItemType,
                        ProductId = ln.ProductId,
                        ServiceId = ln.ServiceId,
                        UnitPrice = ln.UnitPrice,
                        DiscountRate = ln.DiscountRate
                    });

                // Assignment models copy ID, FirmId and FirmGroup one to one; the firm name itself
                // comes from the _repoFirm lookup list.
                var dbAssign = service.LoadAssignments(RecordId);
                foreach (var a in dbAssign)
                    _assignments.Add(new PriceListAssignmentModel
                    {
                        ID = a.ID,
                        FirmId = a.FirmId,
                        FirmGroup = a.FirmGroup
                    });
            }

            // Assigned only after all rows are in the lists, so each grid binds once to the full
            // data.
            gridLines.DataSource = _lines;
            gridAssignments.DataSource = _assignments;

            // Must run after the DataSource is set, since the assignment grid's columns only exist
            // once they are generated from the bound list.
            ConfigureAssignmentGridColumns();
        }

        /// <summary>
        /// Collects the distinct product and service IDs referenced by the lines and loads just
        /// their ID, Code and Name in at most two queries. For example, lines for product 5,
        /// product 5 and service 9 give productIds [5] and serviceIds [9]. IDs with no matching row
        /// stay out of the cache, and their code and name cells show empty.
        /// </summary>
        private void LoadDisplayCacheForLines(List<PriceListLine> lines)
        {
            // Mal ve hizmet ID'lerini topla ve yalnızca Code/Name yükle
            var productIds = lines
                .Where(l => l.ItemType == 1 && l.ProductId.HasValue)
                .Select(l => l.ProductId.Value)
                .Distinct()
                .ToList();

            // Only lines of ItemType 2 with a ServiceId count; a line of another type that still
            // carries a ServiceId is ignored.
            var serviceIds = lines
                .Where(l => l.ItemType == 2 && l.ServiceId.HasValue)
                .Select(l => l.ServiceId.Value)
                .Distinct()
                .ToList();

            // Nothing to look up, so no database context is opened at all.
            if (productIds.Count == 0 && serviceIds.Count == 0) return;

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (productIds.Count > 0)
                {
                    // AsNoTracking with a projection reads just the three needed columns and keeps
                    // nothing attached to the short-lived context.
                    var products = ctx.products
                        .AsNoTracking()
                        .Where(p => productIds.Contains(p.ID))
                        .Select(p => new { p.ID, p.Code, p.Name })
                        .ToList();

                    // Indexer assignment overwrites existing entries, so repeated loads never
                    // throw on duplicate keys.
                    foreach (var p in products)
                        _productDisplayCache[p.ID] = new ProductDisplayInfo
                        {
                            Code = p.Code,
                            Name = p.Name
                        };
                }

                if (serviceIds.Count > 0)
                {
                    var services = ctx.services
                        .AsNoTracking()
                        .Where(s => serviceIds.Contains(s.ID))
                        .Select(s => new { s.ID, s.Code, s.Name })
                        .ToList();

                    foreach (var s in services)
                        _serviceDisplayCache[s.ID] = new ProductDisplayInfo
                        {
                            Code = s.Code,
                            Name = s.Name
                        };
                }
            }
        }

        #endregion

        #region Line Grid Configuration

        /// <summary>
        /// Builds the line grid by hand: hidden ID columns, an ItemType lookup, two unbound
        /// button-edit columns for code and name, and numeric price and discount columns, then
        /// wires the events. It clears existing columns first, so running it again starts from an
        /// empty column set.
        /// </summary>
        private void ConfigureLineGrid()
        {
            gridViewLines.OptionsBehavior.AutoPopulateColumns = false;
            gridViewLines.Columns.Clear();

            // These columns stay hidden but keep the IDs available to the grid; the visible code
            // and name come from the caches.
            gridViewLines.Columns.AddField("ID").Visible = false;
            gridViewLines.Columns.AddField("ProductId").Visible = false;
            gridViewLines.Columns.AddField("ServiceId").Visible = false;

            // ---- Mal / Hizmet (ComboBox) ----
            var colItemType = gridViewLines.Columns.AddField("ItemType");
            colItemType.Caption = "Kalem Türü";
            colItemType.VisibleIndex = 0;
            colItemType.Width = 80;
            colItemType.OptionsColumn.FixedWidth = true;
            colItemType.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;

            // A lookup over two fixed pairs: key 1 shows "Mal" and key 2 shows "Hizmet". A null
            // value also shows "Mal", matching the ItemType 1 default given to rows created in
            // OpenItemSearch.
            _repoItemType = new RepositoryItemLookUpEdit();
            _repoItemType.ValueMember = "Key";
            _repoItemType.DisplayMember = "Value";
            _repoItemType.NullText = "Mal";
            _repoItemType.ShowHeader = false;
            _repoItemType.ShowFooter = false;
            // Text entry is disabled, so the user can only pick one of the two listed values.
            _repoItemType.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            _repoItemType.DataSource = new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(1, "Mal"),
                new KeyValuePair<int, string>(2, "Hizmet")
            };
            gridLines.RepositoryItems.Add(_repoItemType);
            colItemType.ColumnEdit = _repoItemType;

            // ---- Kod sütunu (Enter → arama açar) ----
            var colCode = gridViewLines.Columns.AddField("ItemCode");
            colCode.Caption = "Kod";
            colCode.VisibleIndex = 1;
            colCode.Width = 100;
            colCode.OptionsColumn.FixedWidth = true;
            // Unbound: the value comes from GridViewLines_CustomUnboundColumnData rather than from
            // a property on the row model.
            colCode.UnboundType = UnboundColumnType.String;

            // Button click and F3/Enter/F4 open the search dialog; leaving the cell runs the
            // validating handler that tries an exact code match first.
            var repoBtnEdit = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick,
                RepoButtonEdit_KeyDown,
                RepoButtonEditCode_Validating);
            gridLines.RepositoryItems.Add(repoBtnEdit);
            colCode.ColumnEdit = repoBtnEdit;

            // ---- Ürün/Hizmet Adı (Enter → arama açar) ----
            var colName = gridViewLines.Columns.AddField("ItemName");
            colName.Caption = "Ürün/Hizmet Adı";
            colName.VisibleIndex = 2;
            colName.Width = 280;
            // Also unbound, so typed text is not stored on the row; RepoButtonEditName_Validating
            // turns it into a product or service ID instead.
            colName.UnboundType = UnboundColumnType.String;

            // Ad sütunu ada göre doğrulama yaptığı için ayrı bir repository item kullanılıyor.
            var repoBtnEditName = GridHelper.CreateButtonEditRepository(
                RepoButtonEdit_ButtonClick,
                RepoButtonEdit_KeyDown,
                RepoButtonEditName_Validating);

            gridLines.RepositoryItems.Add(repoBtnEditName);
            colName.ColumnEdit = repoBtnEditName;

            // ---- Birim Fiyat (para birimi formatı) ----
            var colPrice = gridViewLines.Columns.AddField("UnitPrice");
            colPrice.Caption = "Birim Fiyat";
            colPrice.VisibleIndex = 3;
            colPrice.Width = 120;
            colPrice.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            // "n2" shows two decimals with group separators, for example 1234.5 as 1,234.50 in an
            // English culture.
            colPrice.DisplayFormat.FormatString = "n2";
            colPrice.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // ---- İskonto (yüzde formatı) ----
            var colDiscount = gridViewLines.Columns.AddField("DiscountRate");
            colDiscount.Caption = "İskonto %";
            colDiscount.VisibleIndex = 4;
            colDiscount.Width = 90;
            colDiscount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colDiscount.DisplayFormat.FormatString = "n2";
            colDiscount.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;

            // Deletion is allowed on the view, but GridView_KeyDown swallows a plain Delete, so
            // rows go only through Shift+Delete and TryDeleteRows.
            gridViewLines.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;

            // Supplies the code and name text for the unbound columns on every redraw.
            gridViewLines.CustomUnboundColumnData += GridViewLines_CustomUnboundColumnData;
            gridViewLines.CellValueChanged += GridViewLines_CellValueChanged;
            gridViewLines.KeyDown += GridView_KeyDown;
            // The same ShownEditor and HiddenEditor handlers are wired on both grids; they share
            // the single _activeEditor field.
            gridViewLines.ShownEditor += GridView_ShownEditor;
            gridViewLines.HiddenEditor += GridView_HiddenEditor;
        }

        /// <summary>
        /// Answers only reads of the two unbound columns, looking up the row's product or service
        /// ID in the matching cache. Writes are ignored, so a typed code or name never lands on the
        /// model directly. For example, a row with ItemType 1 and ProductId 5 shows the cached Code
        /// in the code column and the Name in the name column; a cache miss leaves the cell empty.
        /// </summary>
        private void GridViewLines_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            var model = e.Row as PriceListLineModel;
            if (model == null) return;

            if (e.Column.FieldName == "ItemCode" || e.Column.FieldName == "ItemName")
            {
                if (!e.IsGetData) return;

                // The product cache is used only when ItemType is 1, so a row whose type and ID
                // disagree shows nothing.
                if (model.ItemType == 1 &&
                    model.ProductId.HasValue &&
                    _productDisplayCache.TryGetValue(model.ProductId.Value, out var info))
                {
                    e.Value = e.Column.FieldName == "ItemCode"
                        ? info.Code
                        : info.Name;
                    return;
                }

                if (model.ItemType == 2 &&
                    model.ServiceId.HasValue &&
                    _serviceDisplayCache.TryGetValue(model.ServiceId.Value, out var serviceInfo))
                {
                    e.Value = e.Column.FieldName == "ItemCode"
                        ? serviceInfo.Code
                        : serviceInfo.Name;
                }
            }
        }

        /// <summary>
        /// Changing the item type clears both IDs, so the row no longer points at an item of the
        /// old kind; its code and name cells go blank until a new item is picked.
        /// </summary>
        private void GridViewLines_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "ItemType")
            {
                var row = gridViewLines.GetRow(e.RowHandle) as PriceListLineModel;
                if (row != null)
                {
                    row.ProductId = null;
                    row.ServiceId = null;
                }

                // Redraws the row so the unbound code and name cells are read again from the
                // now-empty IDs.
                gridViewLines.RefreshRow(e.RowHandle);
            }
        }

        /// <summary>
        /// Keys typed in an open cell go to the in-place editor, so this handler attaches
        /// ActiveEditor_KeyDown to it to keep Shift+Delete working while editing. Any earlier
        /// editor is detached first, so an editor never has the handler attached twice.
        /// </summary>
        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            if (_activeEditor != null)
            {
                _activeEditor.KeyDown -= ActiveEditor_KeyDown;
                _activeEditor = null;
            }

            var view = sender as GridView;
            _activeEditor = view?.ActiveEditor;
            if (_activeEditor != null)
                _activeEditor.KeyDown += ActiveEditor_KeyDown;
        }

        /// <summary>
        /// Detaching when the editor closes keeps the field from holding an editor that is no
        /// longer shown.
        /// </summary>
        private void GridView_HiddenEditor(object sender, EventArgs e)
        {
            if (_activeEditor != null)
            {
                _activeEditor.KeyDown -= ActiveEditor_KeyDown;
                _activeEditor = null;
            }
        }

        /// <summary>
        /// Handles Shift+Delete typed inside an open cell. The pending edit is committed first, so
        /// the row is stored before it is deleted; on the new-item row nothing is deleted.
        /// </summary>
        private void ActiveEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete || !e.Shift) return;

            // The editor belongs to whichever grid has focus; when the line grid is not focused,
            // the assignment grid is assumed.
            var activeGridView = gridViewLines.IsFocusedView ? gridViewLines : gridViewAssignments;
            activeGridView.CloseEditor();
            activeGridView.UpdateCurrentRow();

            // NewItemRow ise çık
            if (activeGridView.FocusedRowHandle == GridControl.NewItemRowHandle) return;

            // The key is consumed only when rows were actually deleted; after a cancelled
            // confirmation the editor still sees the keystroke.
            if (TryDeleteRows(activeGridView))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// A plain Delete is consumed and does nothing, which keeps a single keystroke from
        /// removing rows. Shift+Delete commits any open edit and then goes through the same
        /// confirmation and delete path as the in-editor handler.
        /// </summary>
        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete) return;

            if (!e.Shift)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            var view = sender as GridView;
            if (view == null) return;

            view.CloseEditor();
            view.UpdateCurrentRow();

            // NewItemRow ise çık
            if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;

            if (TryDeleteRows(view))
                e.Handled = true;
        }

        /// <summary>
        /// Deletes the selected data rows, or the focused row when none are selected, after a
        /// yes/no prompt. Negative handles (group rows and the new-item row) are dropped from the
        /// selection. For example, three selected rows give the "3 satır silinecek" prompt. Returns
        /// true only when something was deleted.
        /// </summary>
        private bool TryDeleteRows(GridView view)
        {
            if (view == null) return false;

            var selectedHandles = view.GetSelectedRows()
                .Where(h => h >= 0)
                .ToList();

            int toDeleteCount = selectedHandles.Count;

            if (toDeleteCount == 0)
            {
                // Negative handles are never data rows, so without a selection there is nothing to
                // delete when focus sits on one.
                if (view.FocusedRowHandle < 0) return false;
                // NewItemRow ise silme
                if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return false;
                toDeleteCount = 1;
            }

            if (!BravatixMessageBox.AskDelete(toDeleteCount == 1
                    ? "Seçili satır silinecek. Emin misiniz?"
                    : $"{toDeleteCount} satır silinecek. Emin misiniz?"))
                return false;

            // DeleteSelectedRows also acts on the negative handles that were left out of the
            // count.
            if (selectedHandles.Count > 0)
                view.DeleteSelectedRows();
            else
            {
                view.DeleteRow(view.FocusedRowHandle);
            }

            return true;
        }

        private void RepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            OpenItemSearch();
        }

        /// <summary>
        /// F3, Enter and F4 all open the search dialog; Handled stops the grid from also acting on
        /// the key, for example moving focus on Enter.
        /// </summary>
        private void RepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                OpenItemSearch();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Runs when the code cell is left with text in it. It tries an exact, active match in
        /// services when the row's ItemType is 2 and in products otherwise, fills the row and
        /// redraws it. When nothing matches, the search dialog opens with the typed text prefilled.
        /// Empty text or a missing row does nothing, and e.Cancel is never set, so focus can always
        /// leave the cell.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, CancelEventArgs e)
        {
            var edit = sender as BaseEdit;
            var searchText = edit?.EditValue?.ToString()?.Trim();
            if (string.IsNullOrEmpty(searchText)) return;

            int cursorHandle = gridViewLines.FocusedRowHandle;
            var line = gridViewLines.GetRow(cursorHandle) as PriceListLineModel;
            if (line == null) return;

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only ItemType 2 searches services; ItemType 1 and any other value search
                // products.
                if (line.ItemType == 2)
                {
                    var match = ctx.services
                        .AsNoTracking()
                        .FirstOrDefault(s => s.Status && s.Code == searchText);

                    if (match != null)
                    {
                        FillLineFromService(line, match.ID, ctx);
                        gridViewLines.RefreshRow(cursorHandle);
                        return;
                    }
                }
                else
                {
                    var match = ctx.products
                        .AsNoTracking()
                        .FirstOrDefault(p => p.Status && p.Code == searchText);

                    if (match != null)
                    {
                        FillLineFromProduct(line, match.ID, ctx);
                        gridViewLines.RefreshRow(cursorHandle);
                        return;
                    }
                }
            }

            OpenItemSearch(searchText);
        }

        /// <summary>
        /// Same flow as the code handler, except that the match is on the exact Name instead of the
        /// Code.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, CancelEventArgs e)
        {
            var edit = sender as BaseEdit;
            var searchText = edit?.EditValue?.ToString()?.Trim();
            if (string.IsNullOrEmpty(searchText)) return;

            int cursorHandle = gridViewLines.FocusedRowHandle;
            var line = gridViewLines.GetRow(cursorHandle) as PriceListLineModel;
            if (line == null) return;

            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (line.ItemType == 2)
                {
                    var match = ctx.services
                        .AsNoTracking()
                        .FirstOrDefault(s => s.Status && s.Name == searchText);

                    if (match != null)
                    {
                        FillLineFromService(line, match.ID, ctx);
                        gridViewLines.RefreshRow(cursorHandle);
                        return;
                    }
                }
                else
                {
                    var match = ctx.products
                        .AsNoTracking()
                        .FirstOrDefault(p => p.Status && p.Name == searchText);

                    if (match != null)
                    {
                        FillLineFromProduct(line, match.ID, ctx);
                        gridViewLines.RefreshRow(cursorHandle);
                        return;
                    }
                }
            }

            OpenItemSearch(searchText);
        }

        /// <summary>
        /// Opens ProductListForSelect limited to the row's item type and with optional prefilled
        /// search text. On OK, the chosen service or product is written into the focused row. If
        /// focus sits on the new-item row, a real row with ItemType 1 is created first through
        /// GridHelper.EnsureRealRow so the selection has a model to fill.
        /// </summary>
        private void OpenItemSearch(string searchText = null)
        {
            int cursorHandle = gridViewLines.FocusedRowHandle;

            var line = gridViewLines.GetRow(cursorHandle) as PriceListLineModel;
            if (line == null)
            {
                GridHelper.EnsureRealRow(gridLines, gridViewLines, _lines,
                    _ => new PriceListLineModel { ItemType = 1 });
                cursorHandle = gridViewLines.FocusedRowHandle;
                line = gridViewLines.GetRow(cursorHandle) as PriceListLineModel;
                if (line == null) return;
            }

            using (var frm = new ProductListForSelect())
            {
                frm.ForcedItemType = line.ItemType;
                frm.SearchText = searchText;
                frm.StartPosition = FormStartPosition.CenterParent;

                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        // A service wins only when the dialog reports type 2 together with an ID;
                        // otherwise a selected product ID is used, and with neither set the row is
                        // left as it was.
                        if (frm.SelectedItemType == 2 && frm.SelectedServiceId.HasValue)
                        {
                            line.ItemType = 2;
                            FillLineFromService(line, frm.SelectedServiceId.Value, ctx);
                        }
                        else if (frm.SelectedProductId.HasValue)
                        {
                            line.ItemType = 1;
                            FillLineFromProduct(line, frm.SelectedProductId.Value, ctx);
                        }
                    }

                    // Redraws the row even when no ID was chosen, so the unbound cells always show
                    // the current cache values.
                    gridViewLines.RefreshRow(cursorHandle);
                }
            }
        }

        /// <summary>
        /// Points the line at the product and clears any service reference, so the row never holds
        /// both. The product's price is copied only into an empty (zero) price: a line already
        /// priced at 15.00 keeps 15.00 when a product priced at 20.00 is picked. The cache entry is
        /// refreshed so the unbound columns show the new code and name.
        /// </summary>
        private void FillLineFromProduct(PriceListLineModel line, int productId, SuiteDbContext ctx)
        {
            var prod = ctx.products.AsNoTracking().FirstOrDefault(p => p.ID == productId);
            // An unknown ID leaves the line untouched, keeping its previous item.
            if (prod == null) return;

            line.ProductId = productId;
            line.ServiceId = null;
            line.ItemType = 1;

            // Yalnızca satır fiyatı boşsa ürün fiyatını uygula
            if (prod.Price.HasValue && line.UnitPrice == 0)
                line.UnitPrice = prod.Price.Value;

            _productDisplayCache[productId] = new ProductDisplayInfo
            {
                Code = prod.Code,
                Name = prod.Name
            };
        }

        /// <summary>
        /// Mirror of FillLineFromProduct for services: it sets ServiceId, clears ProductId, copies
        /// the price only into a zero price and refreshes the service cache.
        /// </summary>
        private void FillLineFromService(PriceListLineModel line, int serviceId, SuiteDbContext ctx)
        {
            var service = ctx.services.AsNoTracking().FirstOrDefault(s => s.ID == serviceId);
            if (service == null) return;

            line.ServiceId = serviceId;
            line.ProductId = null;
            line.ItemType = 2;

            if (service.Price.HasValue && line.UnitPrice == 0)
                line.UnitPrice = service.Price.Value;

            _serviceDisplayCache[serviceId] = new ProductDisplayInfo
            {
                Code = service.Code,
                Name = service.Name
            };
        }

        #endregion

        /// <summary>
        /// Builds the firm lookup from active firms of the active company, ordered by code and
        /// shown as "Code - Definition", and then wires the assignment grid's events. The list is
        /// read once here, so firms added while the form is open do not appear until it is
        /// reopened.
        /// </summary>
        private void ConfigureAssignmentGrid()
        {
            // Firma ComboBox repository item
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var firms = ctx.firms
                    .AsNoTracking()
                    .Where(f => f.Status && f.CompanyId == MainForm.ActiveCompanyId)
                    .OrderBy(f => f.Code)
                    .Select(f => new { ID = f.ID, Name = f.Code + " - " + f.Definition })
                    .ToList();

                _repoFirm = new RepositoryItemLookUpEdit();
                _repoFirm.DataSource = firms;
                _repoFirm.ValueMember = "ID";
                _repoFirm.DisplayMember = "Name";
                _repoFirm.NullText = "";
                // AutoFilter narrows the drop-down as the user types, matched against the display
                // text, so both code and definition can be searched.
                _repoFirm.SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoFilter;
                _repoFirm.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
                gridAssignments.RepositoryItems.Add(_repoFirm);
            }

            gridViewAssignments.CustomRowCellEdit += GridViewAssignments_CustomRowCellEdit;
            gridViewAssignments.OptionsBehavior.AllowDeleteRows =
                DevExpress.Utils.DefaultBoolean.True;
            gridViewAssignments.KeyDown += GridView_KeyDown;
            gridViewAssignments.ShownEditor += GridView_ShownEditor;
            gridViewAssignments.HiddenEditor += GridView_HiddenEditor;
        }

        /// <summary>
        /// The ID column exists only after data binding, hence the null check; without binding
        /// there is nothing to hide.
        /// </summary>
        private void ConfigureAssignmentGridColumns()
        {
            // ID sütununu gizle
            var colID = gridViewAssignments.Columns["ID"];
            if (colID != null) colID.Visible = false;
        }

        private void GridViewAssignments_CustomRowCellEdit(
            object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName == "FirmId")
                e.RepositoryItem = _repoFirm;
        }

        #region Validation

        /// <summary>
        /// Checks the fields in order and stops at the first failure, putting focus on the
        /// offending field. The end date must be strictly later than the start date: 1 March to 1
        /// March is rejected, while 1 March to 2 March passes. At least one line is required, but
        /// lines are not checked for a selected item.
        /// </summary>
        protected override bool ValidateForm()
        {
            if (string.IsNullOrWhiteSpace(txtCode.Text))
            {
                ShowWarning("Kod alanı boş olamaz.");
                txtCode.Focus();
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtName.Text))
            {
                ShowWarning("Ad alanı boş olamaz.");
                txtName.Focus();
                return false;
            }

            if (dtEndDate.DateTime <= dtStartDate.DateTime)
            {
                ShowWarning("Bitiş tarihi başlangıç tarihinden sonra olmalıdır.");
                dtEndDate.Focus();
                return false;
            }

            if (_lines.Count == 0)
            {
                ShowWarning("En az bir satır eklemelisiniz.");
                return false;
            }

            return true;
        }

        #endregion

        #region Save

        /// <summary>
        /// Maps the header controls to a PriceList entity, turns every model in both lists into a
        /// new line or assignment entity, and passes all three to PriceListService.Save. The
        /// returned ID replaces RecordId, so a later save of the same form goes down the update
        /// path.
        /// </summary>
        protected override bool SaveRecord()
        {
            // Combo index 1 is saved as ListType 1 and index 0 as 2; loading reverses this, since
            // ListType 1 selects index 1 and anything else selects index 0.
            var pl = new WelroRex.Core.Entities.PriceList
            {
                ID = RecordId,
                Code = txtCode.Text.Trim(),
                Name = txtName.Text.Trim(),
                ListType = cmbListType.SelectedIndex == 1
                    ? 1 : 2,
                StartDate = dtStartDate.DateTime,
                EndDate = dtEndDate.DateTime,
                IsTaxIncluded = chkIsTaxIncluded.Checked,
                Priority = (int)spnPriority.Value,
                IsActive = chkIsActive.Checked,
                Description = txtDescription.Text?.Trim(),
                CompanyId = MainForm.ActiveCompanyId ?? 0
            };

            // A zero or negative RecordId marks a new record and fills the creation stamps;
            // otherwise only the update stamps are set.
            if (RecordId <= 0)
            {
                pl.CreatedDate = DateTime.Now;
                pl.CreatedBy = MainForm.ActiveUserLogin;
            }
            else
            {
                pl.UpdatedDate = DateTime.Now;
                pl.UpdatedBy = MainForm.ActiveUserLogin;
            }

            // Each line entity is built from the visible fields only, without the row's ID. The ID
            // that does not match the item type is dropped: a row with ItemType 1 that still
            // carries a ServiceId is saved with ServiceId null.
            var lines = new List<PriceListLine>();
            foreach (var row in _lines)
            {
                lines.Add(new PriceListLine
                {
                    ItemType = row.ItemType,
                    ProductId = row.ItemType == 1
                        ? row.ProductId : null,
                    ServiceId = row.ItemType == 2
                        ? row.ServiceId : null,
                    UnitPrice = row.UnitPrice,
                    DiscountRate = row.DiscountRate
                });
            }

            var assigns = new List<PriceListAssignment>();
            foreach (var row in _assignments)
            {
                // The firm group text is trimmed; a null group stays null.
                assigns.Add(new PriceListAssignment
                {
                    FirmId = row.FirmId,
                    FirmGroup = row.FirmGroup?.Trim()
                });
            }

            var service = new PriceListService(MainForm.ConnectionString);
            RecordId = service.Save(pl, lines, assigns);
            return true;
        }

        /// <summary>
        /// Left empty; the captions are set directly in the designer.
        /// </summary>
        protected override void ApplyLocalization()
        {
        }

        #endregion
    }
}
