/*
 * Runs the checkout side of the POS cashier form, from the complete-sale key through payment to
 * saving the sale. BtnCompleteSale_Click checks the cart and warehouse, then opens an overlay
 * where only one panel is visible at a time: method choice, cash or card. Cash and card
 * confirmation, and the F3 open-account key, all call CompleteSaleWithPayment. That method writes
 * the waybill, the invoice, their lines and an optional cash-box or bank movement in one
 * ReadCommitted transaction, then shows a receipt and clears the cart. OnKeyDown sends each key to
 * a different action depending on which panel is visible, and the favorites region fills a fixed
 * array of express-button slots from the database.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Controls.Lookup;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    public partial class POSCashierForm : XtraForm
    {
        // --- Satış Tamamla / Ödeme ---

        private void BtnCompleteSale_Click(object sender, EventArgs e)
        {
            // With an empty cart no payment overlay opens, and focus goes back to the barcode box
            // so scanning can go on.
            if (_cartItems.Count == 0)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.POS.CartEmpty"));
                FocusBarcode();
                return;
            }

            // The waybill and invoice written later both store _selectedWarehouseId, so it must
            // have a value before payment starts.
            if (!_selectedWarehouseId.HasValue)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.POS.SelectWarehouseRequired"));
                return;
            }

            ShowPaymentPanel();
        }

        // --- Ödeme Paneli Yönetimi ---

        private void ShowPaymentPanel()
        {
            // Toplam tutarı büyük göster
            lblPaymentAmount.Text = _grandTotal.ToString("N2") + " TL";

            // Ödeme yöntemi panelini göster, diğerlerini gizle
            SwitchPaymentPanel(PaymentPanel.Method);

            // Overlay göster
            panelPaymentOverlay.Visible = true;
            // BringToFront puts the overlay above the cart grid and the other controls of the
            // form.
            panelPaymentOverlay.BringToFront();

            // Paneli ortala
            CenterActivePaymentPanel();

            // Nakit butonuna odaklan (F1 kısayolu hazır)
            btnPayCash.Focus();
        }

        /// <summary>
        /// Only hides the overlay; the cash and card panels keep their state until ShowPaymentPanel
        /// switches back to the method panel next time.
        /// </summary>
        private void HidePaymentPanel()
        {
            panelPaymentOverlay.Visible = false;
            FocusBarcode();
        }

        /// <summary>
        /// Each flag compares against the same argument, so exactly one of the three panels is left
        /// visible. Re-centering follows because the panels can differ in size.
        /// </summary>
        private void SwitchPaymentPanel(PaymentPanel panel)
        {
            panelPaymentBox.Visible = panel == PaymentPanel.Method;
            panelCashPayment.Visible = panel == PaymentPanel.Cash;
            panelCardPayment.Visible = panel == PaymentPanel.Card;

            CenterActivePaymentPanel();
        }

        /// <summary>
        /// Returns early while the overlay is hidden. In ShowPaymentPanel, SwitchPaymentPanel runs
        /// before the overlay is made visible, so that first call does nothing and the explicit
        /// second call does the centering.
        /// </summary>
        private void CenterActivePaymentPanel()
        {
            if (!panelPaymentOverlay.Visible)
                return;

            PanelControl activePanel = null;
            if (panelPaymentBox.Visible)
                activePanel = panelPaymentBox;
            else if (panelCashPayment.Visible)
                activePanel = panelCashPayment;
            else if (panelCardPayment.Visible)
                activePanel = panelCardPayment;

            if (activePanel != null)
            {
                // Example: with an overlay 1000 wide and a panel 400 wide, x = 300. If the panel
                // is wider than the overlay, say 400 in 300, x = -50 and Math.Max clamps it to 0,
                // so the top-left corner stays visible.
                int x = (panelPaymentOverlay.ClientSize.Width - activePanel.Width) / 2;
                int y = (panelPaymentOverlay.ClientSize.Height - activePanel.Height) / 2;
                activePanel.Location = new Point(Math.Max(0, x), Math.Max(0, y));
            }
        }

        // --- Nakit Ödeme ---

        private void ShowCashPaymentPanel()
        {
            // Each visit starts clean: no received amount, a grey zero change and a disabled
            // confirm button until CalculateChange finds enough money.
            lblCashTotal.Text = _grandTotal.ToString("N2") + " TL";
            txtReceivedAmount.EditValue = null;
            lblChangeAmount.Text = "0,00 TL";
            lblChangeAmount.Appearance.ForeColor = Color.Gray;
            btnConfirmCash.Enabled = false;

            SwitchPaymentPanel(PaymentPanel.Cash);
            txtReceivedAmount.Focus();
        }

        /// <summary>
        /// Writes the amount straight into the editor and returns focus to it, so the cashier can
        /// confirm with Enter. OnKeyDown accepts Enter only while btnConfirmCash is enabled.
        /// </summary>
        private void SetReceivedAmount(decimal amount)
        {
            txtReceivedAmount.EditValue = amount;
            txtReceivedAmount.Focus();
        }

        /// <summary>
        /// The received amount is stored in _receivedAmount, which the receipt in
        /// CompleteSaleWithPayment reads later. The editor value is turned into text and parsed
        /// with the current culture, and a failed parse leaves 0.
        /// </summary>
        private void CalculateChange()
        {
            decimal receivedAmount = 0;
            if (txtReceivedAmount.EditValue != null)
            {
                decimal.TryParse(txtReceivedAmount.EditValue.ToString(), out receivedAmount);
            }
            _receivedAmount = receivedAmount;

            // Example: total 87.50 and received 100 give change 12.50; received 80 gives -7.50,
            // which takes the insufficient branch.
            decimal change = receivedAmount - _grandTotal;

            // A zero, negative or unparseable amount shows grey zero change and keeps confirmation
            // disabled.
            if (receivedAmount <= 0)
            {
                lblChangeAmount.Text = "0,00 TL";
                lblChangeAmount.Appearance.ForeColor = Color.Gray;
                btnConfirmCash.Enabled = false;
            }
            else if (change < 0)
            {
                // Not enough money: the localized insufficient-amount text is shown in red, and
                // confirmation stays off.
                lblChangeAmount.Text = LanguageManager.T("Form.POS.InsufficientAmount");
                lblChangeAmount.Appearance.ForeColor = Color.FromArgb(220, 53, 69);
                btnConfirmCash.Enabled = false;
            }
            else
            {
                // Confirmation is enabled only here, when received is at least the total. Exact
                // payment shows 0,00 in green; any change to hand back is shown in red.
                lblChangeAmount.Text = change.ToString("N2") + " TL";
                lblChangeAmount.Appearance.ForeColor = change > 0
                    ? Color.FromArgb(220, 53, 69)
                    : Color.FromArgb(0, 128, 0);
                btnConfirmCash.Enabled = true;
            }
        }

        // --- Kredi Kartı Ödeme ---

        private void ShowCardPaymentPanel()
        {
            // Clearing _selectedBankId means a bank from an earlier attempt is never reused; only
            // ConfirmCardPayment sets it again.
            lblCardTotal.Text = _grandTotal.ToString("N2") + " TL";
            _selectedBankId = null;

            LoadBankLookup();
            SwitchPaymentPanel(PaymentPanel.Card);

            // F2 kısayolu hazır
            lookUpBank.Focus();
        }

        /// <summary>
        /// Load errors only show a message; the lookup then keeps whatever data source it had
        /// before.
        /// </summary>
        private void LoadBankLookup()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Takes only active banks of the active company and shows each as "BankName -
                    // BranchName (AccountNumber)", sorted by that text.
                    var banks = context.banks
                        .Where(b => b.Status && b.CompanyId == MainForm.ActiveCompanyId)
                        .Select(b => new
                        {
                            b.ID,
                            DisplayName = b.BankName + " - " + b.BranchName + " (" + b.AccountNumber + ")"
                        })
                        .OrderBy(b => b.DisplayName)
                        .ToList();

                    lookUpBank.Properties.DataSource = banks;
                    lookUpBank.Properties.ValueMember = "ID";
                    lookUpBank.Properties.DisplayMember = "DisplayName";
                    // Clearing the columns first stops a repeat visit to the card panel from
                    // adding the same column again.
                    lookUpBank.Properties.Columns.Clear();
                    lookUpBank.Properties.Columns.Add(new LookUpColumnInfo(
                        "DisplayName", LanguageManager.T("Form.POS.SelectBank")));
                    // A null EditValue forces the cashier to pick a bank on every card payment.
                    lookUpBank.EditValue = null;
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(ex.Message);
            }
        }

        private void ConfirmCardPayment()
        {
            // Both null and DBNull count as "no bank chosen", and the sale does not start.
            if (lookUpBank.EditValue == null || lookUpBank.EditValue == DBNull.Value)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.POS.BankRequired"));
                lookUpBank.Focus();
                return;
            }

            // The value is the ID member of the anonymous rows bound in LoadBankLookup.
            _selectedBankId = Convert.ToInt32(lookUpBank.EditValue);
            CompleteSaleWithPayment(PaymentMethod.KrediKarti);
        }

        // --- Satış Kaydetme ---

        private void CompleteSaleWithPayment(PaymentMethod method)
        {
            // Re-entry guard: a second trigger, such as a repeated Enter, is ignored while a save
            // is running. The finally block resets it, including after the open-account early
            // return.
            if (_isProcessing) return;
            _isProcessing = true;

            try
            {
                // Açık hesap için firma seçimi zorunlu
                if (method == PaymentMethod.AcikHesap && !_selectedFirmId.HasValue)
                {
                    // An open-account sale without a firm stops here, before any database work;
                    // the finally block still clears _isProcessing.
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.POS.CreditRequiresFirm"));
                    return;
                }

                // Every insert below goes through this one context and transaction, so an
                // exception at any step rolls back all of them.
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    using (var transaction = context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            // 1. İrsaliye oluştur (eşzamanlılık korumalı)
                            string waybillNumber = DocumentNumberator.GetNextNumber(
                                MainForm.ConnectionString, "POS-IRS", DateTime.Now, "IRS", 6, "-", true);

                            // The waybill is stored with status ConvertedToInvoice because the
                            // invoice for it is created below in the same transaction.
                            var waybill = new Waybill
                            {
                                WaybillNumber = waybillNumber,
                                WaybillDate = DateTime.Now,
                                ShipmentDate = DateTime.Now,
                                DocumentType = DocumentType.Satis,
                                FirmId = this._selectedFirmId,
                                CompanyId = MainForm.ActiveCompanyId,
                                WarehouseId = this._selectedWarehouseId,
                                Description = LanguageManager.T("Form.POS.POSSaleDescription") + " - " + GetPaymentDescription(method),
                                Status = WaybillStatus.ConvertedToInvoice,
                                CreateDate = DateTime.Now,
                                CreatedBy = MainForm.ActiveUserName ?? Environment.UserName
                            };
                            context.waybills.Add(waybill);
                            // Saving here generates waybill.ID, which every detail row below needs
                            // as its WaybillId.
                            context.SaveChanges();

                            // İrsaliye kalemleri
                            foreach (var item in _cartItems)
                            {
                                // Every cart line is saved with ItemType 1, and a UnitId of 0 or
                                // less is stored as a null unit.
                                var detail = new WaybillDetail
                                {
                                    WaybillId = waybill.ID,
                                    LineNr = item.LineNr,
                                    ItemType = 1,
                                    ProductId = item.ProductId,
                                    Quantity = item.Quantity,
                                    Unit = item.UnitId > 0 ? (int?)item.UnitId : null,
                                    UnitPrice = item.UnitPrice,
                                    VatRate = item.VatRate,
                                    Description = item.ProductCode + " - " + item.ProductName,
                                    VariantId = item.VariantId
                                };
                                context.waybillDetails.Add(detail);
                            }
                            context.SaveChanges(); // IrsaliyeDetay ID'leri oluşsun

                            // İrsaliye kalemlerini LineNr sırasıyla çek (cart ile aynı sıra)
                            var savedDetails = context.waybillDetails
                                .Where(d => d.WaybillId == waybill.ID)
                                .OrderBy(d => d.LineNr)
                                .ToList();

                            // 2. Fatura oluştur (eşzamanlılık korumalı)
                            string invoiceNumber = DocumentNumberator.GetNextNumber(
                                MainForm.ConnectionString, "POS-FAT", DateTime.Now, "POS", 6, "-", true);

                            // SourceWaybillId links the invoice to the waybill just saved, and its
                            // description repeats the waybill number.
                            var invoice = new Invoice
                            {
                                InvoiceNumber = invoiceNumber,
                                InvoiceDate = DateTime.Now,
                                InvoiceType = InvoiceType.Satis,
                                FirmId = this._selectedFirmId,
                                CompanyId = MainForm.ActiveCompanyId,
                                WarehouseId = this._selectedWarehouseId,
                                SourceWaybillId = waybill.ID,
                                Description = LanguageManager.T("Form.POS.POSSaleDescription") + " - " + GetPaymentDescription(method) + " - " + LanguageManager.T("Form.POS.WaybillLabel") + ": " + waybillNumber,
                                Status = true,
                                CreateDate = DateTime.Now,
                                CreatedBy = MainForm.ActiveUserName ?? Environment.UserName
                            };
                            context.invoices.Add(invoice);
                            // The invoice ID must exist before the detail rows below can point to
                            // it.
                            context.SaveChanges(); // Fatura ID oluşsun

                            // Fatura kalemleri — SourceWaybillDetailId ile bire bir eşleme
                            for (int i = 0; i < _cartItems.Count; i++)
                            {
                                var item = _cartItems[i];
                                // The i-th cart line is linked to the i-th saved waybill line; if
                                // fewer waybill lines came back, the link is left null.
                                int? waybillDetailId = (i < savedDetails.Count) ? (int?)savedDetails[i].ID : null;

                                var invDetail = new InvoiceDetail
                                {
                                    InvoiceId = invoice.ID,
                                    LineNr = item.LineNr,
                                    ItemType = 1,
                                    ProductId = item.ProductId,
                                    Quantity = item.Quantity,
                                    Unit = item.UnitId > 0 ? (int?)item.UnitId : null,
                                    UnitPrice = item.UnitPrice,
                                    VatRate = item.VatRate,
                                    Description = item.ProductCode + " - " + item.ProductName,
                                    VariantId = item.VariantId,
                                    SourceWaybillDetailId = waybillDetailId
                                };
                                context.invoiceDetails.Add(invDetail);
                            }
                            context.SaveChanges();

                            // 3. Ödeme hareketi oluştur (duruma göre)
                            if (method == PaymentMethod.Nakit)
                            {
                                // If no cash box is found, no cash movement is written, but the
                                // waybill and invoice are still committed.
                                int? kasaId = GetDefaultKasaId(context);
                                if (kasaId.HasValue)
                                {
                                    var movement = new CashBoxMovement
                                    {
                                        KasaId = kasaId.Value,
                                        MovementDate = DateTime.Now,
                                        MovementType = 1, // Giris (tahsilat)
                                        Amount = _grandTotal,
                                        FirmId = this._selectedFirmId,
                                        Description = LanguageManager.T("Form.POS.POSSaleCollectionDescription") + " - " + LanguageManager.T("Form.POS.InvoiceLabel") + ": " + invoiceNumber,
                                        CreateDate = DateTime.Now,
                                        CreatedBy = MainForm.ActiveUserName ?? Environment.UserName
                                    };
                                    context.cashBoxMovements.Add(movement);
                                    context.SaveChanges();
                                }
                            }
                            else if (method == PaymentMethod.KrediKarti && _selectedBankId.HasValue)
                            {
                                var movement = new BankMovement
                                {
                                    BankId = _selectedBankId.Value,
                                    CompanyId = MainForm.ActiveCompanyId ?? 0,
                                    MovementDate = DateTime.Now,
                                    MovementType = 1, // Giris
                                    SlipType = 0,
                                    SlipNumber = GenerateBankSlipNumber(DateTime.Now),
                                    Amount = _grandTotal,
                                    FirmId = this._selectedFirmId,
                                    Description = LanguageManager.T("Form.POS.POSSaleCardDescription") + " - " + LanguageManager.T("Form.POS.InvoiceLabel") + ": " + invoiceNumber,
                                    CreateDate = DateTime.Now,
                                    CreatedBy = MainForm.ActiveUserName ?? Environment.UserName
                                };
                                context.bankMovements.Add(movement);
                                context.SaveChanges();
                            }
                            // AcikHesap: Sadece fatura kalir

                            // 4. Transaction commit
                            transaction.Commit();

                            // 5. UI güncelleme
                            HidePaymentPanel();
                            // The receipt is built only after Commit, from the document numbers
                            // made in this run.
                            string paymentDesc = GetPaymentDescription(method);
                            string receiptMessage = LanguageManager.T("Form.POS.SaleSuccess") + "\n\n" +
                                         LanguageManager.T("Form.POS.InvoiceLabel") + ": " + invoiceNumber + "\n" +
                                         LanguageManager.T("Form.POS.WaybillLabel") + ": " + waybillNumber + "\n" +
                                         LanguageManager.T("Form.POS.PaymentLabel") + ": " + paymentDesc + "\n" +
                                         string.Format("{0}: {1:N2} TL", LanguageManager.T("Form.POS.TotalLabel"), _grandTotal);

                            // Received and change lines appear only for cash with a recorded
                            // amount. Example: total 87.50 and received 100 add "100.00" and
                            // "12.50"; an exact payment adds no change line.
                            if (method == PaymentMethod.Nakit && _receivedAmount > 0)
                            {
                                decimal change = _receivedAmount - _grandTotal;
                                receiptMessage += string.Format("\n{0} {1:N2} TL", LanguageManager.T("Form.POS.ReceivedAmount"), _receivedAmount);
                                if (change > 0)
                                    receiptMessage += string.Format("\n{0} {1:N2} TL", LanguageManager.T("Form.POS.ChangeAmount"), change);
                            }

                            // After the success message, ClearCart resets the cart and the firm
                            // selection for the next customer.
                            BravatixMessageBox.ShowSuccess(receiptMessage);
                            ClearCart();
                            FocusBarcode();
                        }
                        catch (Exception saleEx)
                        {
                            // Rolls back all writes, then rethrows with a localized prefix and the
                            // original exception kept as InnerException.
                            transaction.Rollback();
                            throw new Exception(LanguageManager.T("Form.POS.SaleError") + ": " + saleEx.Message, saleEx);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // For a wrapped sale error, the original message appears twice: once inside the
                // prefixed text and once after the detail label from InnerException.
                string errorMsg = ex.Message;
                if (ex.InnerException != null)
                    errorMsg += "\n\n" + LanguageManager.T("Common.Detail") + ": " + ex.InnerException.Message;
                BravatixMessageBox.ShowError(errorMsg);
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// _selectedKasaId wins when it has a value. Otherwise the active cash box of the active
        /// company with the lowest ID is used, and null comes back when there is none.
        /// </summary>
        private int? GetDefaultKasaId(SuiteDbContext context)
        {
            if (_selectedKasaId.HasValue) return _selectedKasaId;
            var kasa = context.cashBoxes
                .Where(k => k.Status && k.CompanyId == MainForm.ActiveCompanyId)
                .OrderBy(k => k.ID)
                .FirstOrDefault();
            return kasa?.ID;
        }

        // --- Sepeti Temizle / İptal ---

        private void BtnCancelSale_Click(object sender, EventArgs e)
        {
            // With items in the cart this confirms and clears it; with an empty cart the same key
            // asks to close the form.
            if (_cartItems.Count > 0)
            {
                if (BravatixMessageBox.AskQuestion(LanguageManager.T("Form.POS.CancelCartConfirm")))
                {
                    ClearCart();
                }
            }
            else
            {
                // Sepet bosken ESC formu kapatir
                if (BravatixMessageBox.AskQuestion(LanguageManager.T("Form.POS.CloseFormConfirm")))
                {
                    this.Close();
                }
            }
            // Focus goes back to the barcode box whether the question was accepted or not.
            FocusBarcode();
        }

        private void BtnNewSale_Click(object sender, EventArgs e)
        {
            // Only a cart with items asks for confirmation; declining keeps the cart and returns
            // to scanning.
            if (_cartItems.Count > 0)
            {
                if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Form.POS.NewSaleConfirm")))
                {
                    FocusBarcode();
                    return;
                }
            }
            ClearCart();
            FocusBarcode();
        }

        // --- Yardımcı Metodlar ---

        private void ClearCart()
        {
            // Besides the lines, this clears the chosen firm in both firm lookups and the stock
            // info grid, then runs RecalculateTotals on the empty cart.
            _cartItems.Clear();
            _selectedFirmId = null;
            lookUpFirmCode.SelectedId = null;
            lookUpFirmName.SelectedId = null;
            gridStockInfo.DataSource = null;
            RecalculateTotals();
            // Tarihi güncelle
            lblDate.Text = DateTime.Now.ToString("dd.MM.yyyy HH:mm");
        }

        /// <summary>
        /// Gives LineNr values 1..n in list order, the ordering the invoice-to-waybill line pairing
        /// relies on.
        /// </summary>
        private void RenumberCart()
        {
            for (int i = 0; i < _cartItems.Count; i++)
            {
                _cartItems[i].LineNr = i + 1;
            }
            gridViewCart.RefreshData();
        }

        private void FocusBarcode()
        {
            // SelectAll makes the next scan replace the old text instead of adding to it.
            txtBarcode.Focus();
            txtBarcode.SelectAll();
        }

        // --- Kısayol Tuşları ---

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base handler runs first, then the key is handled by the overlay state below.
            base.OnKeyDown(e);

            // Ödeme paneli açıkken tuşlar farklı davranır
            if (panelPaymentOverlay.Visible)
            {
                // Nakit ödeme paneli
                if (panelCashPayment.Visible)
                {
                    // On the cash panel, Enter completes the sale only while confirmation is
                    // enabled; Escape goes back to the method panel.
                    switch (e.KeyCode)
                    {
                        case Keys.Return:
                            if (btnConfirmCash.Enabled)
                            {
                                CompleteSaleWithPayment(PaymentMethod.Nakit);
                                e.Handled = true;
                            }
                            break;
                        case Keys.Escape:
                            SwitchPaymentPanel(PaymentPanel.Method);
                            btnPayCash.Focus();
                            e.Handled = true;
                            break;
                    }
                    // Returning here keeps the method-panel keys and the normal shortcuts from
                    // also acting on the same key.
                    return;
                }

                // Kredi kartı ödeme paneli
                if (panelCardPayment.Visible)
                {
                    // Enter always calls ConfirmCardPayment, which itself blocks the sale when no
                    // bank is chosen.
                    switch (e.KeyCode)
                    {
                        case Keys.Return:
                            ConfirmCardPayment();
                            e.Handled = true;
                            break;
                        case Keys.Escape:
                            SwitchPaymentPanel(PaymentPanel.Method);
                            btnPayCard.Focus();
                            e.Handled = true;
                            break;
                    }
                    return;
                }

                // Ödeme yöntemi paneli
                switch (e.KeyCode)
                {
                    case Keys.F1:
                        ShowCashPaymentPanel();
                        e.Handled = true;
                        break;
                    case Keys.F2:
                        ShowCardPaymentPanel();
                        e.Handled = true;
                        break;
                    case Keys.F3:
                        CompleteSaleWithPayment(PaymentMethod.AcikHesap);
                        e.Handled = true;
                        break;
                    case Keys.Escape:
                        HidePaymentPanel();
                        e.Handled = true;
                        break;
                }
                // While the overlay is visible, the normal shortcuts and the jump-to-barcode logic
                // below never run.
                return;
            }

            // Normal (ödeme paneli kapalı) kısayollar
            switch (e.KeyCode)
            {
                case Keys.F12:
                    BtnCompleteSale_Click(this, EventArgs.Empty);
                    e.Handled = true;
                    break;

                case Keys.F5:
                    OpenManualProductSearch();
                    e.Handled = true;
                    break;

                case Keys.F9:
                    BtnNewSale_Click(this, EventArgs.Empty);
                    e.Handled = true;
                    break;

                case Keys.Delete:
                    // Delete removes a cart line only when the barcode box has no focus and no
                    // grid cell is being edited, so Delete still edits text there.
                    if (!txtBarcode.Focused && !gridViewCart.IsEditing)
                    {
                        BtnRemoveItem_Click(this, EventArgs.Empty);
                        e.Handled = true;
                    }
                    break;

                case Keys.Escape:
                    BtnCancelSale_Click(this, EventArgs.Empty);
                    e.Handled = true;
                    break;
            }

            // Harf veya sayı tuşlarına basıldığında barkod alanına odaklan
            if (!e.Handled && !txtBarcode.Focused && !e.Control && !e.Alt
                && !gridViewCart.IsEditing && e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.Z)
            {
                txtBarcode.Focus();
            }
        }

        #region Hızlı Favori (Express Buttons)

        /// <summary>
        /// The order matters: the slot array must exist before LoadFavoritesFromDb writes into it
        /// by index, and the buttons are built from the loaded slots.
        /// </summary>
        private void InitializeFavorites()
        {
            _favoriteSlots = new FavoriteSlot[FavoriteSlotCount];
            for (int i = 0; i < FavoriteSlotCount; i++)
            {
                _favoriteSlots[i] = new FavoriteSlot { SlotIndex = i };
            }

            // DB'den favorileri yükle
            LoadFavoritesFromDb();

            // Favori butonlarını oluştur
            CreateFavoriteButtons();
        }

        /// <summary>
        /// Without an active company no favorites load, and all slots stay empty.
        /// </summary>
        private void LoadFavoritesFromDb()
        {
            if (!MainForm.ActiveCompanyId.HasValue) return;

            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(MainForm.ConnectionString))
                {
                    conn.Open();
                    using (var cmd = new System.Data.SqlClient.SqlCommand(@"
SELECT f.SlotIndex, f.ProductId, p.Code, p.Name
FROM Bravatix_POSFavorites f
INNER JOIN Bravatix_Products p ON p.ID = f.ProductId
WHERE f.CompanyId = @companyId
ORDER BY f.SlotIndex", conn))
                    {
                        // Favorites are filtered by company; each row joins the favorite slot to
                        // its product's code and name.
                        cmd.Parameters.AddWithValue("@companyId", MainForm.ActiveCompanyId.Value);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int slotIdx = reader.GetInt32(0);
                                // Slot indexes outside 0..FavoriteSlotCount-1 are skipped. A
                                // repeated index overwrites the earlier row, and a null code or
                                // name becomes an empty string.
                                if (slotIdx >= 0 && slotIdx < FavoriteSlotCount)
                                {
                                    _favoriteSlots[slotIdx].ProductId = reader.GetInt32(1);
                                    _favoriteSlots[slotIdx].ProductCode = reader.IsDBNull(2) ? "" : reader.GetString(2);
                                    _favoriteSlots[slotIdx].ProductName = reader.IsDBNull(3) ? "" : reader.GetString(3);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
