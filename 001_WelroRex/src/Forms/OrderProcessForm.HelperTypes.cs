using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Security;
using DevExpress.XtraReports.UI;
using System.Data;
using OfficeOpenXml;


namespace WelroRex.Forms
{
    public partial class OrderProcessForm : BaseProcessForm
    {

        /// <summary>
        /// Totals are recalculated as soon as a row is removed, so they reflect only the remaining
        /// details.
        /// </summary>
        private void instGrid_RowDeleted(object sender, DevExpress.Data.RowDeletedEventArgs e) { CalculateTotals(); }
        private void instGrid_InitNewRow(object sender, DevExpress.XtraGrid.Views.Grid.InitNewRowEventArgs e)
        {
            var gv = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            // If the sender is not a GridView or the new row is not an OrderDetail, the handler
            // returns without setting any defaults.
            var detail = gv?.GetRow(e.RowHandle) as OrderDetail;
            if (detail == null)
                return;

            // Satır numarası
            var maxLine = detailsList
                .Where(d => !ReferenceEquals(d, detail))
                .Select(d => d.LineNr)
                .DefaultIfEmpty(0)
                .Max();
            detail.LineNr = maxLine + 1;

            // ItemType: Kullanıcı dropdown'dan önceden bir tip seçmişse onu kullan, yoksa Stok(1)
            if (detail.ItemType == 0)
            {
                // The pending type is a one-shot choice: it is cleared once used, so the next new
                // row falls back to 1 unless a type is chosen again.
                int selectedType = _pendingNewRowItemType.HasValue
                    ? _pendingNewRowItemType.Value : 1;

                detail.ItemType = selectedType;
                _pendingNewRowItemType = null; // Tüketildi
            }

            // Miktar, Sevk miktarı ve KDV
            if (detail.Quantity == 0) detail.Quantity = 1;
            if (detail.ShippedQuantity == 0) detail.ShippedQuantity = 0;
            // A rate of zero is treated as unset, so it is replaced by the parameter default.
            if (detail.VatRate == 0) detail.VatRate = ParameterHelper.GetDefaultVatRate();
        }



        
        /// <summary>
        /// Plain data holder pairing a type and description with an amount.
        /// </summary>
        public class ExpenseDiscountItem
        {
            public string Type { get; set; }
            public string Description { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Label and amount pair.
        /// </summary>
        public class TotalItem
        {
            public string Label { get; set; }
            public decimal Amount { get; set; }
        }
        /// <summary>
        /// Pairs an ID with the text shown for it.
        /// </summary>
        private class WarehouseSelectionItem
        {
            public int ID { get; set; }
            public string DisplayText { get; set; }
        }

            /// <summary>
            /// Holds a code and a name together.
            /// </summary>
            private class ProductDisplayInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
    }
}
