/*
 * Shows the storage locations of one warehouse, which the user picks in a toolbar lookup, on top
 * of the shared list form base. The constructor sets the toolbar flags and adds a bulk-generate
 * button and the warehouse filter, then loads the grid. The chosen warehouse ID in
 * _selectedWarehouseId is the state every action shares: the lookup's change handler sets it, and
 * loading, new-record and bulk generation read it. While it is empty the grid stays empty and
 * those actions only warn. The service is created before the filter is built, because when exactly
 * one warehouse exists, auto-selecting it fires the change handler and refreshes the grid during
 * construction. Rows become WarehouseLocationViewModel objects, and printing builds a small label
 * report for the selected row.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraReports.UI;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Services;
using WelroRex.Security;
using WelroRex.Localization;
using WelroRex.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Depo Lokasyonları Liste Formu
    /// </summary>
    public partial class WarehouseLocationListForm : BaseListForm
    {
        #region UI Elements

        /// <summary>
        /// Warehouse picker. Its EditValue holds the warehouse ID (ValueMember) and its Text shows
        /// the warehouse name, which the bulk generator and the printed label reuse.
        /// </summary>
        private LookUpEdit _lueWarehouse;

        #endregion

        #region Services & Data

        private WarehouseLocationService _service;
        /// <summary>
        /// ID of the warehouse chosen in _lueWarehouse, or null until one is chosen or after the
        /// choice is cleared.
        /// </summary>
        private int? _selectedWarehouseId;

        #endregion

        protected override AppPermission? FormModule => AppPermission.WarehouseLocations;

        public WarehouseLocationListForm()
        {
            InitializeComponent();

            // Grid control ayarları (Designer'dakiler)
            SetGridControl(gridControl1, gridView1);

            // Form başlığı
            FormTitle = LanguageManager.T("Form.WarehouseLocation.ListTitle");

            // BaseListForm özellikleri
            ShowAutoFilterRow = true;
            MultiSelect = false;
            ShowToolbar = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = true;

            // Servis
            _service = new WarehouseLocationService(MainForm.ConnectionString);

            // Toplu Oluştur butonu (NewButton gibi görünsün)
            var btnBulkGenerate = new DevExpress.XtraEditors.SimpleButton
            {
                Text = LanguageManager.T("Form.LocationGenerator.BulkButton"),
                Width = 130,
                Height = 36
            };
            btnBulkGenerate.Appearance.Font = new System.Drawing.Font("Tahoma", 9F);
            btnBulkGenerate.Click += (s, ev) => OpenBulkGenerator();
            // Added before the warehouse label and lookup, so it comes first in the priority
            // group. It needs no guard of its own because OpenBulkGenerator checks for a selected
            // warehouse.
            PriorityToolbarControls.Add(btnBulkGenerate);  // Priority grubuna ekle

            // Depo filtresi ekle (toolbar'a)
            CreateWarehouseFilter();

            // Veriyi yükle
            LoadData();
        }

        #region Localization

        protected override void ApplyLocalization()
        {
            // The base localization runs first, then the window text is set again from the same
            // key the constructor used for FormTitle.
            base.ApplyLocalization();
            // Form başlığını güncelle
            Text = LanguageManager.T("Form.WarehouseLocation.ListTitle");
        }

        #endregion

        #region Toolbar - Depo Filtresi

        /// <summary>
        /// Toolbar'a depo seçimi filtresi ekler
        /// ÖNEMLİ: Sadece aktif şirkete ait depolar gösterilir
        /// </summary>
        private void CreateWarehouseFilter()
        {
            // Label
            var lblWarehouse = new LabelControl
            {
                Text = LanguageManager.T("Form.WarehouseLocation.Warehouse") + ":",
                AutoSizeMode = LabelAutoSizeMode.Horizontal,
                Width = 42,
                Height = 36
            };
            // Centers the text vertically within the 36-pixel height, which matches the toolbar
            // buttons.
            lblWarehouse.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            PriorityToolbarControls.Add(lblWarehouse);

            // LookUpEdit
            _lueWarehouse = new LookUpEdit
            {
                Width = 200,
                Height = 28
            };

            _lueWarehouse.Properties.Columns.AddRange(new[]
            {
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Code", LanguageManager.T("Form.Warehouse.WarehouseCode"), 80),
                new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", LanguageManager.T("Form.Warehouse.WarehouseName"), 170)
            });
            _lueWarehouse.Properties.DisplayMember = "Name";
            // Because ValueMember is ID, EditValue is the warehouse's ID, which
            // LueWarehouse_EditValueChanged reads as an int?.
            _lueWarehouse.Properties.ValueMember = "ID";
            // NullText shows whenever EditValue is null, that is, before a warehouse is picked.
            _lueWarehouse.Properties.NullText = LanguageManager.T("Form.WarehouseLocation.SelectWarehouse");
            _lueWarehouse.Properties.ShowFooter = false;
            _lueWarehouse.Properties.ShowHeader = true;
            _lueWarehouse.EditValueChanged += LueWarehouse_EditValueChanged;

            // Priority toolbar grubuna ekle
            PriorityToolbarControls.Add(_lueWarehouse);

            // Depo verilerini yükle - SADECE AKTİF ŞİRKETE AİT DEPOLAR
            if (MainForm.ActiveCompanyId.HasValue)
            {
                // The context is disposed at the end of the using block. ToList runs the query
                // inside it, so the lookup's data source is an in-memory list that stays usable
                // afterwards.
                using (var db = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Keeps only warehouses that are not deleted, are active and belong to the
                    // active company, sorted by name. With none, the lookup has nothing to offer
                    // and the grid stays empty. With two or more, the user must pick one.
                    var warehouses = db.warehouses
                        .Where(w => !w.IsDeleted && w.IsActive && w.CompanyId == MainForm.ActiveCompanyId)
                        .OrderBy(w => w.Name)
                        .ToList();

                    _lueWarehouse.Properties.DataSource = warehouses;

                    // Tek depo varsa otomatik seç ve rafları yenile
                    if (warehouses.Count == 1)
                    {
                        // Example: if the only matching warehouse has ID 7, EditValue becomes 7,
                        // the handler sets _selectedWarehouseId to 7 and the locations load before
                        // the constructor reaches its own LoadData call.
                        _lueWarehouse.EditValue = warehouses[0].ID;
                        // EditValueChanged event otomatik tetiklenecek ve RefreshData() çağrılacak
                    }
                }
            }
        }

        private void LueWarehouse_EditValueChanged(object sender, EventArgs e)
        {
            // The as int? cast gives null when EditValue is null or not an int, and LoadData then
            // binds an empty list.
            _selectedWarehouseId = _lueWarehouse.EditValue as int?;
            RefreshData();
        }

        #endregion

        #region BaseListForm Implementation

        protected override void LoadData()
        {
            // Depo seçilmemişse boş liste
            if (!_selectedWarehouseId.HasValue)
            {
                // Binds a typed empty list rather than null, so the grid is cleared when no
                // warehouse is selected.
                mainGridControl.DataSource = new BindingList<WarehouseLocationViewModel>(new List<WarehouseLocationViewModel>());
                return;
            }

            // Seçili depodaki lokasyonları getir
            var locations = _service.GetLocationsByWarehouse(_selectedWarehouseId.Value);

            // ViewModel'e dönüştür
            var vmList = locations.Select(l => new WarehouseLocationViewModel
            {
                ID = l.ID,
                Code = l.Code,
                FullPath = l.FullPath,
                Name = l.Name,
                LocationType = l.LocationType,
                LocationTypeName = GetLocationTypeName(l.LocationType),
                SortOrder = l.SortOrder,
                Capacity = l.Capacity,
                IsActive = l.IsActive
            }).ToList();

            // Each row carries both the LocationType enum and its localized name from
            // GetLocationTypeName. ConfigureGridColumns hides the enum column.
            mainGridControl.DataSource = new BindingList<WarehouseLocationViewModel>(vmList);
        }

        protected override void ConfigureGridColumns()
        {
            // Base config'i çağır
            base.ConfigureGridColumns();

            // ID kolonu - sola hizalı, dar
            var colID = mainGridView.Columns["ID"];
            // Each column is looked up by property name and checked for null, so a column the base
            // configuration did not create is skipped rather than dereferenced.
            if (colID != null)
            {
                colID.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Near;
                colID.Width = 50;
            }

            // FullPath - Tam yol
            var colFullPath = mainGridView.Columns["FullPath"];
            if (colFullPath != null)
            {
                colFullPath.Width = 150;
            }

            // Name - Ad
            var colName = mainGridView.Columns["Name"];
            if (colName != null)
            {
                colName.Width = 200;
            }

            // LocationTypeName - Tip
            var colLocationTypeName = mainGridView.Columns["LocationTypeName"];
            if (colLocationTypeName != null)
            {
                colLocationTypeName.Width = 100;
            }

            // LocationType enum kolonunu gizle (LocationTypeName gösteriliyor)
            var colLocationType = mainGridView.Columns["LocationType"];
            if (colLocationType != null)
            {
                // Hidden rather than removed from the view model. The grid shows the localized
                // LocationTypeName instead.
                colLocationType.Visible = false;
            }
        }

        protected override void OnNewRecord()
        {
            if (!_selectedWarehouseId.HasValue)
            {
                ShowWarning(LanguageManager.T("Form.WarehouseLocation.SelectWarehouseFirst"));
                return;
            }

            // Passes 0 as the location ID for a new record, where editing passes the selected
            // row's ID. The grid is refreshed only when the dialog returns OK.
            var frm = new WarehouseLocationProcessForm(_selectedWarehouseId.Value, 0);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnEditRecord()
        {
            var vm = GetSelectedRecord<WarehouseLocationViewModel>();
            if (vm == null) return;

            // Rows exist only after LoadData has run with a selected warehouse, so the edit form
            // gets that warehouse together with the row's ID.
            var frm = new WarehouseLocationProcessForm(_selectedWarehouseId.Value, vm.ID);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        protected override void OnDeleteRecord()
        {
            var vm = GetSelectedRecord<WarehouseLocationViewModel>();
            if (vm == null) return;

            // The localized confirmation template receives the location's full path as its first
            // format argument.
            if (BravatixMessageBox.AskDelete(string.Format(LanguageManager.T("Form.WarehouseLocation.DeleteConfirm"), vm.FullPath)))
            {
                // The success message and refresh come after DeleteLocation inside the lambda, so
                // they are skipped if the delete throws. TryExecute is given the localized error
                // text.
                TryExecute(() =>
                {
                    _service.DeleteLocation(vm.ID);
                    ShowInfo(LanguageManager.T("Form.WarehouseLocation.DeleteSuccess"));
                    RefreshData();
                }, LanguageManager.T("Form.WarehouseLocation.DeleteError"));
            }
        }

        private void OpenBulkGenerator()
        {
            if (!_selectedWarehouseId.HasValue)
            {
                ShowWarning(LanguageManager.T("Form.WarehouseLocation.SelectWarehouseFirst"));
                return;
            }

            // Seçili depo adını al (toolbar'daki LookUpEdit'ten)
            var warehouseName = _lueWarehouse?.Text ?? "";

            // The name comes from the lookup's displayed Text, which is the warehouse Name, or an
            // empty string if the lookup was never created.
            var frm = new WarehouseLocationGeneratorForm(_selectedWarehouseId.Value, warehouseName);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                RefreshData();
            }
        }

        #endregion

        #region Print

        protected override void OnPrintRecord()
        {
            var vm = GetSelectedRecord<WarehouseLocationViewModel>();
            // Unlike edit and delete, printing warns when no row is selected instead of returning
            // silently.
            if (vm == null)
            {
                ShowWarning(LanguageManager.T("Common.SelectRecord"));
                return;
            }

            // Builds a one-label report on a 200 by 100 custom page with 5-unit margins on every
            // side, which leaves 190 by 90 for content.
            try
            {
                // Rapor oluştur
                var report = new DevExpress.XtraReports.UI.XtraReport
                {
                    PaperKind = DevExpress.Drawing.Printing.DXPaperKind.Custom,
                    PageWidth = 200,
                    PageHeight = 100,
                    Margins = new DevExpress.Drawing.DXMargins(5F, 5F, 5F, 5F)
                };

                // The band height of 90 is the page height of 100 minus the top and bottom margins
                // of 5 each. Each label is 190 wide, the page width of 200 minus the left and
                // right margins.
                var band = new DevExpress.XtraReports.UI.DetailBand { HeightF = 90F };
                report.Bands.Add(band);

                // Lokasyon tipi
                var lblType = new DevExpress.XtraReports.UI.XRLabel
                {
                    Text = vm.LocationTypeName,
                    LocationF = new System.Drawing.PointF(0, 2),
                    SizeF = new System.Drawing.SizeF(190, 14),
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter,
                    Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular),
                    ForeColor = System.Drawing.Color.Gray
                };
                band.Controls.Add(lblType);

                // Tam yol (büyük ortada)
                var lblFullPath = new DevExpress.XtraReports.UI.XRLabel
                {
                    Text = vm.FullPath,
                    LocationF = new System.Drawing.PointF(0, 18),
                    SizeF = new System.Drawing.SizeF(190, 30),
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter,
                    Font = new System.Drawing.Font("Consolas", 16F, System.Drawing.FontStyle.Bold)
                };
                band.Controls.Add(lblFullPath);

                // Ad (varsa)
                if (!string.IsNullOrEmpty(vm.Name))
                {
                    // Added only when the location has a name. Without one, the 52 to 68 slot
                    // stays blank and the other elements keep their positions.
                    var lblName = new DevExpress.XtraReports.UI.XRLabel
                    {
                        Text = vm.Name,
                        LocationF = new System.Drawing.PointF(0, 52),
                        SizeF = new System.Drawing.SizeF(190, 16),
                        TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter,
                        Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular)
                    };
                    band.Controls.Add(lblName);
                }

                // Ayırıcı çizgi
                var line = new DevExpress.XtraReports.UI.XRLine
                {
                    LocationF = new System.Drawing.PointF(10, 72),
                    SizeF = new System.Drawing.SizeF(170, 2)
                };
                // Starts at x 10 and is 170 wide, so it sits centered in the 190-wide band with 10
                // units on each side.
                band.Controls.Add(line);

                // Depo adı
                var warehouseName = _lueWarehouse?.Text ?? "";
                var lblWarehouse = new DevExpress.XtraReports.UI.XRLabel
                {
                    Text = warehouseName,
                    LocationF = new System.Drawing.PointF(0, 75),
                    SizeF = new System.Drawing.SizeF(190, 14),
                    TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopCenter,
                    Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Italic),
                    ForeColor = System.Drawing.Color.DimGray
                };
                // The warehouse name comes from the lookup's displayed Text, as in
                // OpenBulkGenerator.
                band.Controls.Add(lblWarehouse);

                // Önizleme göster
                report.ShowPreview();
            }
            catch (Exception ex)
            {
                // Any exception from building or previewing the report is shown with its message
                // appended to the localized error text.
                ShowError(LanguageManager.T("BaseProcess.OperationError") + ": " + ex.Message);
            }
        }

        #endregion

        #region Helper Methods

        private string GetLocationTypeName(WarehouseLocationType type)
        {
            switch (type)
            {
                case WarehouseLocationType.Koridor:
                    return LanguageManager.T("Form.WarehouseLocation.TypeKoridor");
                case WarehouseLocationType.Raf:
                    return LanguageManager.T("Form.WarehouseLocation.TypeRaf");
                case WarehouseLocationType.Bolme:
                    return LanguageManager.T("Form.WarehouseLocation.TypeBolme");
                case WarehouseLocationType.Hucre:
                    return LanguageManager.T("Form.WarehouseLocation.TypeHucre");
                default:
                    // Types without a dedicated translation key fall back to the enum's own name,
                    // or to its number if the value is undefined.
                    return type.ToString();
            }
        }

        #endregion
    }

    /// <summary>
    /// Depo Lokasyonu Liste ViewModel
    /// </summary>
    public class WarehouseLocationViewModel
    {
        /// <summary>
        /// Has no DisplayName, unlike the other shown columns, so the grid uses its default
        /// caption.
        /// </summary>
        public int ID { get; set; }
        [DisplayName("Kod")]
        public string Code { get; set; }
        [DisplayName("Tam Yol")]
        public string FullPath { get; set; }
        [DisplayName("Ad")]
        public string Name { get; set; }
        /// <summary>
        /// Kept for code that needs the raw type. The list form hides this column.
        /// </summary>
        public WarehouseLocationType LocationType { get; set; }
        [DisplayName("Lokasyon Tipi")]
        public string LocationTypeName { get; set; }
        [DisplayName("Sıra")]
        public int SortOrder { get; set; }
        [DisplayName("Kapasite")]
        public int? Capacity { get; set; }
        [DisplayName("Aktif")]
        public bool IsActive { get; set; }
    }
}
