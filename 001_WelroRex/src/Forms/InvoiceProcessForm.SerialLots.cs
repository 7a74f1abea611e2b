/*
 * Manages the invoice detail grid's adjustment rows and serial/lot selections, and builds a
 * delivered waybill from a saved invoice. Discount and expense rows are inserted under the nearest
 * product or service line, and are renumbered and totalled after each insert. Serial/lot picks are
 * kept in _invoiceSerialLotData, keyed by line number rather than by row object. Each feature that
 * uses them looks up the product's tracking type in _productTrackingCache, so
 * CacheProductTrackingType must have run for a product before its cell shows text, its picker
 * opens or its movements are saved. Picks flow from the picker dialog into that dictionary, are
 * shown as counts in an unbound column, are written through StockHelper on save, and are rebuilt
 * from stored movement rows on load.
 */
using DevExpress.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    public partial class InvoiceProcessForm : BaseProcessForm
    {
        /// <summary>
        /// The row text reads discount when itemType is 3 and expense for any other value. The
        /// dialog's Rate is stored in Quantity and its Amount in UnitPrice. A non-sequential insert
        /// adds one zero-valued row and requires focus on the anchor line itself; a sequential
        /// insert may start from any row in the anchor's group.
        /// </summary>
        private void AddAdjustmentRow(int itemType, bool sequential)
        {
            var view = gridControlDetails.MainView as GridView;
            if (view == null || view.FocusedRowHandle < 0) return;
            // The anchor is the nearest product or service row at or above the focused row,
            // reached by passing only over adjustment rows.
            int anchorHandle = FindAnchorRowHandle(view, view.FocusedRowHandle);
            if (anchorHandle < 0) { BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.DiscountOnlyUnder")); return; }
            if (!sequential && view.FocusedRowHandle != anchorHandle) { BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.DiscountSelectParent")); return; }
            // The row handle is used directly as an index into detailsList. Example: with the
            // anchor at 4 and adjustments at 5 and 6, a sequential insert starts at 7 and a single
            // insert at 5. Math.Min keeps the index within the list size.
            int insertIndex = Math.Min((sequential ? FindLastAdjustmentHandle(view, anchorHandle) : anchorHandle) + 1, detailsList.Count);
            var values = new List<SequentialAdjustmentValue>();
            if (sequential)
            {
                values = SequentialAdjustmentInputDialog.ShowValues(this, itemType == 3 ? LanguageManager.T("Form.Invoice.SequentialDiscount") : LanguageManager.T("Form.Invoice.SequentialExpense"));
                // A cancelled or empty dialog returns here, so the grid is left unchanged.
                if (values == null || values.Count == 0) return;
            }
            else values.Add(new SequentialAdjustmentValue { Rate = 0, Amount = 0 });
            foreach (var value in values)
            {
                var parent = new InvoiceDetail { ItemType = itemType, Quantity = value.Rate, UnitPrice = value.Amount, VatRate = 0, SourceWaybillDetailId = null, Description = itemType == 3 ? LanguageManager.T("Form.Invoice.Discount") : LanguageManager.T("Form.Invoice.Expense") };
                // Advancing the index after each insert keeps the rows in the order the dialog
                // returned them.
                detailsList.Insert(insertIndex, parent); insertIndex++;
            }
            // Line numbers are rebuilt before the refresh. Focus moves to the last inserted row,
            // and totals are recomputed to include the new amounts.
            ReorderLineNumbers(); gridControlDetails.RefreshDataSource(); view.FocusedRowHandle = Math.Max(0, insertIndex - 1); CalculateTotals();
        }

        /// <summary>
        /// Walks upward from rowHandle and skips rows that are not InvoiceDetail. It returns -1
        /// when it reaches the top, or when it hits a row that is neither an adjustment nor a
        /// product or service.
        /// </summary>
        private int FindAnchorRowHandle(GridView view, int rowHandle)
        {
            for (int handle = rowHandle; handle >= 0; handle--)
            {
                if (view.GetRow(handle) is InvoiceDetail detail)
                {
                    if (IsProductOrService(detail.ItemType)) return handle;
                    if (!IsAdjustment(detail.ItemType)) break;
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks down from the anchor while rows are adjustments. If the next row is not an
        /// adjustment, the anchor itself is returned.
        /// </summary>
        private int FindLastAdjustmentHandle(GridView view, int anchorHandle)
        {
            int lastHandle = anchorHandle;
            for (int handle = anchorHandle + 1; handle < view.RowCount; handle++)
            {
                if (view.GetRow(handle) is InvoiceDetail detail)
                {
                    if (!IsAdjustment(detail.ItemType)) break;
                    lastHandle = handle;
                }
            }
            return lastHandle;
        }

        /// <summary>
        /// These keys identify the numbering series. Any unlisted type falls back to "INVOICE".
        /// </summary>
        private static string GetInvoiceDocumentKey(InvoiceType invoiceType)
        {
            switch (invoiceType)
            {
                case InvoiceType.Satis: return "INVOICE_SATIS";
                case InvoiceType.SatisIade: return "INVOICE_SATIS_IADE";
                case InvoiceType.Alis: return "INVOICE_ALIS";
                case InvoiceType.AlisIade: return "INVOICE_ALIS_IADE";
                default: return "INVOICE";
            }
        }

        /// <summary>
        /// Any unlisted invoice type maps to DocumentType.Satis.
        /// </summary>
        private static DocumentType ToDocumentType(InvoiceType invoiceType)
        {
            switch (invoiceType)
            {
                case InvoiceType.Satis: return DocumentType.Satis;
                case InvoiceType.SatisIade: return DocumentType.SatisIade;
                case InvoiceType.Alis: return DocumentType.Alis;
                case InvoiceType.AlisIade: return DocumentType.AlisIade;
                default: return DocumentType.Satis;
            }
        }

        /// <summary>
        /// Requests the next number from a company-wide "GLOBAL" sequence that resets yearly. If
        /// anything throws, the error is traced and a number is built from the waybill year plus
        /// the current clock time. That fallback does not come from the sequence, so two fallbacks
        /// in the same second give the same text.
        /// </summary>
        private string GenerateWaybillNumber(DateTime waybillDate)
        {
            try
            {
                return new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(MainForm.ConnectionString, new WelroRex.Core.Numbering.DocumentNumberRequest { DocumentKey = "WAYBILL", CompanyId = MainForm.ActiveCompanyId, ScopeKey = "GLOBAL", DocumentDate = waybillDate, ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly, DefaultTemplate = "IRS-{YYYY}-{SEQ:6}", StartNumber = 1, Step = 1 }).Number;
            }
            catch (Exception ex) { System.Diagnostics.Trace.TraceError(ex.ToString()); return string.Format("IRS-{0:yyyy}-{1:HHmmss}", waybillDate, DateTime.Now); }
        }

        /// <summary>
        /// Saves the header first and then saves the lines and general items in a second pass, all
        /// on the caller's context. It returns the generated waybill ID. The waybill is created
        /// directly as Delivered, and its dates all equal the invoice date.
        /// </summary>
        private int CreateWaybillFromInvoice(SuiteDbContext context, Invoice invoice, List<InvoiceDetail> validDetails)
        {
            var waybill = new Waybill
            {
                WaybillNumber = GenerateWaybillNumber(invoice.InvoiceDate),
                WaybillDate = invoice.InvoiceDate,
                ShipmentDate = invoice.InvoiceDate,
                DocumentType = ToDocumentType(invoice.InvoiceType),
                FirmId = invoice.FirmId,
                CompanyId = invoice.CompanyId,
                WarehouseId = invoice.WarehouseId,
                Currency = invoice.Currency,
                ShippingAddress = string.Empty,
                Description = string.Format(LanguageManager.T("Form.Invoice.AutoWaybillDescription"), invoice.InvoiceNumber),
                Status = WaybillStatus.Delivered,
                SourceOrderId = null,
                CreateDate = DateTime.Now,
                CreatedBy = Environment.UserName
            };

            context.waybills.Add(waybill);
            // This save is needed so that waybill.ID holds its generated key before the child rows
            // reference it.
            context.SaveChanges();

            // Waybill lines are numbered from 1 in validDetails order, independent of the
            // invoice's own LineNr values. A Unit of zero or less is stored as null.
            int lineNr = 1;
            foreach (var detail in validDetails)
            {
                context.waybillDetails.Add(new WaybillDetail
                {
                    WaybillId = waybill.ID,
                    LineNr = lineNr++,
                    ItemType = detail.ItemType,
                    ProductId = detail.ProductId,
                    ServiceId = detail.ServiceId,
                    Quantity = detail.Quantity,
                    Unit = detail.Unit.HasValue && detail.Unit.Value > 0 ? detail.Unit.Value : (int?)null,
                    UnitPrice = detail.UnitPrice,
                    VatRate = detail.VatRate,
                    Description = detail.Description,
                    SourceOrderDetailId = null
                });
            }

            // General items are sorted by comparing Type against the localized captions. An item
            // whose Type matches neither caption is not copied. A match also depends on the active
            // language producing the same caption text as when the item was added.
            foreach (var item in expensesDiscountsList)
            {
                if (item.Type == LanguageManager.T("Form.Invoice.Expense"))
                {
                    context.waybillGeneralExpenses.Add(new WaybillGeneralExpense
                    {
                        WaybillId = waybill.ID,
                        Description = item.Description,
                        ExpenseAmount = item.Amount
                    });
                }
                else if (item.Type == LanguageManager.T("Form.Invoice.Discount"))
                {
                    context.waybillGeneralDiscounts.Add(new WaybillGeneralDiscount
                    {
                        WaybillId = waybill.ID,
                        Description = item.Description,
                        DiscountAmount = item.Amount
                    });
                }
            }

            // A single save persists all lines, expenses and discounts added above.
            context.SaveChanges();
            return waybill.ID;
        }

        /// <summary>
        /// A null product is ignored, and a later call for the same ID overwrites the cached type.
        /// </summary>
        private void CacheProductTrackingType(Product product)
        {
            if (product != null)
                _productTrackingCache[product.ID] = product.TrackingType;
        }

        /// <summary>
        /// Adds the unbound serial/lot column with a plus button at visible index 12. It also wires
        /// the two handlers that fill the cell text and disable the editor on untracked rows.
        /// </summary>
        private void AddSerialLotColumn(GridView gridView)
        {
            var repoButton = new RepositoryItemButtonEdit();
            repoButton.TextEditStyle = TextEditStyles.Standard;
            repoButton.Buttons[0].Kind = ButtonPredefines.Plus;
            repoButton.Buttons[0].ToolTip = LanguageManager.T("Form.SerialLotPicker.SelectTitle");
            repoButton.ButtonClick += RepoSerialLot_ButtonClick_Invoice;
            gridControlDetails.RepositoryItems.Add(repoButton);

            // "SerialLotInfo" must match the field-name checks in both handlers below.
            var col = gridView.Columns.AddField("SerialLotInfo");
            col.Caption = LanguageManager.T("Form.SerialLotPicker.ColumnTitle");
            col.VisibleIndex = 12;
            col.Width = 130;
            col.UnboundType = DevExpress.Data.UnboundColumnType.String;
            col.ColumnEdit = repoButton;

            gridView.CustomUnboundColumnData += GridView_SerialLotUnboundData;
            gridView.CustomRowCellEdit += GridView_SerialLotCustomRowCellEdit;
        }

        /// <summary>
        /// Only reads are handled; values typed into the cell are not stored. Rows without a
        /// product, or whose product is uncached or untracked, show an empty cell. The serial count
        /// adds selected IDs and new numbers, so 2 selected plus 1 new shows 3. The lot count is
        /// the number of lot entries, not their total quantity.
        /// </summary>
        private void GridView_SerialLotUnboundData(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDataEventArgs e)
        {
            if (e.Column.FieldName != "SerialLotInfo") return;
            if (!e.IsGetData) return;

            var detail = e.Row as InvoiceDetail;
            if (detail == null || !detail.ProductId.HasValue) { e.Value = ""; return; }

            ProductTrackingType trackingType;
            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out trackingType) || trackingType == ProductTrackingType.None)
            { e.Value = ""; return; }

            InvoiceSerialLotPickerData data;
            if (_invoiceSerialLotData.TryGetValue(detail.LineNr, out data))
            {
                if (trackingType == ProductTrackingType.Serial)
                    e.Value = string.Format(LanguageManager.T("Form.SerialLotPicker.SerialSelectedFormat"), data.SelectedSerialIds.Count + data.NewSerialNumbers.Count);
                else
                    e.Value = string.Format(LanguageManager.T("Form.SerialLotPicker.LotSelectedFormat"), data.LotSelections.Count);
            }
            else
                e.Value = LanguageManager.T("Form.SerialLotPicker.NotSelected");
        }

        /// <summary>
        /// Rows without a tracked product get a read-only text editor, so no picker button appears
        /// there. Tracked rows keep the button editor assigned to the column.
        /// </summary>
        private void GridView_SerialLotCustomRowCellEdit(object sender, DevExpress.XtraGrid.Views.Grid.CustomRowCellEditEventArgs e)
        {
            if (e.Column.FieldName != "SerialLotInfo") return;

            var detail = (sender as GridView)?.GetRow(e.RowHandle) as InvoiceDetail;
            if (detail == null || !detail.ProductId.HasValue)
            {
                e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
                return;
            }

            ProductTrackingType trackingType;
            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out trackingType) || trackingType == ProductTrackingType.None)
                e.RepositoryItem = new RepositoryItemTextEdit { ReadOnly = true };
        }

        /// <summary>
        /// Opens the picker for the focused row only when it has a cached tracked product. A
        /// positive quantity is required first, because that quantity is passed to the dialog.
        /// </summary>
        private void RepoSerialLot_ButtonClick_Invoice(object sender, ButtonPressedEventArgs e)
        {
            var gridView = gridControlDetails.MainView as GridView;
            if (gridView == null) return;

            var detail = gridView.GetFocusedRow() as InvoiceDetail;
            if (detail == null || !detail.ProductId.HasValue) return;

            ProductTrackingType trackingType;
            if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out trackingType) || trackingType == ProductTrackingType.None)
                return;

            if (detail.Quantity <= 0)
            {
                XtraMessageBox.Show(LanguageManager.T("Form.SerialLotPicker.EnterQuantityFirst"),
                    LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string productName = "";
            ProductDisplayInfo info;
            if (_productDisplayCache.TryGetValue(detail.ProductId.Value, out info))
                productName = info.Name;

            // Incoming versus outgoing is taken from the invoice type currently selected in the
            // combo, not from the saved invoice.
            bool isIncoming = IsIncomingInvoice();

            // Earlier serial IDs and lot picks are passed in to preselect them. Both stay null
            // when this line has no stored entry.
            List<int> existingSerials = null;
            List<(int LotId, decimal Qty)> existingLots = null;
            InvoiceSerialLotPickerData existing;
            if (_invoiceSerialLotData.TryGetValue(detail.LineNr, out existing))
            {
                existingSerials = existing.SelectedSerialIds;
                existingLots = existing.LotSelections;
            }

            using (var dlg = new SerialLotPickerForm(
                detail.ProductId.Value, productName,
                trackingType, detail.Quantity,
                isIncoming, _selectedWarehouseId,
                existingSerials, existingLots))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    // OK replaces the whole entry for this line number. Cancel leaves any earlier
                    // pick untouched.
                    _invoiceSerialLotData[detail.LineNr] = new InvoiceSerialLotPickerData
                    {
                        SelectedSerialIds = dlg.SelectedSerialIds,
                        NewSerialNumbers = dlg.NewSerialNumbers,
                        LotSelections = dlg.SelectedLots.Select(l => (l.LotId, l.Quantity)).ToList()
                    };
                    // Refreshing the row makes the unbound column recompute its count text.
                    gridView.RefreshRow(gridView.FocusedRowHandle);
                }
            }
        }

        /// <summary>
        /// The combo position plus one is cast to InvoiceType. Example: index 0 gives the enum
        /// value 1, so the combo order must match the enum values.
        /// </summary>
        private bool IsIncomingInvoice()
        {
            var invType = (InvoiceType)(cmbInvoiceType.SelectedIndex + 1);
            return invType.IsStockIn();
        }

        /// <summary>
        /// Details must already carry database IDs, because detail.ID links each movement. Lines
        /// without a product, without a cached tracked type, or without a stored pick are skipped.
        /// </summary>
        private void SaveInvoiceSerialLotMovements(SuiteDbContext context, List<InvoiceDetail> savedDetails, int? warehouseId)
        {
            bool isIncoming = IsIncomingInvoice();
            foreach (var detail in savedDetails)
            {
                if (!detail.ProductId.HasValue) continue;
                ProductTrackingType trackingType;
                if (!_productTrackingCache.TryGetValue(detail.ProductId.Value, out trackingType) || trackingType == ProductTrackingType.None) continue;

                InvoiceSerialLotPickerData data;
                if (!_invoiceSerialLotData.TryGetValue(detail.LineNr, out data)) continue;

                StockHelper.SaveSerialLotMovementsForInvoice(context, detail.ID, detail.ProductId.Value, warehouseId,
                    isIncoming, data.SelectedSerialIds, data.NewSerialNumbers, data.LotSelections);
            }
        }

        /// <summary>
        /// Removes stored movements for every old detail by its ID, whether or not the product is
        /// tracked.
        /// </summary>
        private void DeleteInvoiceSerialLotMovements(SuiteDbContext context, List<InvoiceDetail> oldDetails)
        {
            foreach (var detail in oldDetails)
                StockHelper.DeleteSerialLotMovements(context, null, null, detail.ID);
        }

        /// <summary>
        /// Rebuilds picks from stored movement rows for saved details only, since rows with ID 0
        /// are skipped. A movement with a serial ID counts as a serial. Otherwise, a movement with
        /// a lot ID is added as a lot pick with its movement quantity. Loaded entries never contain
        /// NewSerialNumbers, because stored serials come back as IDs.
        /// </summary>
        private async Task LoadExistingSerialLotDataAsync(List<InvoiceDetail> details, SuiteDbContext context)
        {
            var detailIds = details.Where(d => d.ID > 0).Select(d => d.ID).ToList();
            if (detailIds.Count == 0) return;

            var movements = await context.stockMovementSerials
                .Where(m => m.InvoiceDetailId.HasValue && detailIds.Contains(m.InvoiceDetailId.Value))
                .ToListAsync();
            if (movements.Count == 0) return;

            foreach (var group in movements.GroupBy(m => m.InvoiceDetailId.Value))
            {
                // Movements whose detail is not in the list are ignored.
                var detail = details.FirstOrDefault(d => d.ID == group.Key);
                if (detail == null) continue;

                var data = new InvoiceSerialLotPickerData();
                foreach (var mov in group)
                {
                    if (mov.SerialNumberId.HasValue)
                        data.SelectedSerialIds.Add(mov.SerialNumberId.Value);
                    else if (mov.LotId.HasValue)
                        data.LotSelections.Add((mov.LotId.Value, mov.Quantity));
                }

                // A line gets an entry only if at least one serial or lot was found. Movements
                // with neither are dropped.
                if (data.SelectedSerialIds.Count > 0 || data.LotSelections.Count > 0)
                    _invoiceSerialLotData[detail.LineNr] = data;
            }
        }

        /// <summary>
        /// Disposes the designer's component container when disposing, then lets the base form
        /// release its own resources.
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
