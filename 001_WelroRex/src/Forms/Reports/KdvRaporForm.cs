/*
 * Builds a VAT summary per VAT rate for invoices dated within a chosen range. The constructor lays
 * out two date filters, a generate button and a grid. The grid's columns and cell styling are set
 * up on Load. Each click runs LoadData between ShowLoading and HideLoading. LoadData reads the IDs
 * and types of the matching invoices, limits them by the active warehouse scope, then loads their
 * item lines with ItemType 1 or 2. It adds each line's base and VAT into one VatRow per rate, with
 * the sign set by the invoice type, and binds the rows sorted by rate with NetVAT filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils;
using WelroRex.Data;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// KDV Raporu
    /// Filtreler: TarihAraligi
    /// Grid      : VatRow nesneleri
    /// Servisler : Yok (Doğrudan DataContext)
    /// </summary>
    public class KdvRaporForm : BaseReportForm
    {
        #region Fields

        /// <summary>
        /// Both date editors are read again on every run, so the user's current filter values
        /// always drive LoadData.
        /// </summary>
        private DateEdit _filterStartDate;
        private DateEdit _filterEndDate;
        private readonly GridControl _gridControl;
        private readonly GridView _gridView;

        #endregion

        #region Constructor

        public KdvRaporForm()
        {
            Width = 1100;
            Height = 650;

            SetReportTitle(LanguageManager.T("Report.VatReport.Title"));

            // Filtreler
            AddFilterHeader(LanguageManager.T("Report.VatReport.Title"));
            // The start date defaults to the first day of the current year and the end date to
            // today, giving a year-to-date range on first open.
            _filterStartDate = AddDateFilter(LanguageManager.T("Report.StartDate"), new DateTime(DateTime.Now.Year, 1, 1));
            _filterEndDate = AddDateFilter(LanguageManager.T("Report.EndDate"), DateTime.Now);
            AddFilterSeparator();
            // The button only calls ExecuteReport, so no data is loaded until the user asks for
            // it.
            AddExecuteButton(LanguageManager.T("Report.Generate"), (s, e) => ExecuteReport());

            // Grid
            _gridControl = new GridControl { Dock = DockStyle.Fill };
            // The view must be both the MainView and part of ViewCollection, or the grid will not
            // display it.
            _gridView = new GridView(_gridControl) { Name = "gridViewVat" };
            _gridControl.MainView = _gridView;
            _gridControl.ViewCollection.Add(_gridView);
            ReportContentPanel.Controls.Add(_gridControl);

            SetReportGrid(_gridControl, _gridView);

            // Columns are built on Load rather than here, so ConfigureGrid and its RowCellStyle
            // subscription run once per form instance.
            Load += OnFormLoad;
        }

        #endregion

        #region Private Methods

        private void OnFormLoad(object sender, EventArgs e)
        {
            ConfigureGrid();
        }

        /// <summary>
        /// The finally block makes sure HideLoading runs even when LoadData throws; the exception
        /// itself still propagates to the caller.
        /// </summary>
        private void ExecuteReport()
        {
            ShowLoading();
            try
            {
                LoadData();
            }
            finally
            {
                HideLoading();
            }
        }

        private void LoadData()
        {
            // The time part is dropped from both ends and the end is pushed to 23:59:59 of the
            // chosen day, so invoices stamped later that day are still included.
            var startDate = _filterStartDate.DateTime.Date;
            var endDate = _filterEndDate.DateTime.Date.AddDays(1).AddSeconds(-1);

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = context.invoices.Where(inv =>
                    inv.InvoiceDate >= startDate &&
                    inv.InvoiceDate <= endDate);

                // Veri Yetki Filtresi
                var scope = MainForm.ActiveDataScope;
                // The scope is applied only when one exists, lacks full access and has a list.
                // Invoices with no WarehouseId are then excluded, and an empty list yields no
                // invoices at all.
                if (scope != null && !scope.HasFullAccess && scope.AllowedWarehouseIds != null)
                {
                    var allowedIds = scope.AllowedWarehouseIds;
                    query = query.Where(inv => inv.WarehouseId != null && allowedIds.Contains(inv.WarehouseId.Value));
                }

                // Faturaları ve tiplerini çekip belleğe al
                var invoicesInfo = query
                    .Select(inv => new { inv.ID, inv.InvoiceType })
                    .ToList();

                // The ID list feeds the Contains filter on the details query, and the dictionary
                // lets each detail line look up its invoice type in memory.
                var invoiceIds = invoicesInfo.Select(x => x.ID).ToList();
                var invoiceDictionary = invoicesInfo.ToDictionary(x => x.ID, x => x.InvoiceType);

                // Kalemleri çek
                var detailsQuery = context.invoiceDetails.Where(d =>
                    invoiceIds.Contains(d.InvoiceId) &&
                    (d.ItemType == 1 || d.ItemType == 2));

                // Only the four fields needed for the sums are projected, which keeps the row
                // material small.
                var detailsInfo = detailsQuery
                    .Select(d => new
                    {
                        d.InvoiceId,
                        d.Quantity,
                        d.UnitPrice,
                        d.VatRate
                    })
                    .ToList();

                // KDV Matrahlarını Hesapla
                var vatDictionary = new Dictionary<decimal, VatRow>(); // Key: VatRate

                foreach (var detail in detailsInfo)
                {
                    // Lines whose invoice is not in the dictionary are skipped, so a later lookup
                    // cannot throw.
                    if (!invoiceDictionary.ContainsKey(detail.InvoiceId))
                        continue;

                    var invoiceType = invoiceDictionary[detail.InvoiceId];
                    // The base is quantity times unit price, and VAT is the base times rate/100.
                    // For example, 3 × 50 = 150 at rate 18 gives 150 × 0.18 = 27.
                    decimal lineTotal = detail.Quantity * detail.UnitPrice;
                    decimal lineVatAmount = lineTotal * (detail.VatRate / 100m);

                    // One VatRow is created the first time a rate appears, so each distinct
                    // VatRate value gives exactly one grid row.
                    if (!vatDictionary.ContainsKey(detail.VatRate))
                    {
                        vatDictionary[detail.VatRate] = new VatRow
                        {
                            VatRate = detail.VatRate
                        };
                    }

                    var row = vatDictionary[detail.VatRate];

                    // Alis and Satis add to the purchase and sales totals, and SatisIade and
                    // AlisIade subtract from them. Any other type changes nothing, but its rate
                    // row has already been created, so it can appear with zeros.
                    if (invoiceType == InvoiceType.Alis) // Alış
                    {
                        row.PurchaseBase += lineTotal;
                        row.PurchaseVAT += lineVatAmount;
                    }
                    else if (invoiceType == InvoiceType.Satis) // Satış
                    {
                        row.SalesBase += lineTotal;
                        row.SalesVAT += lineVatAmount;
                    }
                    else if (invoiceType == InvoiceType.SatisIade) // Satış İade (Borcu düşürür)
                    {
                        row.SalesBase -= lineTotal;
                        row.SalesVAT -= lineVatAmount;
                    }
                    else if (invoiceType == InvoiceType.AlisIade) // Alış İade
                    {
                        row.PurchaseBase -= lineTotal;
                        row.PurchaseVAT -= lineVatAmount;
                    }
                }

                // Rows are ordered by ascending VAT rate for display.
                var resultList = vatDictionary.Values.OrderBy(x => x.VatRate).ToList();

                // Net Fark Hesapla
                foreach (var row in resultList)
                {
                    // NetVAT is sales VAT minus purchase VAT. For example, sales VAT 27 and
                    // purchase VAT 10 give 17, which is positive and shown in red by
                    // GridView_RowCellStyle.
                    row.NetVAT = row.SalesVAT - row.PurchaseVAT;
                }

                // Each run replaces the previous data source, so old results are discarded.
                _gridControl.DataSource = new BindingList<VatRow>(resultList);

                // With no matching lines, the grid is still bound to an empty list before the
                // message is shown.
                if (resultList.Count == 0)
                {
                    ShowInfo(LanguageManager.T("Report.NoData"));
                }
            }
        }

        /// <summary>
        /// Clears any existing columns and makes the grid read-only. Every column is added
        /// explicitly, and the footer is turned on for the sum summaries.
        /// </summary>
        private void ConfigureGrid()
        {
            _gridView.Columns.Clear();
            _gridView.OptionsBehavior.Editable = false;
            _gridView.OptionsBehavior.ReadOnly = true;
            _gridView.OptionsView.ShowGroupPanel = false;
            _gridView.OptionsView.ShowIndicator = false;
            _gridView.OptionsView.ColumnAutoWidth = false;
            _gridView.OptionsView.ShowAutoFilterRow = true;
            _gridView.OptionsView.ShowFooter = true;

            // The rate is shown with N0, so a rate of 18 displays as "18".
            var colRate = _gridView.Columns.AddVisible("VatRate", LanguageManager.T("Report.VatReport.VatRate"));
            colRate.DisplayFormat.FormatType = FormatType.Numeric;
            colRate.DisplayFormat.FormatString = "N0";
            colRate.Width = 90;

            AddNumericColumn("PurchaseBase", LanguageManager.T("Report.VatReport.PurchaseBase"));
            AddNumericColumn("PurchaseVAT", LanguageManager.T("Report.VatReport.PurchaseVAT"));
            AddNumericColumn("SalesBase", LanguageManager.T("Report.VatReport.SalesBase"));
            AddNumericColumn("SalesVAT", LanguageManager.T("Report.VatReport.SalesVAT"));
            AddNumericColumn("NetVAT", LanguageManager.T("Report.VatReport.NetVAT"));

            _gridView.RowCellStyle += GridView_RowCellStyle;
        }

        /// <summary>
        /// Adds a right-aligned N2 column whose footer shows the column sum, so the footer under
        /// NetVAT totals the net of all rates.
        /// </summary>
        private void AddNumericColumn(string fieldName, string caption)
        {
            var col = _gridView.Columns.AddVisible(fieldName, caption);
            col.DisplayFormat.FormatType = FormatType.Numeric;
            col.DisplayFormat.FormatString = "N2";
            col.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            col.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            col.Width = 130;

            // Alt toplam ekle
            col.SummaryItem.SummaryType = DevExpress.Data.SummaryItemType.Sum;
            col.SummaryItem.DisplayFormat = "{0:N2}";
        }

        /// <summary>
        /// Styles only NetVAT cells: positive values are firebrick and bold, negative values sea
        /// green and bold, and zero keeps the default look.
        /// </summary>
        private void GridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            if (e.Column?.FieldName != "NetVAT")
                return;

            var row = _gridView.GetRow(e.RowHandle) as VatRow;
            if (row == null)
                return;

            if (row.NetVAT > 0)
            {
                // Ödenecek KDV (Kırmızı/Turuncu)
                e.Appearance.ForeColor = Color.Firebrick;
                e.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
            else if (row.NetVAT < 0)
            {
                // İndirilecek KDV / Devreden KDV (Yeşil)
                e.Appearance.ForeColor = Color.SeaGreen;
                e.Appearance.Font = new Font("Tahoma", 8.5F, FontStyle.Bold);
            }
        }

        #endregion

        /// <summary>
        /// Property names match the FieldName strings used in ConfigureGrid, and the grid binds by
        /// those names.
        /// </summary>
        private class VatRow
        {
            public decimal VatRate { get; set; }
            public decimal PurchaseBase { get; set; }
            public decimal PurchaseVAT { get; set; }
            public decimal SalesBase { get; set; }
            public decimal SalesVAT { get; set; }
            public decimal NetVAT { get; set; }
        }
    }
}
