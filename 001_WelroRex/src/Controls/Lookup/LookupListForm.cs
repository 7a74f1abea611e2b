/*
 * Shows a modal grid of T records from an ILookupDataSource<T>, filtered by a search box, and
 * reports the chosen record through Result. The constructor loads the full list first; the Load
 * handler then copies the caller's initial search into the box, and the box's change handler
 * reloads through Search. Enter, double-click or the Select button store a successful LookupResult
 * and close with OK, while Escape in the grid or Cancel store a cancelled one. Optional New and
 * Edit callbacks open outside editors, after which the cache is cleared, the list is reloaded and
 * the returned id is focused.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WelroRex.Localization;

namespace WelroRex.Controls.Lookup
{
    /// <summary>
    /// Lookup listesi form'u - Generic entity listesi gösterimi ve arama
    /// </summary>
    /// <typeparam name="T">Lookup yapılacak entity tipi</typeparam>
    public class LookupListForm<T> : XtraForm where T : class
    {
        #region Fields

        private ILookupDataSource<T> _dataSource;
        private string _initialSearchText;
        private BindingList<T> _items;
        /// <summary>
        /// Stays null until SelectCurrentRow or CancelSelection runs. Closing the window by other
        /// means leaves it null.
        /// </summary>
        private LookupResult<T> _result;
        /// <summary>
        /// Each callback returns the id of the created or edited record, or null when nothing was
        /// saved. Its button is shown only when the callback is set.
        /// </summary>
        private Func<int?> _onNewItem;
        private Func<int, int?> _onEditItem;

        private GridControl gridControl;
        private GridView gridView;
        private PanelControl panelControl1;
        private TextEdit txtSearch;
        private LabelControl labelControl1;
        private SimpleButton btnNew;
        private SimpleButton btnEdit;
        private SimpleButton btnSelect;
        private SimpleButton btnCancel;

        #endregion

        #region Properties

        /// <summary>
        /// Seçim sonucu
        /// </summary>
        public LookupResult<T> Result => _result;

        #endregion

        #region Constructor

        /// <summary>
        /// The data source is required, and a null search text becomes empty. LoadData runs here,
        /// before the form is shown, so the grid holds the full list before Load applies any
        /// initial search.
        /// </summary>
        public LookupListForm(ILookupDataSource<T> dataSource, string initialSearchText = "", 
            Func<int?> onNewItem = null, 
            Func<int, int?> onEditItem = null)
        {
            _dataSource = dataSource ?? throw new ArgumentNullException(nameof(dataSource));
            _initialSearchText = initialSearchText ?? string.Empty;
            _onNewItem = onNewItem;
            _onEditItem = onEditItem;

            InitializeComponent();
            ConfigureForm();
            LoadData();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the layout in code: a top panel with the search box and buttons, above a
        /// fill-docked, read-only grid with an auto-filter row. New and Edit start hidden until
        /// ConfigureForm decides.
        /// </summary>
        private void InitializeComponent()
        {
            gridControl = new GridControl();
            gridView = new GridView();
            panelControl1 = new PanelControl();
            txtSearch = new TextEdit();
            labelControl1 = new LabelControl();
            btnNew = new SimpleButton();
            btnEdit = new SimpleButton();
            btnSelect = new SimpleButton();
            btnCancel = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)gridControl).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView).BeginInit();
            ((System.ComponentModel.ISupportInitialize)panelControl1).BeginInit();
            panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)txtSearch.Properties).BeginInit();
            SuspendLayout();
            // 
            // gridControl
            // 
            gridControl.Dock = DockStyle.Fill;
            gridControl.Location = new System.Drawing.Point(0, 60);
            gridControl.MainView = gridView;
            gridControl.Name = "gridControl";
            gridControl.Size = new System.Drawing.Size(800, 390);
            gridControl.TabIndex = 0;
            gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            gridControl.DoubleClick += gridControl_DoubleClick;
            // 
            // gridView
            // 
            gridView.GridControl = gridControl;
            gridView.Name = "gridView";
            gridView.OptionsBehavior.Editable = false;
            gridView.OptionsBehavior.ReadOnly = true;
            
            gridView.OptionsFind.AlwaysVisible = false;
            gridView.OptionsFind.AllowFindPanel = false;
            gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView.OptionsView.ShowAutoFilterRow = true;
            gridView.OptionsView.ShowGroupPanel = false;

            // 
            // btnNew
            //
            btnNew.Location = new System.Drawing.Point(480, 12);
            btnNew.Name = "btnNew";
            btnNew.Size = new System.Drawing.Size(60, 32);
            btnNew.TabIndex = 4;
            btnNew.Text = LanguageManager.T("Form.Lookup.New");
            btnNew.Click += btnNew_Click;
            btnNew.Visible = false;
            // 
            // btnEdit
            // 
            btnEdit.Location = new System.Drawing.Point(546, 12);
            btnEdit.Name = "btnEdit";
            btnEdit.Size = new System.Drawing.Size(60, 32);
            btnEdit.TabIndex = 5;
            btnEdit.Text = LanguageManager.T("Form.Lookup.Edit");
            btnEdit.Click += btnEdit_Click;
            btnEdit.Visible = false;
            // 
            // panelControl1
            // 
            panelControl1.Controls.Add(btnCancel);
            panelControl1.Controls.Add(btnSelect);
            panelControl1.Controls.Add(btnEdit);
            panelControl1.Controls.Add(btnNew);
            panelControl1.Controls.Add(txtSearch);
            panelControl1.Controls.Add(labelControl1);
            panelControl1.Dock = DockStyle.Top;
            panelControl1.Location = new System.Drawing.Point(0, 0);
            panelControl1.Name = "panelControl1";
            panelControl1.Size = new System.Drawing.Size(800, 60);
            panelControl1.TabIndex = 1;
            // 
            // txtSearch
            // 
            txtSearch.Location = new System.Drawing.Point(70, 18);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new System.Drawing.Size(400, 20);
            txtSearch.TabIndex = 1;
            txtSearch.EditValueChanged += txtSearch_EditValueChanged;
            txtSearch.KeyDown += txtSearch_KeyDown;
            // 
            // labelControl1
            // 
            labelControl1.Location = new System.Drawing.Point(12, 21);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(52, 13);
            labelControl1.TabIndex = 0;
            labelControl1.Text = LanguageManager.T("Form.Lookup.Search");
            // 
            // btnSelect
            // 
            btnSelect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSelect.Location = new System.Drawing.Point(620, 12);
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new System.Drawing.Size(80, 32);
            btnSelect.TabIndex = 2;
            btnSelect.Text = LanguageManager.T("Form.Lookup.Select");
            btnSelect.Click += btnSelect_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(708, 12);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(80, 32);
            btnCancel.TabIndex = 3;
            btnCancel.Text = LanguageManager.T("Form.Lookup.Cancel");
            btnCancel.Click += btnCancel_Click;
            // 
            // LookupListForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 450);
            Controls.Add(gridControl);
            Controls.Add(panelControl1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LookupListForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = LanguageManager.T("Form.Lookup.SelectTitle");
            Load += LookupListForm_Load;
            ((System.ComponentModel.ISupportInitialize)gridControl).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView).EndInit();
            ((System.ComponentModel.ISupportInitialize)panelControl1).EndInit();
            panelControl1.ResumeLayout(false);
            panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)txtSearch.Properties).EndInit();
            ResumeLayout(false);
        }

        private void ConfigureForm()
        {
            // Replaces the localized title from InitializeComponent with the entity type name, so
            // Firm gives "Firm Seçimi".
            Text = $"{typeof(T).Name} Seçimi";

            // Düğmeleri callback varlığına göre göster/gizle
            btnNew.Visible = _onNewItem != null;
            btnEdit.Visible = _onEditItem != null;

            // Focus change event
            gridView.FocusedRowChanged += GridView_FocusedRowChanged;
            gridView.KeyDown += GridView_KeyDown;
        }

        private void LookupListForm_Load(object sender, EventArgs e)
        {
            // Setting the text fires txtSearch_EditValueChanged, which reruns the search with this
            // filter. A one-character initial search therefore shows an empty list.
            if (!string.IsNullOrWhiteSpace(_initialSearchText))
            {
                txtSearch.Text = _initialSearchText;
            }
            txtSearch.Focus();
            txtSearch.SelectAll();
        }

        /// <summary>
        /// Lets the data source configure grid columns only on the first bind that reaches that
        /// step, so later reloads keep the layout.
        /// </summary>
        private bool _columnsConfigured = false;

        private void LoadData()
        {
            try
            {
                string filter = txtSearch.Text?.Trim() ?? string.Empty;

                List<T> results;
                // Whitespace-only filters are normalized to string.Empty before Search is called.
                if (string.IsNullOrWhiteSpace(filter))
                {
                    // Filtre boşsa - tüm listeyi göster
                    results = _dataSource.Search(string.Empty);
                }
                else
                {
                    results = _dataSource.Search(filter);
                }

                // Every load rebinds the grid to a fresh list, and the first row is then focused
                // again.
                _items = new BindingList<T>(results);
                gridControl.DataSource = _items;

                // Kolonları veri kaynağının belirlediği şekilde ayarla - sadece ilk yüklemede
                if (!_columnsConfigured)
                {
                    _dataSource.ConfigureGridColumns(gridView);
                    _columnsConfigured = true;
                }

                // İlk satırı seç
                if (gridView.RowCount > 0)
                {
                    gridView.FocusedRowHandle = 0;
                }
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the grid keeps its previous data.
                XtraMessageBox.Show(
                    LanguageManager.T("Form.Lookup.LoadError") + "\n" + ex.Message,
                    LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void txtSearch_EditValueChanged(object sender, EventArgs e)
        {
            // Arama metni değiştiğinde listeyi yeniden yükle
            string filter = txtSearch.Text?.Trim() ?? string.Empty;
            
            // Tek karakter girildiğinde listeyi temizle
            if (filter.Length == 1)
            {
                _items = new BindingList<T>(new List<T>());
                gridControl.DataSource = _items;
                return;
            }
            
            LoadData();
        }

        private void txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Down moves focus from the search box into the grid, focusing the first row if none
            // is focused. Enter in the box selects the focused row directly.
            if (e.KeyCode == Keys.Down && gridView.RowCount > 0)
            {
                e.Handled = true;
                gridView.Focus();
                if (gridView.FocusedRowHandle < 0)
                {
                    gridView.FocusedRowHandle = 0;
                }
            }
            else if (e.KeyCode == Keys.Return && gridView.RowCount > 0)
            {
                e.Handled = true;
                SelectCurrentRow();
            }
        }

        private void GridView_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
        }

        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                e.Handled = true;
                SelectCurrentRow();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                CancelSelection();
            }
        }

        private void gridControl_DoubleClick(object sender, EventArgs e)
        {
            SelectCurrentRow();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            SelectCurrentRow();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            CancelSelection();
        }

        private void SelectCurrentRow()
        {
            int rowHandle = gridView.FocusedRowHandle;
            // Negative handles, such as when no data row is focused, and handles beyond the loaded
            // list get a warning instead of a result.
            if (rowHandle < 0 || rowHandle >= _items.Count)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.Lookup.PleaseSelect"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            var selectedItem = gridView.GetRow(rowHandle) as T;
            if (selectedItem != null)
            {
                // The id is read through GetId so the caller gets it without asking the data
                // source again.
                _result = new LookupResult<T>
                {
                    SelectedId = _dataSource.GetId(selectedItem),
                    SelectedItem = selectedItem,
                    Success = true,
                    Cancelled = false
                };
                // Setting OK here lets the caller's ShowDialog see success and read Result.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void btnNew_Click(object sender, EventArgs e)
        {
            if (_onNewItem == null) return;

            // A null id means the editor saved nothing, so the list is left as it is.
            int? newId = _onNewItem();
            if (newId.HasValue)
            {
                // Yeni öğe eklendi - listeyi yenile ve seç
                _dataSource.ClearCache();
                // Clearing the cache first lets Search return the new record. It is focused only
                // if it passes the current filter.
                LoadData();
                SelectRowById(newId.Value);
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (_onEditItem == null) return;

            int rowHandle = gridView.FocusedRowHandle;
            if (rowHandle < 0 || rowHandle >= _items.Count)
            {
                XtraMessageBox.Show(
                    LanguageManager.T("Form.Lookup.PleaseSelect"),
                    LanguageManager.T("MsgTitle.Warning"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            var selectedItem = gridView.GetRow(rowHandle) as T;
            int selectedId = _dataSource.GetId(selectedItem);

            // Düzenleme formunu aç
            int? newId = _onEditItem(selectedId);
            // The returned id may differ from the edited one and becomes the focused row after the
            // reload.
            if (newId.HasValue)
            {
                _dataSource.ClearCache();
                LoadData();
                
                // Düzenlenen veya yeni kayda git
                SelectRowById(newId.Value);
            }
        }

        private void SelectRowById(int id)
        {
            // Linear scan over the loaded list. GetRowHandle maps the list index to a grid handle;
            // if the id is absent, the first row set by LoadData stays focused.
            for (int i = 0; i < _items.Count; i++)
            {
                if (_dataSource.GetId(_items[i]) == id)
                {
                    gridView.FocusedRowHandle = gridView.GetRowHandle(i);
                    break;
                }
            }
        }

        private void CancelSelection()
        {
            // A cancelled result, like any non-OK DialogResult, makes the owning lookup control
            // restore its previous text.
            _result = new LookupResult<T>
            {
                Success = false,
                Cancelled = true
            };
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #endregion
    }
}
