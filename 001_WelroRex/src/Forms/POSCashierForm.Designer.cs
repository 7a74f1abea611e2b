using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;

namespace WelroRex.Forms
{
    /// <summary>
    /// Kasa satış formunun kontrolleri: üstte depo/müşteri, solda sepet, sağda barkod, stok, toplamlar,
    /// işlem butonları ve favoriler; ödeme paneli (yöntem, nakit, kart) formun üzerini kaplar.
    /// </summary>
    public partial class POSCashierForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panelHeader = new PanelControl();
            this.lblFormTitle = new LabelControl();
            this.lblWarehouse = new LabelControl();
            this.lookUpWarehouse = new LookUpEdit();
            this.lblFirm = new LabelControl();
            this.lookUpFirmCode = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.lookUpFirmName = new WelroRex.Controls.Lookup.FirmLookupButtonEdit();
            this.lblDate = new LabelControl();
            this.lblCashier = new LabelControl();
            this.panelRight = new PanelControl();
            this.panelBarcode = new PanelControl();
            this.txtBarcode = new TextEdit();
            this.lblBarcodeHint = new LabelControl();
            this.btnManualSearch = new SimpleButton();
            this.panelStockInfo = new PanelControl();
            this.lblStockTitle = new LabelControl();
            this.gridStockInfo = new DevExpress.XtraGrid.GridControl();
            this.gridViewStockInfo = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelTotals = new PanelControl();
            this.lblSubTotalCaption = new LabelControl();
            this.lblSubTotal = new LabelControl();
            this.lblVatCaption = new LabelControl();
            this.lblVatTotal = new LabelControl();
            this.lblGrandTotalCaption = new LabelControl();
            this.lblGrandTotal = new LabelControl();
            this.panelActions = new PanelControl();
            this.btnCompleteSale = new SimpleButton();
            this.btnRemoveItem = new SimpleButton();
            this.btnCancelSale = new SimpleButton();
            this.btnNewSale = new SimpleButton();
            this.panelFavorites = new PanelControl();
            this.lblFavoritesTitle = new LabelControl();
            this.flowFavorites = new FlowLayoutPanel();
            this.panelLeft = new PanelControl();
            this.gridCart = new DevExpress.XtraGrid.GridControl();
            this.gridViewCart = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelPaymentOverlay = new PanelControl();
            this.panelPaymentBox = new PanelControl();
            this.lblPaymentTitle = new LabelControl();
            this.lblPaymentAmount = new LabelControl();
            this.btnPayCash = new SimpleButton();
            this.btnPayCard = new SimpleButton();
            this.btnPayCredit = new SimpleButton();
            this.btnPayCancel = new SimpleButton();
            this.panelCashPayment = new PanelControl();
            this.lblCashPaymentTitle = new LabelControl();
            this.lblCashTotal = new LabelControl();
            this.lblReceivedCaption = new LabelControl();
            this.txtReceivedAmount = new TextEdit();
            this.btnQuick50 = new SimpleButton();
            this.btnQuick100 = new SimpleButton();
            this.btnQuick200 = new SimpleButton();
            this.btnQuick500 = new SimpleButton();
            this.btnExactAmount = new SimpleButton();
            this.lblChangeCaption = new LabelControl();
            this.lblChangeAmount = new LabelControl();
            this.btnConfirmCash = new SimpleButton();
            this.btnCashBack = new SimpleButton();
            this.panelCardPayment = new PanelControl();
            this.lblCardPaymentTitle = new LabelControl();
            this.lblCardTotal = new LabelControl();
            this.lblSelectBank = new LabelControl();
            this.lookUpBank = new LookUpEdit();
            this.btnConfirmCard = new SimpleButton();
            this.btnCardBack = new SimpleButton();
            this.SuspendLayout();

            var titleFont = new Font("Tahoma", 16F, FontStyle.Bold);
            var bigFont = new Font("Tahoma", 22F, FontStyle.Bold);
            var buttonFont = new Font("Tahoma", 11F, FontStyle.Bold);
            var green = Color.FromArgb(35, 140, 65);
            var red = Color.FromArgb(220, 53, 69);
            var blue = Color.FromArgb(0, 122, 204);

