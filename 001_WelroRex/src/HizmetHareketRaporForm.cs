/*
 * Shows the movements of one service in a read-only report grid built in code and handed to the
 * report base form. The constructor stores the service id and name, puts the name into the title
 * and places the grid in the report content panel. On Load, LoadData runs first and ConfigureGrid
 * then replaces the grid's columns with seven fixed, localized, formatted ones bound by field name
 * to HizmetHareketRow. A row-cell style handler bolds positive amounts, and GetInvoiceTypeText
 * turns an invoice type into a localized label.
 */
using System;
using System.Data.Entity;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex
{
    public partial class HizmetHareketRaporForm : BaseReportForm
    {
        private readonly int _serviceId;
        private readonly string _serviceName;
        private readonly GridControl gridControlMovements;
        private readonly GridView gridViewMovements;

        public HizmetHareketRaporForm(int serviceId, string serviceName)
        {
            _serviceId = serviceId;
            // A null name is stored as empty, so later uses of _serviceName need no null checks;
            // the title then simply ends in " - ".
            _serviceName = serviceName ?? string.Empty;

            string titleBase = LanguageManager.T("Form.HizmetHareket.ReportTitle");
            SetReportTitle(titleBase + " - " + _serviceName);

            this.gridControlMovements = new GridControl { Dock = DockStyle.Fill };
            this.gridViewMovements = new GridView(this.gridControlMovements) { Name = "gridViewMovements" };
            this.gridControlMovements.MainView = this.gridViewMovements;
            this.gridControlMovements.ViewCollection.Add(this.gridViewMovements);

            this.ReportContentPanel.Controls.Add(this.gridControlMovements);

            SetReportGrid(this.gridControlMovements, this.gridViewMovements);

            this.Load += HizmetHareketRaporForm_Load;
        }

        private void HizmetHareketRaporForm_Load(object sender, EventArgs e)
        {
            // Order matters: ConfigureGrid clears every column present after LoadData, including
            // any the grid may have generated from bound data, so only the seven columns it
            // defines remain.
            LoadData();
            ConfigureGrid();
        }

        private void ConfigureGrid()
        {
            gridViewMovements.Columns.Clear();

            // Grid Ayarları
            gridViewMovements.OptionsBehavior.Editable = false;
            gridViewMovements.OptionsBehavior.ReadOnly = true;
            gridViewMovements.OptionsView.ShowGroupPanel = false;
            gridViewMovements.OptionsView.ShowIndicator = false;
            gridViewMovements.OptionsView.ColumnAutoWidth = false;
            gridViewMovements.OptionsView.ShowAutoFilterRow = true;

            // Kolonlar
            var colDate = gridViewMovements.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            colDate.DisplayFormat.FormatType = FormatType.DateTime;
            // Day and month with leading zeros and a four-digit year, separated by dots; the time
            // part is not shown.
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 95;

            var colType = gridViewMovements.Columns.AddVisible("MovementType", LanguageManager.T("Common.MovementType"));
            colType.Width = 170;

            var colDocNo = gridViewMovements.Columns.AddVisible("DocumentNo", LanguageManager.T("Common.DocumentNo"));
            colDocNo.Width = 140;

            var colFirm = gridViewMovements.Columns.AddVisible("FirmName", LanguageManager.T("Common.Firm"));
            colFirm.Width = 220;

            var colQty = gridViewMovements.Columns.AddVisible("Quantity", LanguageManager.T("Common.Quantity"));
            colQty.DisplayFormat.FormatType = FormatType.Numeric;
            // N3 shows three decimals with group separators, so 1234.5 displays as 1,234.500 under
            // an English culture; UnitPrice and LineTotal use two decimals.
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.Width = 90;

            var colUnit = gridViewMovements.Columns.AddVisible("UnitPrice", LanguageManager.T("Common.UnitPrice"));
            colUnit.DisplayFormat.FormatType = FormatType.Numeric;
            colUnit.DisplayFormat.FormatString = "N2";
            colUnit.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colUnit.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colUnit.Width = 110;

            var colTotal = gridViewMovements.Columns.AddVisible("LineTotal", LanguageManager.T("Common.Amount"));
            colTotal.DisplayFormat.FormatType = FormatType.Numeric;
            colTotal.DisplayFormat.FormatString = "N2";
            colTotal.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colTotal.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colTotal.Width = 120;

            // Tutar alanı pozitifse kalın göster
            gridViewMovements.RowCellStyle -= GridViewMovements_RowCellStyle;
            gridViewMovements.RowCellStyle += GridViewMovements_RowCellStyle;
        }

        private void GridViewMovements_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Only the amount cells are styled; every other column keeps the default appearance.
            if (e.Column == null || e.Column.FieldName != "LineTotal")
                return;

            var row = gridViewMovements.GetRow(e.RowHandle) as HizmetHareketRow;
            if (row == null)
                return;

            // Strictly positive totals are bold: 150.00 is bold, while 0.00 and -20.00 keep the
            // normal font.
            if (row.LineTotal > 0)
                e.Appearance.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
        }

        /// <summary>
        /// Maps the four listed invoice types to their localized names; any other value gets the
        /// text of the default key.
        /// </summary>
        private static string GetInvoiceTypeText(InvoiceType type)
        {
            switch (type)
            {
                case InvoiceType.Alis: return LanguageManager.T("Enum.InvoiceType.Alis");
                case InvoiceType.Satis: return LanguageManager.T("Enum.InvoiceType.Satis");
                case InvoiceType.SatisIade: return LanguageManager.T("Enum.InvoiceType.SatisIade");
                case InvoiceType.AlisIade: return LanguageManager.T("Enum.InvoiceType.AlisIade");
                default: return LanguageManager.T("Enum.InvoiceType.Default");
            }
        }

        /// <summary>
        /// Row shape bound to the grid; property names must match the FieldName strings used in
        /// ConfigureGrid and in the style handler, or those columns stay empty.
        /// </summary>
        private class HizmetHareketRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string FirmName { get; set; }
            public decimal Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal LineTotal { get; set; }
        }
    }
}
