using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity.Migrations;
using System.Dynamic;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Localization;

namespace WelroRex
{
    /// <summary>
    /// StokHareketRaporForm - Urun bazli stok hareket raporu
    /// Secili urune ait tum hareketleri listeler:
    /// - Satis/Alis Faturalari (InvoiceDetail'dan)
    /// - Depo Fisleri (StockVoucher'dan)
    /// Gercek tarih bazli siralama
    /// </summary>
    public partial class StokHareketRaporForm : BaseReportForm
    {
        #region Fields

        private readonly int _productId;
        private readonly string _productName;
        private readonly bool _showVariants;
        private readonly GridControl gridControlMovements;
        private readonly GridView gridViewMovements;

        #endregion

        #region Constructor

        public StokHareketRaporForm(int productId, string productName, bool showVariants = false)
        {
            _productId = productId;
            _productName = productName ?? string.Empty;
            _showVariants = showVariants;
            SetReportTitle(LanguageManager.T("Form.StokHareket.ReportTitle") + " - " + _productName);

            gridControlMovements = new GridControl { Dock = DockStyle.Fill };
            gridViewMovements = new GridView(gridControlMovements) { Name = "gridViewMovements" };
            gridControlMovements.MainView = gridViewMovements;
            gridControlMovements.ViewCollection.Add(gridViewMovements);
            ReportContentPanel.Controls.Add(gridControlMovements);
            SetReportGrid(gridControlMovements, gridViewMovements);

            Load += StokHareketRaporForm_Load;
        }

        #endregion

        #region Event Handlers

        private void StokHareketRaporForm_Load(object sender, EventArgs e)
        {
            LoadData();
            ConfigureGrid();
        }

        private void ConfigureGrid()
        {
            gridViewMovements.Columns.Clear();
            gridViewMovements.OptionsBehavior.Editable = false;
            gridViewMovements.OptionsBehavior.ReadOnly = true;
            gridViewMovements.OptionsView.ShowGroupPanel = false;
            gridViewMovements.OptionsView.ShowIndicator = false;
            gridViewMovements.OptionsView.ColumnAutoWidth = false;
            gridViewMovements.OptionsView.ShowAutoFilterRow = true;

            var colDate = gridViewMovements.Columns.AddVisible("MovementDate", LanguageManager.T("Common.Date"));
            colDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colDate.DisplayFormat.FormatString = "dd.MM.yyyy";
            colDate.Width = 95;

            var colType = gridViewMovements.Columns.AddVisible("MovementType", LanguageManager.T("Common.MovementType"));
            colType.Width = 170;

            var colDocNo = gridViewMovements.Columns.AddVisible("DocumentNo", LanguageManager.T("Common.DocumentNo"));
            colDocNo.Width = 140;

            var colFirm = gridViewMovements.Columns.AddVisible("FirmName", LanguageManager.T("Common.Firm"));
            colFirm.Width = 220;

            var colVariant = gridViewMovements.Columns.AddVisible("VariantCode", LanguageManager.T("Report.StockStatus.VariantCode"));
            colVariant.Width = 110;
            colVariant.Visible = _showVariants;

            var colQty = gridViewMovements.Columns.AddVisible("Quantity", LanguageManager.T("Common.Quantity"));
            colQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colQty.DisplayFormat.FormatString = "N3";
            colQty.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colQty.Width = 90;

            var colUnitPrice = gridViewMovements.Columns.AddVisible("UnitPrice", LanguageManager.T("Common.UnitPrice"));
            colUnitPrice.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colUnitPrice.DisplayFormat.FormatString = "N2";
            colUnitPrice.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colUnitPrice.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colUnitPrice.Width = 110;

            var colLineTotal = gridViewMovements.Columns.AddVisible("LineTotal", LanguageManager.T("Common.Amount"));
            colLineTotal.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colLineTotal.DisplayFormat.FormatString = "N2";
            colLineTotal.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colLineTotal.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colLineTotal.Width = 120;

            var colChange = gridViewMovements.Columns.AddVisible("StockChange", LanguageManager.T("Common.StockChange"));
            colChange.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colChange.DisplayFormat.FormatString = "+#,##0.###;-#,##0.###;0";
            colChange.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colChange.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colChange.Width = 110;

            var colRunning = gridViewMovements.Columns.AddVisible("RunningStock", LanguageManager.T("Common.RunningStock"));
            colRunning.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colRunning.DisplayFormat.FormatString = "N3";
            colRunning.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colRunning.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            colRunning.Width = 120;

            gridViewMovements.RowCellStyle -= GridViewMovements_RowCellStyle;
            gridViewMovements.RowCellStyle += GridViewMovements_RowCellStyle;
        }