            // 
            // panelHeader
            // 
            this.panelHeader.Dock = DockStyle.Top;
            this.panelHeader.Height = 60;
            this.panelHeader.Controls.Add(this.lblFormTitle);
            this.panelHeader.Controls.Add(this.lblWarehouse);
            this.panelHeader.Controls.Add(this.lookUpWarehouse);
            this.panelHeader.Controls.Add(this.lblFirm);
            this.panelHeader.Controls.Add(this.lookUpFirmCode);
            this.panelHeader.Controls.Add(this.lookUpFirmName);
            this.panelHeader.Controls.Add(this.lblDate);
            this.panelHeader.Controls.Add(this.lblCashier);
            this.lblFormTitle.Location = new Point(12, 16);
            this.lblFormTitle.Appearance.Font = titleFont;
            this.lblFormTitle.Appearance.Options.UseFont = true;
            this.lblWarehouse.Location = new Point(250, 21);
            this.lookUpWarehouse.Location = new Point(300, 18);
            this.lookUpWarehouse.Size = new Size(220, 24);
            this.lblFirm.Location = new Point(540, 21);
            this.lookUpFirmCode.Location = new Point(600, 18);
            this.lookUpFirmCode.Size = new Size(120, 24);
            this.lookUpFirmName.Location = new Point(725, 18);
            this.lookUpFirmName.Size = new Size(260, 24);
            this.lblDate.Location = new Point(1010, 12);
            this.lblCashier.Location = new Point(1010, 34);
            // 
            // panelBarcode
            // 
            this.panelBarcode.Dock = DockStyle.Top;
            this.panelBarcode.Height = 118;
            this.panelBarcode.Controls.Add(this.txtBarcode);
            this.panelBarcode.Controls.Add(this.lblBarcodeHint);
            this.panelBarcode.Controls.Add(this.btnManualSearch);
            this.txtBarcode.Location = new Point(10, 10);
            this.txtBarcode.Size = new Size(380, 40);
            this.txtBarcode.Properties.Appearance.Font = new Font("Tahoma", 18F);
            this.txtBarcode.Properties.Appearance.Options.UseFont = true;
            this.lblBarcodeHint.Location = new Point(10, 56);
            this.btnManualSearch.Location = new Point(10, 78);
            this.btnManualSearch.Size = new Size(380, 32);
            // 
            // panelTotals
            // 
            this.panelTotals.Dock = DockStyle.Top;
            this.panelTotals.Height = 112;
            this.panelTotals.Controls.Add(this.lblSubTotalCaption);
            this.panelTotals.Controls.Add(this.lblSubTotal);
            this.panelTotals.Controls.Add(this.lblVatCaption);
            this.panelTotals.Controls.Add(this.lblVatTotal);
            this.panelTotals.Controls.Add(this.lblGrandTotalCaption);
            this.panelTotals.Controls.Add(this.lblGrandTotal);
            this.lblSubTotalCaption.Location = new Point(10, 10);
            this.lblSubTotal.Location = new Point(200, 10);
            this.lblVatCaption.Location = new Point(10, 34);
            this.lblVatTotal.Location = new Point(200, 34);
            this.lblGrandTotalCaption.Location = new Point(10, 70);
            this.lblGrandTotalCaption.Appearance.Font = buttonFont;
            this.lblGrandTotalCaption.Appearance.Options.UseFont = true;
            this.lblGrandTotal.Location = new Point(160, 62);
            this.lblGrandTotal.Appearance.Font = bigFont;
            this.lblGrandTotal.Appearance.ForeColor = blue;
            this.lblGrandTotal.Appearance.Options.UseFont = true;
            this.lblGrandTotal.Appearance.Options.UseForeColor = true;
            // 
            // panelActions
            // 
            this.panelActions.Dock = DockStyle.Top;
            this.panelActions.Height = 110;
            this.panelActions.Controls.Add(this.btnCompleteSale);
            this.panelActions.Controls.Add(this.btnRemoveItem);
            this.panelActions.Controls.Add(this.btnCancelSale);
            this.panelActions.Controls.Add(this.btnNewSale);
            this.btnCompleteSale.Location = new Point(10, 8);
            this.btnCompleteSale.Size = new Size(380, 50);
            this.btnCompleteSale.Appearance.Font = new Font("Tahoma", 14F, FontStyle.Bold);
            this.btnCompleteSale.Appearance.BackColor = green;
            this.btnCompleteSale.Appearance.ForeColor = Color.White;
            this.btnCompleteSale.Appearance.Options.UseFont = true;
            this.btnCompleteSale.Appearance.Options.UseBackColor = true;
            this.btnCompleteSale.Appearance.Options.UseForeColor = true;
            this.btnRemoveItem.Location = new Point(10, 64);
            this.btnRemoveItem.Size = new Size(122, 38);
            this.btnCancelSale.Location = new Point(139, 64);
            this.btnCancelSale.Size = new Size(122, 38);
            this.btnNewSale.Location = new Point(268, 64);
            this.btnNewSale.Size = new Size(122, 38);
            // 
            // panelStockInfo
            // 
            this.panelStockInfo.Dock = DockStyle.Top;
            this.panelStockInfo.Height = 140;
            this.panelStockInfo.Controls.Add(this.gridStockInfo);
            this.panelStockInfo.Controls.Add(this.lblStockTitle);
            this.lblStockTitle.Dock = DockStyle.Top;
            this.gridStockInfo.Dock = DockStyle.Fill;
            this.gridStockInfo.MainView = this.gridViewStockInfo;
            this.gridViewStockInfo.OptionsBehavior.Editable = false;
            this.gridViewStockInfo.OptionsView.ShowGroupPanel = false;
            this.gridViewStockInfo.OptionsView.ShowIndicator = false;
            // 
            // panelFavorites
            // 
            this.panelFavorites.Dock = DockStyle.Fill;
            this.panelFavorites.Controls.Add(this.flowFavorites);
            this.panelFavorites.Controls.Add(this.lblFavoritesTitle);
            this.lblFavoritesTitle.Dock = DockStyle.Top;
            this.flowFavorites.Dock = DockStyle.Fill;
            this.flowFavorites.AutoScroll = true;
            // 
            // panelRight
            // 
            this.panelRight.Dock = DockStyle.Right;
            this.panelRight.Width = 400;
            this.panelRight.Controls.Add(this.panelFavorites);
            this.panelRight.Controls.Add(this.panelStockInfo);
            this.panelRight.Controls.Add(this.panelActions);
            this.panelRight.Controls.Add(this.panelTotals);
            this.panelRight.Controls.Add(this.panelBarcode);
            // 
            // panelLeft
            // 
            this.panelLeft.Dock = DockStyle.Fill;
            this.panelLeft.Controls.Add(this.gridCart);
            this.gridCart.Dock = DockStyle.Fill;
            this.gridCart.MainView = this.gridViewCart;
            this.gridViewCart.RowHeight = 32;
            // 
            // panelPaymentBox: ödeme yöntemi
            // 
            this.panelPaymentBox.Size = new Size(420, 320);
            this.panelPaymentBox.Controls.Add(this.lblPaymentTitle);
            this.panelPaymentBox.Controls.Add(this.lblPaymentAmount);
            this.panelPaymentBox.Controls.Add(this.btnPayCash);
            this.panelPaymentBox.Controls.Add(this.btnPayCard);
            this.panelPaymentBox.Controls.Add(this.btnPayCredit);
            this.panelPaymentBox.Controls.Add(this.btnPayCancel);
            this.lblPaymentTitle.Location = new Point(20, 15);
            this.lblPaymentTitle.Appearance.Font = titleFont;
            this.lblPaymentTitle.Appearance.Options.UseFont = true;
            this.lblPaymentAmount.Location = new Point(20, 48);
            this.lblPaymentAmount.Appearance.Font = bigFont;
            this.lblPaymentAmount.Appearance.Options.UseFont = true;
            this.btnPayCash.Location = new Point(20, 100);
            this.btnPayCash.Size = new Size(380, 45);
            this.btnPayCard.Location = new Point(20, 150);
            this.btnPayCard.Size = new Size(380, 45);
            this.btnPayCredit.Location = new Point(20, 200);
            this.btnPayCredit.Size = new Size(380, 45);
            this.btnPayCancel.Location = new Point(20, 262);
            this.btnPayCancel.Size = new Size(380, 40);
            foreach (var btn in new[] { this.btnPayCash, this.btnPayCard, this.btnPayCredit })
            {
                btn.Appearance.Font = buttonFont;
                btn.Appearance.Options.UseFont = true;
            }
            // 
            // panelCashPayment: nakit ödeme
            // 
            this.panelCashPayment.Size = new Size(460, 410);
            this.panelCashPayment.Visible = false;
            this.panelCashPayment.Controls.Add(this.lblCashPaymentTitle);
            this.panelCashPayment.Controls.Add(this.lblCashTotal);
            this.panelCashPayment.Controls.Add(this.lblReceivedCaption);
            this.panelCashPayment.Controls.Add(this.txtReceivedAmount);
            this.panelCashPayment.Controls.Add(this.btnQuick50);
            this.panelCashPayment.Controls.Add(this.btnQuick100);
            this.panelCashPayment.Controls.Add(this.btnQuick200);
            this.panelCashPayment.Controls.Add(this.btnQuick500);
            this.panelCashPayment.Controls.Add(this.btnExactAmount);
            this.panelCashPayment.Controls.Add(this.lblChangeCaption);
            this.panelCashPayment.Controls.Add(this.lblChangeAmount);
            this.panelCashPayment.Controls.Add(this.btnConfirmCash);
            this.panelCashPayment.Controls.Add(this.btnCashBack);
            this.lblCashPaymentTitle.Text = LanguageManager.T("Form.POS.PaymentCash");
            this.lblCashPaymentTitle.Location = new Point(20, 15);
            this.lblCashPaymentTitle.Appearance.Font = titleFont;
            this.lblCashPaymentTitle.Appearance.Options.UseFont = true;
            this.lblCashTotal.Location = new Point(20, 45);
            this.lblCashTotal.Appearance.Font = bigFont;
            this.lblCashTotal.Appearance.Options.UseFont = true;
            this.lblReceivedCaption.Text = LanguageManager.T("Form.POS.ReceivedAmount");
            this.lblReceivedCaption.Location = new Point(20, 95);
            this.txtReceivedAmount.Location = new Point(20, 115);
            this.txtReceivedAmount.Size = new Size(420, 40);
            this.txtReceivedAmount.Properties.Appearance.Font = new Font("Tahoma", 18F);
            this.txtReceivedAmount.Properties.Appearance.Options.UseFont = true;
            this.btnQuick50.Text = "50";
            this.btnQuick50.Location = new Point(20, 165);
            this.btnQuick50.Size = new Size(100, 40);
            this.btnQuick100.Text = "100";
            this.btnQuick100.Location = new Point(127, 165);
            this.btnQuick100.Size = new Size(100, 40);
            this.btnQuick200.Text = "200";
            this.btnQuick200.Location = new Point(234, 165);
            this.btnQuick200.Size = new Size(100, 40);
            this.btnQuick500.Text = "500";
            this.btnQuick500.Location = new Point(341, 165);
            this.btnQuick500.Size = new Size(99, 40);
            this.btnExactAmount.Text = LanguageManager.T("Form.POS.ExactAmount");
            this.btnExactAmount.Location = new Point(20, 212);
            this.btnExactAmount.Size = new Size(420, 36);
            this.lblChangeCaption.Text = LanguageManager.T("Form.POS.ChangeAmount");
            this.lblChangeCaption.Location = new Point(20, 262);
            this.lblChangeAmount.Location = new Point(20, 284);
            this.lblChangeAmount.Appearance.Font = bigFont;
            this.lblChangeAmount.Appearance.Options.UseFont = true;
            this.btnConfirmCash.Text = LanguageManager.T("Common.Approve");
            this.btnConfirmCash.Location = new Point(20, 345);
            this.btnConfirmCash.Size = new Size(205, 45);
            this.btnConfirmCash.Appearance.BackColor = green;
            this.btnConfirmCash.Appearance.ForeColor = Color.White;
            this.btnConfirmCash.Appearance.Options.UseBackColor = true;
            this.btnConfirmCash.Appearance.Options.UseForeColor = true;
            this.btnCashBack.Text = LanguageManager.T("Form.POS.Back");
            this.btnCashBack.Location = new Point(235, 345);
            this.btnCashBack.Size = new Size(205, 45);
            // 
            // panelCardPayment: kredi kartı ödeme
            // 
            this.panelCardPayment.Size = new Size(460, 250);
            this.panelCardPayment.Visible = false;
            this.panelCardPayment.Controls.Add(this.lblCardPaymentTitle);
            this.panelCardPayment.Controls.Add(this.lblCardTotal);
            this.panelCardPayment.Controls.Add(this.lblSelectBank);
            this.panelCardPayment.Controls.Add(this.lookUpBank);
            this.panelCardPayment.Controls.Add(this.btnConfirmCard);
            this.panelCardPayment.Controls.Add(this.btnCardBack);
            this.lblCardPaymentTitle.Text = LanguageManager.T("Form.POS.PaymentCard");
            this.lblCardPaymentTitle.Location = new Point(20, 15);
            this.lblCardPaymentTitle.Appearance.Font = titleFont;
            this.lblCardPaymentTitle.Appearance.Options.UseFont = true;
            this.lblCardTotal.Location = new Point(20, 45);
            this.lblCardTotal.Appearance.Font = bigFont;
            this.lblCardTotal.Appearance.Options.UseFont = true;
            this.lblSelectBank.Text = LanguageManager.T("Form.POS.SelectBank");
            this.lblSelectBank.Location = new Point(20, 100);
            this.lookUpBank.Location = new Point(20, 120);
            this.lookUpBank.Size = new Size(420, 28);
            this.btnConfirmCard.Text = LanguageManager.T("Common.Approve");
            this.btnConfirmCard.Location = new Point(20, 180);
            this.btnConfirmCard.Size = new Size(205, 45);
            this.btnConfirmCard.Appearance.BackColor = green;
            this.btnConfirmCard.Appearance.ForeColor = Color.White;
            this.btnConfirmCard.Appearance.Options.UseBackColor = true;
            this.btnConfirmCard.Appearance.Options.UseForeColor = true;
            this.btnCardBack.Text = LanguageManager.T("Form.POS.Back");
            this.btnCardBack.Location = new Point(235, 180);
            this.btnCardBack.Size = new Size(205, 45);
            // 
            // panelPaymentOverlay: formun üzerini kaplar, ödeme sırasında görünür
            // 
            this.panelPaymentOverlay.Dock = DockStyle.Fill;
            this.panelPaymentOverlay.Visible = false;
            this.panelPaymentOverlay.Appearance.BackColor = Color.FromArgb(90, 90, 90);
            this.panelPaymentOverlay.Appearance.Options.UseBackColor = true;
            this.panelPaymentOverlay.Controls.Add(this.panelPaymentBox);
            this.panelPaymentOverlay.Controls.Add(this.panelCashPayment);
            this.panelPaymentOverlay.Controls.Add(this.panelCardPayment);
            this.btnPayCancel.Appearance.ForeColor = red;
            this.btnPayCancel.Appearance.Options.UseForeColor = true;
            // 
            // POSCashierForm
            // 
            this.ClientSize = new Size(1280, 800);
            this.KeyPreview = true;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.WindowState = FormWindowState.Maximized;
            this.Controls.Add(this.panelPaymentOverlay);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.panelRight);
            this.Controls.Add(this.panelHeader);
            this.Name = "POSCashierForm";
            this.Text = LanguageManager.T("Form.POS.Title");
            this.ResumeLayout(false);
        }
    }
}
