/*
 * Handles two jobs on the waybill details grid: inserting discount (item type 3) and expense (item
 * type 4) adjustment rows under a product or service row, and tracking serial and lot selections
 * for detail lines. A right click on a row builds a menu whose items call AddAdjustmentRow. That
 * method finds the anchor item row and inserts new WaybillDetail rows into detailsList after it,
 * then renumbers lines, refreshes the grid and recalculates totals. For serial and lot data,
 * _productTrackingCache decides which products are tracked and _waybillSerialLotData holds
 * selections keyed by LineNr; both are shared by the unbound column, the picker button and the
 * save, delete and load methods. Because selections are keyed by LineNr, an entry belongs to a row
 * only as long as that row keeps its line number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Forms.Base;
using System.Data.Entity;

namespace WelroRex.Forms
{
    public partial class WaybillProcessForm : BaseProcessForm
    {
        /// <summary>
        /// The menu is rebuilt on every right click over a data row, so the enabled state always
        /// reflects the clicked row.
        /// </summary>
        private void GridViewDetails_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            if (!(sender is GridView gridView))
            {
                return;
            }

            var hitInfo = gridView.CalcHitInfo(e.Location);
            if (!hitInfo.InRow || hitInfo.RowHandle < 0)
            {
                return;
            }

            // The clicked row must be focused first, because AddAdjustmentRow works from
            // FocusedRowHandle and not from the mouse position.
            gridView.FocusedRowHandle = hitInfo.RowHandle;

            if (!(gridView.GetRow(hitInfo.RowHandle) is WaybillDetail detail))
            {
                return;
            }

            // Main adjustments need the clicked row itself to be a product or service; sequential
            // ones only need an anchor somewhere above, through a chain of adjustment rows.
            bool canAddMainAdjustment = IsProductOrService(detail.ItemType);
            bool canAddSequentialAdjustment = FindAnchorRowHandle(gridView, hitInfo.RowHandle) >= 0;

            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            var discountMainItem = new System.Windows.Forms.ToolStripMenuItem(
                LanguageManager.T("Common.Discount"),
                SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, sequential: false));

            var expenseMainItem = new System.Windows.Forms.ToolStripMenuItem(
                LanguageManager.T("Common.Expense"),
                SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, sequential: false));

            var discountSeqItem = new System.Windows.Forms.ToolStripMenuItem(
                LanguageManager.T("Common.SeqDiscount"),
                SystemIcons.Information.ToBitmap(),
                (s, a) => AddAdjustmentRow(3, sequential: true));

            var expenseSeqItem = new System.Windows.Forms.ToolStripMenuItem(
                LanguageManager.T("Common.SeqExpense"),
                SystemIcons.Warning.ToBitmap(),
                (s, a) => AddAdjustmentRow(4, sequential: true));

            discountMainItem.Enabled = canAddMainAdjustment;
            expenseMainItem.Enabled = canAddMainAdjustment;
            discountSeqItem.Enabled = canAddSequentialAdjustment;
            expenseSeqItem.Enabled = canAddSequentialAdjustment;

            contextMenu.Items.Add(discountMainItem);
            contextMenu.Items.Add(expenseMainItem);
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(discountSeqItem);
            contextMenu.Items.Add(expenseSeqItem);

            // The menu is shown in gridControlDetails coordinates, using the view's mouse
            // location.
            contextMenu.Show(gridControlDetails, e.Location);
        }
        /// <summary>
        /// Row handles are used directly as indexes into detailsList, so this relies on the view
        /// showing the list in its own order. In non-sequential mode the focused row must be the
        /// anchor, and one zero-valued row is inserted right under it. In sequential mode the
        /// values come from a dialog and go after the anchor's last trailing adjustment. For
        /// example, with the anchor at 2 and adjustments at 3 and 4, targetLastHandle is 4 and
        /// insertion starts at 5; two values land at 5 and 6, and row 6 gets focus.
        /// </summary>
        private void AddAdjustmentRow(int itemType, bool sequential)
        {
            if (!(gridControlDetails.MainView is GridView gridView) || gridView.FocusedRowHandle < 0)
            {
                return;
            }

            int anchorHandle = FindAnchorRowHandle(gridView, gridView.FocusedRowHandle);
            if (anchorHandle < 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentOnlyUnderItem"), null);
                return;
            }
            if (!sequential && gridView.FocusedRowHandle != anchorHandle)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Common.AdjustmentSelectMainRow"), null);
                return;
            }

            int targetLastHandle = sequential ? FindLastAdjustmentHandle(gridView, anchorHandle) : anchorHandle;
            // Math.Min keeps the index within 0..Count, so Insert never goes past the end of the
            // list.
            int insertIndex = Math.Min(targetLastHandle + 1, detailsList.Count);
            var multipleAdjustments = new List<SequentialAdjustmentValue>();
            if (sequential)
            {
                multipleAdjustments = SequentialAdjustmentInputDialog.ShowValues(
                    this,
                    itemType == 3 ? LanguageManager.T("Common.SeqDiscount") : LanguageManager.T("Common.SeqExpense"));

                // A cancelled dialog or an empty result adds nothing and leaves the list
                // untouched.
                if (multipleAdjustments == null || multipleAdjustments.Count == 0)
                {
                    return;
                }
            }
            else
            {
                // A single zero placeholder lets both modes share the same insert loop below.
                multipleAdjustments.Add(new SequentialAdjustmentValue { Rate = 0m, Amount = 0m });
            }

            foreach (var value in multipleAdjustments)
            {
                // The adjustment rate is stored in Quantity and the amount in UnitPrice; VAT is
                // zero and there is no source order link.
                var adjustment = new WaybillDetail
                {
                    ItemType = itemType,
                    Quantity = value.Rate,
                    UnitPrice = value.Amount,
                    VatRate = 0m,
                    SourceOrderDetailId = null,
                    Description = itemType == 3 ? LanguageManager.T("Common.Discount") : LanguageManager.T("Common.Expense")
                };

                detailsList.Insert(insertIndex, adjustment);
                // Advancing the index keeps the inserted rows in the same order as the dialog
                // values.
                insertIndex++;
            }
            ReorderLineNumbers();
            gridControlDetails.RefreshDataSource();
            // insertIndex - 1 is the last inserted row; Math.Max keeps the handle from going below
            // 0.
            gridView.FocusedRowHandle = Math.Max(0, insertIndex - 1);
            CalculateTotals();
        }
        /// <summary>
        /// Walks upward from rowHandle and returns the first product or service row. Adjustment
        /// rows and non-WaybillDetail rows are passed over; any other item type stops the search
        /// with -1. For rows [0 product, 1 discount, 2 expense], starting at 2 returns 0.
        /// </summary>
        private int FindAnchorRowHandle(GridView view, int rowHandle)
        {
            for (int handle = rowHandle; handle >= 0; handle--)
            {
                if (!(view.GetRow(handle) is WaybillDetail row))
                {
                    continue;
                }

                if (IsProductOrService(row.ItemType))
                {
                    return handle;
                }

                if (!IsAdjustment(row.ItemType))
                {
                    break;
                }
            }
            return -1;
        }
        /// <summary>
        /// Walks down from the anchor while rows are adjustments and returns the last one, or the
        /// anchor itself when no adjustment follows it.
        /// </summary>
        private int FindLastAdjustmentHandle(GridView view, int anchorHandle)
        {
            int last = anchorHandle;
            for (int handle = anchorHandle + 1; handle < view.RowCount; handle++)
            {
                if (!(view.GetRow(handle) is WaybillDetail row))
                {
                    continue;
                }

                if (!IsAdjustment(row.ItemType))
                {
                    break;
                }
                last = handle;
            }
            return last;
        }
        #region Seri/Lot Helper Metodlar

        /// <summary>
        /// Ürün takip tipini cache'e ekler
        /// </summary>
        private void CacheProductTrackingType(Product product)
        {
            // A null product is ignored; caching the same product again overwrites its entry.
            // Products missing from this cache are treated as untracked everywhere below.
            if (product == null) return;
            _productTrackingCache[product.ID] = product.TrackingType;
        }

        /// <summary>
        /// Grid'e Seri/Lot butonlu sütununu ekler
        /// </summary>
        private void AddSerialLotColumn(GridView gridView)
        {
            // Buton sütunu için repository
            var repoBtnSerialLot = new RepositoryItemButtonEdit();
            repoBtnSerialLot.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            // The Close predefined glyph is used as the picker button; clicks go to
            // RepoSerialLot_ButtonClick_Waybill.
            repoBtnSerialLot.Buttons[0].Kind = ButtonPredefines.Close;
            repoBtnSerialLot.Buttons[0].ToolTip = LanguageManager.T("Form.SerialLotPicker.SelectTitle");
            repoBtnSerialLot.ButtonClick += RepoSerialLot_ButtonClick_Waybill;
            gridControlDetails.RepositoryItems.Add(repoBtnSerialLot);

            // Seri/Lot sütunu
            var colSerialLot = gridView.Columns.AddField("SerialLotInfo");
            colSerialLot.Caption = LanguageManager.T("Form.SerialLotPicker.ColumnTitle");
            // Placing this column at index 11 pushes Description to 12 below.
            colSerialLot.VisibleIndex = 11;
            colSerialLot.Width = 130;
            // The column is unbound, so its text comes only from GridView_SerialLotUnboundData.
            colSerialLot.UnboundType = DevExpress.Data.UnboundColumnType.String;
            colSerialLot.ColumnEdit = repoBtnSerialLot;

            // Mevcut "Açıklama" sütununu yeniden indeksle
            var colDesc = gridView.Columns["Description"];
            if (colDesc != null) colDesc.VisibleIndex = 12;

            // Unbound data olayı - gösterim metni
            gridView.CustomUnboundColumnData += GridView_SerialLotUnboundData;
            // CustomRowCellEdit swaps in a read-only text editor for rows that have no tracked
            // product.
            gridView.CustomRowCellEdit += GridView_SerialLotCustomRowCellEdit;
        }

        /// <summary>
        /// Seri/Lot sütun değeri gösterimi
        /// </summary>
        private void GridView_SerialLotUnboundData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            if (e.Column.FieldName != "SerialLotInfo") return;
            // Only reads are served; values set into the cell are not stored anywhere.
            if (!e.IsGetData) return;

            WaybillDetail detail = e.Row as WaybillDetail;
            if (detail == null || !detail.ProductId.HasValue)
            {
                e.Value = "";
                return;
            }

            // Takip tipini kontrol et
            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out ProductTrackingType trackingType) ||
                trackingType == ProductTrackingType.None)
            {
                e.Value = "";
                return;
            }

            // Seri/Lot seçimi yapılmış mı?
            if (_waybillSerialLotData.TryGetValue(detail.LineNr, out var data))
            {
                if (trackingType == ProductTrackingType.Serial)
                {
                    // The serial count adds existing serial IDs and newly entered numbers, e.g. 2
                    // selected plus 3 new shows 5.
                    int count = data.SelectedSerialIds.Count + data.NewSerialNumbers.Count;
                    e.Value = string.Format(LanguageManager.T("Form.SerialLotPicker.SerialSelectedFormat"), count);
                }
                else // Lot
                {
                    // The lot figure is the number of lot entries, not their summed quantity.
                    e.Value = string.Format(LanguageManager.T("Form.SerialLotPicker.LotSelectedFormat"), data.LotSelections.Count);
                }
            }
            else
            {
                // The product is tracked but nothing has been picked for this line yet.
                e.Value = LanguageManager.T("Form.SerialLotPicker.NotSelected");
            }
        }

        /// <summary>
        /// Ürün takip tipine göre hücre edit henüz tıklamadan açılmasın
        /// Sadece takipli ürünlerde buton aktif olsun
        /// </summary>
        private void GridView_SerialLotCustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName != "SerialLotInfo") return;

            // Rows without a product, or with an untracked one, get a read-only plain editor, so
            // no button appears; tracked rows keep the column's button editor.
            WaybillDetail detail = (sender as GridView)?.GetRow(e.RowHandle) as WaybillDetail;
            if (detail == null || !detail.ProductId.HasValue)
            {
                e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
                return;
            }

            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out ProductTrackingType trackingType) ||
                trackingType == ProductTrackingType.None)
            {
                e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
            }
        }

        /// <summary>
        /// Seri/Lot seçim penceresi açma butonu
        /// </summary>
        private void RepoSerialLot_ButtonClick_Waybill(object sender, ButtonPressedEventArgs e)
        {
            GridView gridView = gridControlDetails.MainView as GridView;
            if (gridView == null) return;

            // Works on the focused row and repeats the tracking check, so an untracked line never
            // opens the picker.
            WaybillDetail detail = gridView.GetFocusedRow() as WaybillDetail;
            if (detail == null || !detail.ProductId.HasValue) return;

            // Takip tipi kontrolü
            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out ProductTrackingType trackingType) ||
                trackingType == ProductTrackingType.None)
                return;

            // Miktar kontrolü
            if (detail.Quantity <= 0)
            {
                XtraMessageBox.Show(LanguageManager.T("Form.SerialLotPicker.EnterQuantityFirst"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string productName = "";
            if (_productDisplayCache.TryGetValue(detail.ProductId.Value, out ProductDisplayInfo info))
                productName = info.Name;
            // Direction comes from the selected document type, picked by the combo's
            // SelectedIndex, so _documentTypeValues must stay in the same order as the combo
            // items.
            var documentType = _documentTypeValues[cmbDocumentType.SelectedIndex];
            bool isStockIn = documentType.IsStockIn();

            // Mevcut seçimleri al
            List<int> existingSerialIds = null;
            List<(int LotId, decimal Quantity)> existingLotSelections = null;
            // Earlier selections are passed in so the picker can preselect them; NewSerialNumbers
            // are not passed back.
            if (_waybillSerialLotData.TryGetValue(detail.LineNr, out var data))
            {
                existingSerialIds = data.SelectedSerialIds;
                existingLotSelections = data.LotSelections;
            }

            // Seri/Lot seçim penceresini aç
            using (var picker = new SerialLotPickerForm(
                productId: detail.ProductId.Value,
                productName: productName,
                trackingType: trackingType,
                requiredQuantity: detail.Quantity,
                isIncoming: isStockIn,
                warehouseId: _selectedWarehouseId,
                existingSerialIds: existingSerialIds,
                existingLotSelections: existingLotSelections))
            {
                // Only OK replaces this line's whole entry; cancelling keeps the previous
                // selection.
                if (picker.ShowDialog(this) == DialogResult.OK)
                {
                    _waybillSerialLotData[detail.LineNr] = new SerialLotPickerData
                    {
                        SelectedSerialIds = picker.SelectedSerialIds,
                        NewSerialNumbers = picker.NewSerialNumbers,
                        LotSelections = picker.SelectedLots.Select(l => (l.LotId, l.Quantity)).ToList()
                    };

                    // Refreshing the row reruns the unbound data handler so the summary text
                    // updates.
                    gridView.RefreshRow(gridView.FocusedRowHandle);
                }
            }
        }

        /// <summary>
        /// İrsaliye Seri/Lot hareketlerini veritabanına kaydeder
        /// </summary>
        private void SaveWaybillSerialLotMovements(SuiteDbContext context, List<WaybillDetail> savedDetails, int? warehouseId)
        {
            // Each movement is linked through detail.ID, so the details passed in are expected to
            // carry their stored IDs. The in or out direction is read from the form's current
            // document type.
            var documentType = _documentTypeValues[cmbDocumentType.SelectedIndex];
            bool isStockIn = documentType.IsStockIn();

            foreach (var detail in savedDetails)
            {
                // Ürün takip tipi kontrolü
                if (!detail.ProductId.HasValue) continue;
                // Lines without a product, or with an untracked product, write no movements even
                // when selection data exists.
                if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out ProductTrackingType trackingType) ||
                    trackingType == ProductTrackingType.None)
                    continue;

                // Seri/Lot seçimleri var mı?
                if (_waybillSerialLotData.TryGetValue(detail.LineNr, out var data))
                {
                    // StockHelper ile kaydet
                    StockHelper.SaveSerialLotMovementsForWaybill(
                        context,
                        detail.ID,
                        detail.ProductId.Value,
                        warehouseId,
                        isStockIn,
                        data.SelectedSerialIds,
                        data.NewSerialNumbers,
                        data.LotSelections);
                }
            }
        }

        /// <summary>
        /// İrsaliye kayıt/güncelleme sırasında eski Seri/Lot hareketlerini siler
        /// </summary>
        private void DeleteWaybillSerialLotMovements(SuiteDbContext context, List<WaybillDetail> oldDetails)
        {
            // Movements are removed for every old detail, tracked or not, one StockHelper call per
            // detail.
            foreach (var detail in oldDetails)
            {
                StockHelper.DeleteSerialLotMovements(context, waybillDetailId: detail.ID);
            }
        }

        /// <summary>
        /// Mevcut irsaliye detaylarındaki Seri/Lot hareketlerini formunuza yükler
        /// </summary>
        private async Task LoadExistingSerialLotDataAsync(List<WaybillDetail> details, SuiteDbContext context)
        {
            // Only persisted details (ID above 0) can have stored movements; with none, no query
            // is run.
            var detailIds = details.Where(d => d.ID > 0).Select(d => d.ID).ToList();
            if (detailIds.Count == 0) return;

            // One query loads the movements for all the details at once.
            var movements = await context.stockMovementSerials
                .Where(m => m.WaybillDetailId.HasValue && detailIds.Contains(m.WaybillDetailId.Value))
                .ToListAsync();

            if (movements.Count == 0) return;

            // Movements are grouped per detail. A movement with a serial number adds a serial ID,
            // otherwise one with a lot adds a lot and its quantity; movements with neither are
            // ignored. NewSerialNumbers always stays empty when loading.
            var grouped = movements.GroupBy(m => m.WaybillDetailId.Value);
            foreach (var group in grouped)
            {
                var detail = details.FirstOrDefault(d => d.ID == group.Key);
                if (detail == null) continue;

                var data = new SerialLotPickerData();
                foreach (var m in group)
                {
                    if (m.SerialNumberId.HasValue)
                        data.SelectedSerialIds.Add(m.SerialNumberId.Value);
                    else if (m.LotId.HasValue)
                        data.LotSelections.Add((m.LotId.Value, m.Quantity));
                }

                // A line gets an entry only if something was found, so untouched lines still show
                // "not selected".
                if (data.SelectedSerialIds.Count > 0 || data.LotSelections.Count > 0)
                {
                    _waybillSerialLotData[detail.LineNr] = data;
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer components container before the base form's own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