        private void GridViewMovements_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            if (e.Column == null) return;
            string fieldName = e.Column.FieldName;
            if (fieldName != "StockChange" && fieldName != "RunningStock") return;

            var row = gridViewMovements.GetRow(e.RowHandle) as StokHareketRow;
            if (row == null) return;

            if (fieldName == "StockChange")
            {
                if (row.StockChange > 0)
                {
                    e.Appearance.ForeColor = System.Drawing.Color.SeaGreen;
                    e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
                }
                else if (row.StockChange < 0)
                {
                    e.Appearance.ForeColor = System.Drawing.Color.Firebrick;
                    e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
                }
            }
            else
            {
                if (row.RunningStock > 0)
                {
                    e.Appearance.ForeColor = System.Drawing.Color.SeaGreen;
                    e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
                }
                else if (row.RunningStock < 0)
                {
                    e.Appearance.ForeColor = System.Drawing.Color.Firebrick;
                    e.Appearance.Font = new System.Drawing.Font("Tahoma", 8.5f, System.Drawing.FontStyle.Bold);
                }
            }
        }

        private static decimal GetStockChange(InvoiceType invoiceType, decimal quantity)
        {
            switch (invoiceType)
            {
                case InvoiceType.SatisIade:
                case InvoiceType.Alis:
                    return quantity;
                case InvoiceType.Satis:
                case InvoiceType.AlisIade:
                    return -quantity;
                default:
                    return 0;
            }
        }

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

        private static decimal GetStockVoucherChange(StockVoucherType turu, decimal quantity)
        {
            switch (turu)
            {
                case StockVoucherType.SayimFazlasi:
                case StockVoucherType.UretimdenGiris:
                    return quantity;
                case StockVoucherType.SayimEksigi:
                case StockVoucherType.FireFisi:
                    return -quantity;
                default:
                    return 0;
            }
        }

        private static string GetFisTuruText(StockVoucherType turu)
        {
            return StockVoucherHelper.GetFisTuruAdi(turu);
        }

        private static string BuildVariantLabel(string code, string valueCombination, Dictionary<int, string> valueMap)
        {
            string valueLabel = "";
            if (!string.IsNullOrEmpty(valueCombination))
            {
                var rawParts = valueCombination.Split(',');
                var resolvedParts = new List<string>();
                foreach (var part in rawParts)
                {
                    string p = part.Trim();
                    int id;
                    string name;
                    if (int.TryParse(p, out id) && valueMap.TryGetValue(id, out name))
                        resolvedParts.Add(name);
                    else if (!string.IsNullOrEmpty(p))
                        resolvedParts.Add(p);
                }
                valueLabel = string.Join(" / ", resolvedParts);
            }

            if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(valueLabel))
                return code + "  —  " + valueLabel;
            if (!string.IsNullOrEmpty(code)) return code;
            return valueLabel;
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StokHareketRaporForm));
            ((System.ComponentModel.ISupportInitialize)(this.FilterPanel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReportContentPanel)).BeginInit();
            this.SuspendLayout();

            this.FilterPanel.Size = new System.Drawing.Size(260, 556);
            this.ReportContentPanel.Size = new System.Drawing.Size(1303, 556);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(1573, 668);
            this.IconOptions.Image = ((System.Drawing.Image)(resources.GetObject("StokHareketRaporForm.IconOptions.Image")));
            this.Name = "StokHareketRaporForm";
            ((System.ComponentModel.ISupportInitialize)(this.FilterPanel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ReportContentPanel)).EndInit();
            this.ResumeLayout(false);
        }

        private class StokHareketRow
        {
            public DateTime MovementDate { get; set; }
            public string MovementType { get; set; }
            public string DocumentNo { get; set; }
            public string FirmName { get; set; }
            public string VariantCode { get; set; }
            public decimal Quantity { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal LineTotal { get; set; }
            public decimal StockChange { get; set; }
            public decimal RunningStock { get; set; }
        }
    }

    #endregion
}
