/*
 * Recomputes invoice totals whenever the bound detail list changes or a grid row is deleted, and
 * fills defaults into each new grid row before the user edits it. A new row takes its item type
 * from `_pendingNewRowItemType`, which is set elsewhere before the row is added and cleared here
 * after use. The nested classes are small data holders for combo entries, expense or discount
 * lines, total labels, warehouse and product display, and serial or lot picker results.
 */
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        // Hesaplama tetikleyicileri
        private void DetailsList_ListChanged(object sender, ListChangedEventArgs ev)
        {
            // Fires for any list change, including item edits, so totals follow every cell change.
            CalculateTotals();
        }

        private void DetailsList_RowDeleted(object sender, DevExpress.Data.RowDeletedEventArgs e)
        {
            CalculateTotals();
        }

        private void GvDetails_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            LogEvent($"InitNewRow RowHandle={e.RowHandle}");
            var view = sender as GridView;
            var detail = view?.GetRow(e.RowHandle) as InvoiceDetail;

            if (detail == null)
                return;

            // Satır numarasını ata (detailsList üzerinden hesapla - en güncel state)
            int nextLineNr = detailsList.Where(d => d != detail).Select(d => d.LineNr)
                .DefaultIfEmpty(0).Max() + 1;
            // The new row is excluded because it may already be in the list with `LineNr` 0;
            // existing numbers 1, 2, 5 give 6, and an empty list gives 0 + 1 = 1.
            detail.LineNr = nextLineNr;

            // ItemType'ı bekleyen yeni satır tipine göre ayarla
            if (detail.ItemType == 0)
            {
                // The pending type is used once and then cleared, so later rows fall back to 1
                // unless a new type is queued.
                int itemType = _pendingNewRowItemType ?? 1;
                detail.ItemType = itemType;
                _pendingNewRowItemType = null;
            }

            // Set quantities
            if (detail.Quantity == 0)
                detail.Quantity = 1;

            // Set rates using the helper for consistency
            if (detail.VatRate == 0)
                detail.VatRate = ParameterHelper.GetDefaultVatRate();

            LogEvent($"InitNewRow assigned LineNr={detail.LineNr} ItemType={detail.ItemType} Quantity={detail.Quantity} VatRate={detail.VatRate}");

            // Exceptions from totals are ignored here so that initializing the row still
            // completes.
            try { CalculateTotals(); } catch { }
        }

        private class ComboBoxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }

            public ComboBoxItem(string text, object value)
            {
                Text = text;
                Value = value;
            }

            public override string ToString()
            {
                // List controls show `Text`, while `Value` carries the underlying key.
                return Text;
            }
        }

        // Diğer indirim/gider satırı için class
        public class ExpenseDiscountItem
        {
            public string Type { get; set; } // İskonto, Nakliye Bedeli vb.
            public string Description { get; set; }
            public decimal Amount { get; set; }
        }

        public class TotalItem
        {
            public string Label { get; set; }
            public decimal Amount { get; set; }
        }

        private class WarehouseSelectionItem
        {
            public int ID { get; set; }
            public string DisplayText { get; set; }
        }

        private class ProductDisplayInfo
        {
            public string Code { get; set; }
            public string Name { get; set; }
        }

        public class InvoiceSerialLotPickerData
        {
            /// <summary>
            /// The lists start empty, so callers can add to them without null checks.
            /// </summary>
            public List<int> SelectedSerialIds { get; set; } = new();
            public List<string> NewSerialNumbers { get; set; } = new();
            // (LotId, Quantity) pairs for lot-tracked product selections
            public List<(int LotId, decimal Quantity)> LotSelections { get; set; } = new();
        }
    }
}
