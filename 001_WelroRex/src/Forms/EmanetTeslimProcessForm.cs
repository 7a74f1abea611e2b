/*
 * Edits a consignment delivery slip. Picking a firm, by typing its code or through the selection
 * dialog, loads that firm's open receipts (Waiting or PartialDelivery) into the receipt lookup.
 * Choosing a receipt fills the bound grid with each line's received, earlier delivered and
 * remaining quantities, and proposes the remaining amount as the quantity to deliver. Saving sends
 * every row with a positive deliver quantity to EmanetService in one save model. The grid rows in
 * _lines and the selected firm id are shared state. _loadingDelivery stops a receipt change from
 * reloading the lines while an existing delivery is being loaded.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Core.Numbering;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace WelroRex.Forms
{
    /// <summary>
    /// Emanet Teslim Fisi duzenleme formu.
    /// Teslim edilecek kalemlerin depocu/firma tarafindan secilmesi
    /// ve teslim miktarlarinin girilmesi saglanir.
    /// 
    /// Onceki teslimler toplanarak kalan miktar formda gosterilir.
    /// </summary>
    public class EmanetTeslimProcessForm : Base.BaseProcessForm
    {
        /// <summary>
        /// Greater than zero means edit mode. Zero means a new slip, and then DeliveryId is sent as
        /// null on save.
        /// </summary>
        private int _deliveryId;
        /// <summary>
        /// Receipt to preselect for a new delivery. It is read only in the new-slip branch of the
        /// Load handler, so it is ignored in edit mode.
        /// </summary>
        private int _receiptId;
        /// <summary>
        /// Re-entrancy guard so a second click cannot start another save while one is running.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Null while no firm is chosen. Save refuses null or non-positive values.
        /// </summary>
        private int? _selectedFirmId;
        /// <summary>
        /// True only while LoadExistingDelivery runs, so LookupKabulFis_EditValueChanged skips its
        /// automatic line reload. LoadExistingDelivery reloads and adjusts the lines itself.
        /// </summary>
        private bool _loadingDelivery;
        private readonly EmanetService _service;
        /// <summary>
        /// Grid data source. It is cleared and refilled in place, never replaced, so the grid
        /// binding set in InitializeGrid stays attached.
        /// </summary>
        private BindingList<DeliveryLineRow> _lines = new BindingList<DeliveryLineRow>();

        protected override AppPermission? FormModule => AppPermission.Emanet;
        protected override string FormHelpKey => "ConsignmentDelivery";

        /// <summary>
        /// Opens an empty new slip with no receipt preselected.
        /// </summary>
        public EmanetTeslimProcessForm()
            : this(0, 0)
        {
        }

        /// <summary>
        /// A deliveryId above zero opens that delivery for editing. Otherwise preSelectedReceiptId,
        /// if positive, chooses the receipt and its firm in advance.
        /// </summary>
        public EmanetTeslimProcessForm(int deliveryId, int preSelectedReceiptId)
        {
            InitializeComponent();
            _deliveryId = deliveryId;
            _receiptId = preSelectedReceiptId;
            _service = new EmanetService(MainForm.ConnectionString);
        }

        /// <summary>
        /// Replaces the fixed Turkish captions set in InitializeComponent with localized texts and
        /// appends a colon to each.
        /// </summary>
        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            lciFisNo.Text = LanguageManager.T("Form.ConsignmentDelivery.SlipNo") + ":";
            lciTeslimTarihi.Text = LanguageManager.T("Form.ConsignmentDelivery.DeliveryDate") + ":";
            lciFirmaKod.Text = LanguageManager.T("Form.Consignment.FirmCode") + ":";
            lciFirmaAd.Text = LanguageManager.T("Form.Consignment.FirmName") + ":";
            lciKabulFis.Text = LanguageManager.T("Form.ConsignmentDelivery.ReceiptSlip") + ":";
            lciTeslimAlan.Text = LanguageManager.T("Form.ConsignmentDelivery.ReceivedBy") + ":";
            lciNotlar.Text = LanguageManager.T("Form.ConsignmentDelivery.Notes") + ":";
        }

        /// <summary>
        /// Firm handlers and grid columns are set up first. The receipt handler is attached before
        /// any data loads, so the EditValue assignments made while loading raise it. Any exception
        /// is reported through AppErrorHandler instead of escaping the Load event.
        /// </summary>
        private void EmanetTeslimProcessForm_Load(object sender, EventArgs e)
        {
            try
            {
                Text = _deliveryId > 0
                    ? LanguageManager.T("Form.ConsignmentDelivery.EditTitle")
                    : LanguageManager.T("Form.ConsignmentDelivery.NewTitle");

                InitializeFirmLookup();
                InitializeGrid();

                lookupKabulFis.EditValueChanged += LookupKabulFis_EditValueChanged;

                if (_deliveryId > 0)
                {
                    // The flag is reset in finally, so a failed load cannot leave the automatic
                    // line reload switched off.
                    _loadingDelivery = true;
                    try { LoadExistingDelivery(); }
                    finally { _loadingDelivery = false; }
                }
                else
                {
                    GenerateSlipNo();
                    dateTeslimTarihi.EditValue = DateTime.Now;

                    if (_receiptId > 0)
                    {
                        PreSelectReceipt(_receiptId);
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.ConsignmentDelivery.LoadError"));
            }
        }

        /// <summary>
        /// Checks run in order (firm, then receipt). Every early return still goes through finally,
        /// which clears the guard. On success the form closes with DialogResult.OK. Otherwise the
        /// service errors are shown joined by newlines.
        /// </summary>
        protected override void btnSave_Click(object sender, EventArgs e)
        {
            NotifySaveHandlerCalled();
            if (_isProcessing) return;
            _isProcessing = true;

            try
            {
                // Commits a cell edit still in progress into its bound row, so a just-typed
                // deliver quantity is included.
                gridViewKalemler.CloseEditor();
                gridViewKalemler.UpdateCurrentRow();

                if (!_selectedFirmId.HasValue || _selectedFirmId.Value <= 0)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Validation.SelectFirm"));
                    return;
                }

                int receiptId = GetSelectedReceiptId();
                if (receiptId <= 0)
                {
                    BravatixMessageBox.ShowWarning(LanguageManager.T("Form.ConsignmentDelivery.SelectReceipt"));
                    return;
                }

                // Teslim miktari > 0 olan satirlar
                var lines = _lines
                    .Where(l => l.DeliverQty > 0)
                    .Select(l => new ConsignmentDeliveryLineSaveModel
                    {
                        ConsignmentReceiptLineId = l.ConsignmentReceiptLineId,
                        DeliveredQty = l.DeliverQty
                    })
                    .ToList();

                // If no row has a positive quantity, Lines is empty and the model is still passed
                // to the service. The slip number and receiver are trimmed but the notes are not.
                // A date value that is not a DateTime falls back to the current time.
                var model = new ConsignmentDeliverySaveModel
                {
                    DeliveryId = _deliveryId > 0 ? _deliveryId : (int?)null,
                    SlipNo = txtFisNo.Text.Trim(),
                    DeliveryDate = dateTeslimTarihi.EditValue as DateTime? ?? DateTime.Now,
                    ConsignmentReceiptId = receiptId,
                    ReceivedBy = txtTeslimAlan.Text.Trim(),
                    Notes = memoNotlar.Text,
                    CompanyId = MainForm.ActiveCompanyId,
                    CreatedBy = MainForm.ActiveUserLogin,
                    UpdatedBy = MainForm.ActiveUserLogin,
                    Lines = lines
                };

                var result = _service.SaveDelivery(model);

                if (result.Success)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    BravatixMessageBox.ShowError(string.Join("\n", result.Errors));
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Form.ConsignmentDelivery.SaveError"));
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Returns 0 when nothing is selected or the value is not an int. Callers treat any value
        /// of 0 or less as "no receipt".
        /// </summary>
        private int GetSelectedReceiptId()
        {
            if (lookupKabulFis.EditValue == null) return 0;
            if (lookupKabulFis.EditValue is int id) return id;
            return 0;
        }

        // ── UI: Dispose ────────────────────────────────────────────────────────

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Designer

        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup;
        private DevExpress.XtraLayout.LayoutControlItem lciFisNo;
        private DevExpress.XtraLayout.LayoutControlItem lciTeslimTarihi;
        private DevExpress.XtraLayout.LayoutControlItem lciFirmaKod;
        private DevExpress.XtraLayout.LayoutControlItem lciFirmaAd;
        private DevExpress.XtraLayout.LayoutControlItem lciKabulFis;
        private DevExpress.XtraLayout.LayoutControlItem lciTeslimAlan;
        private DevExpress.XtraLayout.LayoutControlItem lciNotlar;
        private DevExpress.XtraLayout.LayoutControlItem lciGrid;

        private DevExpress.XtraEditors.TextEdit txtFisNo;
        private DevExpress.XtraEditors.DateEdit dateTeslimTarihi;
        private DevExpress.XtraEditors.ButtonEdit btnEditFirmaKod;
        private DevExpress.XtraEditors.ButtonEdit btnEditFirmaAd;
        private DevExpress.XtraEditors.LookUpEdit lookupKabulFis;
        private DevExpress.XtraEditors.TextEdit txtTeslimAlan;
        private DevExpress.XtraEditors.MemoEdit memoNotlar;
        private DevExpress.XtraGrid.GridControl gridKalemler;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewKalemler;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Lays out slip number and date on the first row, firm code and name on the second, and
        /// receipt and receiver on the third, followed by notes and the grid. The lookup binds
        /// ValueMember "ID" and DisplayMember "SlipNo", which match ReceiptSelectItem, and its
        /// EditValue is the int that GetSelectedReceiptId expects.
        /// </summary>
        private void InitializeComponent()
        {
            layoutControl = new DevExpress.XtraLayout.LayoutControl();
            txtFisNo = new DevExpress.XtraEditors.TextEdit();
            dateTeslimTarihi = new DevExpress.XtraEditors.DateEdit();
            btnEditFirmaKod = new DevExpress.XtraEditors.ButtonEdit();
            btnEditFirmaAd = new DevExpress.XtraEditors.ButtonEdit();
            lookupKabulFis = new DevExpress.XtraEditors.LookUpEdit();
            txtTeslimAlan = new DevExpress.XtraEditors.TextEdit();
            memoNotlar = new DevExpress.XtraEditors.MemoEdit();
            gridKalemler = new DevExpress.XtraGrid.GridControl();
            gridViewKalemler = new DevExpress.XtraGrid.Views.Grid.GridView();
            layoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            lciFisNo = new DevExpress.XtraLayout.LayoutControlItem();
            lciTeslimTarihi = new DevExpress.XtraLayout.LayoutControlItem();
            lciFirmaKod = new DevExpress.XtraLayout.LayoutControlItem();
            lciFirmaAd = new DevExpress.XtraLayout.LayoutControlItem();
            lciKabulFis = new DevExpress.XtraLayout.LayoutControlItem();
            lciTeslimAlan = new DevExpress.XtraLayout.LayoutControlItem();
            lciNotlar = new DevExpress.XtraLayout.LayoutControlItem();
            lciGrid = new DevExpress.XtraLayout.LayoutControlItem();

            ((System.ComponentModel.ISupportInitialize)layoutControl).BeginInit();
            layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)txtFisNo.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dateTeslimTarihi.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dateTeslimTarihi.Properties.CalendarTimeProperties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btnEditFirmaKod.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)btnEditFirmaAd.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lookupKabulFis.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtTeslimAlan.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)memoNotlar.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridKalemler).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewKalemler).BeginInit();
            ((System.ComponentModel.ISupportInitialize)layoutControlGroup).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciFisNo).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciTeslimTarihi).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciFirmaKod).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciFirmaAd).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciKabulFis).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciTeslimAlan).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciNotlar).BeginInit();
            ((System.ComponentModel.ISupportInitialize)lciGrid).BeginInit();
            SuspendLayout();

            // layoutControl
            layoutControl.Controls.Add(txtFisNo);
            layoutControl.Controls.Add(dateTeslimTarihi);
            layoutControl.Controls.Add(btnEditFirmaKod);
            layoutControl.Controls.Add(btnEditFirmaAd);
            layoutControl.Controls.Add(lookupKabulFis);
            layoutControl.Controls.Add(txtTeslimAlan);
            layoutControl.Controls.Add(memoNotlar);
            layoutControl.Controls.Add(gridKalemler);
            layoutControl.Dock = DockStyle.Fill;
            layoutControl.Root = layoutControlGroup;
            layoutControl.Name = "layoutControl";

            // txtFisNo
            txtFisNo.Name = "txtFisNo";
            txtFisNo.StyleController = layoutControl;

            // dateTeslimTarihi
            dateTeslimTarihi.Name = "dateTeslimTarihi";
            dateTeslimTarihi.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            dateTeslimTarihi.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            dateTeslimTarihi.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            dateTeslimTarihi.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            dateTeslimTarihi.Properties.Mask.EditMask = "dd.MM.yyyy";
            dateTeslimTarihi.StyleController = layoutControl;

            // btnEditFirmaKod
            btnEditFirmaKod.Name = "btnEditFirmaKod";
            btnEditFirmaKod.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            btnEditFirmaKod.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
            {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            });
            btnEditFirmaKod.StyleController = layoutControl;

            // btnEditFirmaAd
            btnEditFirmaAd.Name = "btnEditFirmaAd";
            btnEditFirmaAd.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            btnEditFirmaAd.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
            {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            });
            btnEditFirmaAd.StyleController = layoutControl;

            // lookupKabulFis
            lookupKabulFis.Name = "lookupKabulFis";
            lookupKabulFis.Properties.DisplayMember = "SlipNo";
            lookupKabulFis.Properties.ValueMember = "ID";
            lookupKabulFis.Properties.NullText = "Önce firma seçiniz...";
            lookupKabulFis.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("SlipNo", "Fiş No", 130));
            lookupKabulFis.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("ReceiptDate", "Tarih", 100));
            lookupKabulFis.StyleController = layoutControl;

            // txtTeslimAlan
            txtTeslimAlan.Name = "txtTeslimAlan";
            txtTeslimAlan.StyleController = layoutControl;

            // memoNotlar
            memoNotlar.Name = "memoNotlar";
            memoNotlar.StyleController = layoutControl;

            // gridKalemler
            gridKalemler.MainView = gridViewKalemler;
            gridKalemler.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewKalemler });
            gridKalemler.Name = "gridKalemler";
            gridViewKalemler.GridControl = gridKalemler;
            gridViewKalemler.Name = "gridViewKalemler";
            gridViewKalemler.OptionsView.ShowGroupPanel = false;
            gridViewKalemler.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            gridViewKalemler.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;

            // layoutControlGroup
            layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutControlGroup.GroupBordersVisible = false;
            layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[]
            {
                lciFisNo, lciTeslimTarihi, lciFirmaKod, lciFirmaAd,
                lciKabulFis, lciTeslimAlan, lciNotlar, lciGrid
            });
            layoutControlGroup.Name = "Root";
            layoutControlGroup.TextVisible = false;

            // lciFisNo
            lciFisNo.Control = txtFisNo;
            lciFisNo.Location = new System.Drawing.Point(0, 0);
            lciFisNo.Name = "lciFisNo";
            lciFisNo.Size = new System.Drawing.Size(300, 24);
            lciFisNo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciFisNo.MinSize = new System.Drawing.Size(250, 24);
            lciFisNo.MaxSize = new System.Drawing.Size(350, 24);
            lciFisNo.Text = "Fiş No:";
            lciFisNo.TextSize = new System.Drawing.Size(75, 13);

            // lciTeslimTarihi
            lciTeslimTarihi.Control = dateTeslimTarihi;
            lciTeslimTarihi.Location = new System.Drawing.Point(300, 0);
            lciTeslimTarihi.Name = "lciTeslimTarihi";
            lciTeslimTarihi.Size = new System.Drawing.Size(300, 24);
            lciTeslimTarihi.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciTeslimTarihi.MinSize = new System.Drawing.Size(250, 24);
            lciTeslimTarihi.MaxSize = new System.Drawing.Size(350, 24);
            lciTeslimTarihi.Text = "Teslim Tarihi:";
            lciTeslimTarihi.TextSize = new System.Drawing.Size(75, 13);

            // lciFirmaKod
            lciFirmaKod.Control = btnEditFirmaKod;
            lciFirmaKod.Location = new System.Drawing.Point(0, 24);
            lciFirmaKod.Name = "lciFirmaKod";
            lciFirmaKod.Size = new System.Drawing.Size(300, 24);
            lciFirmaKod.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciFirmaKod.MinSize = new System.Drawing.Size(250, 24);
            lciFirmaKod.MaxSize = new System.Drawing.Size(350, 24);
            lciFirmaKod.Text = "Firma Kodu:";
            lciFirmaKod.TextSize = new System.Drawing.Size(75, 13);

            // lciFirmaAd
            lciFirmaAd.Control = btnEditFirmaAd;
            lciFirmaAd.Location = new System.Drawing.Point(300, 24);
            lciFirmaAd.Name = "lciFirmaAd";
            lciFirmaAd.Size = new System.Drawing.Size(580, 24);
            lciFirmaAd.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciFirmaAd.MinSize = new System.Drawing.Size(350, 24);
            lciFirmaAd.MaxSize = new System.Drawing.Size(0, 24);
            lciFirmaAd.Text = "Firma Adı:";
            lciFirmaAd.TextSize = new System.Drawing.Size(75, 13);

            // lciKabulFis
            lciKabulFis.Control = lookupKabulFis;
            lciKabulFis.Location = new System.Drawing.Point(0, 48);
            lciKabulFis.Name = "lciKabulFis";
            lciKabulFis.Size = new System.Drawing.Size(460, 24);
            lciKabulFis.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciKabulFis.MinSize = new System.Drawing.Size(350, 24);
            lciKabulFis.MaxSize = new System.Drawing.Size(0, 24);
            lciKabulFis.Text = "Kabul Fişi:";
            lciKabulFis.TextSize = new System.Drawing.Size(75, 13);

            // lciTeslimAlan
            lciTeslimAlan.Control = txtTeslimAlan;
            lciTeslimAlan.Location = new System.Drawing.Point(460, 48);
            lciTeslimAlan.Name = "lciTeslimAlan";
            lciTeslimAlan.Size = new System.Drawing.Size(420, 24);
            lciTeslimAlan.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciTeslimAlan.MinSize = new System.Drawing.Size(250, 24);
            lciTeslimAlan.MaxSize = new System.Drawing.Size(0, 24);
            lciTeslimAlan.Text = "Teslim Alan:";
            lciTeslimAlan.TextSize = new System.Drawing.Size(75, 13);

            // lciNotlar
            lciNotlar.Control = memoNotlar;
            lciNotlar.Location = new System.Drawing.Point(0, 72);
            lciNotlar.Name = "lciNotlar";
            lciNotlar.Size = new System.Drawing.Size(880, 50);
            lciNotlar.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            lciNotlar.MinSize = new System.Drawing.Size(300, 50);
            lciNotlar.MaxSize = new System.Drawing.Size(0, 50);
            lciNotlar.Text = "Notlar:";
            lciNotlar.TextSize = new System.Drawing.Size(75, 13);

            // lciGrid
            lciGrid.Control = gridKalemler;
            lciGrid.Location = new System.Drawing.Point(0, 122);
            lciGrid.Name = "lciGrid";
            lciGrid.Size = new System.Drawing.Size(880, 376);
            lciGrid.TextVisible = false;

            // EmanetTeslimProcessForm
            Controls.Add(layoutControl);
            Name = "EmanetTeslimProcessForm";
            Text = "Emanet Teslim Fişi";
            ClientSize = new System.Drawing.Size(900, 580);
            Load += EmanetTeslimProcessForm_Load;

            ((System.ComponentModel.ISupportInitialize)layoutControlGroup).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciFisNo).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciTeslimTarihi).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciFirmaKod).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciFirmaAd).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciKabulFis).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciTeslimAlan).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciNotlar).EndInit();
            ((System.ComponentModel.ISupportInitialize)lciGrid).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtFisNo.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)dateTeslimTarihi.Properties.CalendarTimeProperties).EndInit();
            ((System.ComponentModel.ISupportInitialize)dateTeslimTarihi.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)btnEditFirmaKod.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)btnEditFirmaAd.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)lookupKabulFis.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtTeslimAlan.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)memoNotlar.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridKalemler).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewKalemler).EndInit();
            ((System.ComponentModel.ISupportInitialize)layoutControl).EndInit();
            layoutControl.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        #region Grid

        /// <summary>
        /// Binds the grid to _lines, then sets up columns by hand. The add/delete settings are
        /// applied again after GridHelper.ConfigureBaseGrid runs, so they hold whatever that helper
        /// sets.
        /// </summary>
        private void InitializeGrid()
        {
            gridKalemler.DataSource = _lines;
            GridHelper.ConfigureBaseGrid(gridViewKalemler);
            gridViewKalemler.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            gridViewKalemler.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;

            // Calculator editor showing three decimals. It is registered with the grid so the
            // deliver column can use it.
            var qtyEdit = new RepositoryItemCalcEdit();
            qtyEdit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            qtyEdit.DisplayFormat.FormatString = "N3";
            gridKalemler.RepositoryItems.Add(qtyEdit);

            // Removes any existing columns so only the fields added below appear. The two id
            // columns stay hidden but remain bound.
            gridViewKalemler.Columns.Clear();

            AddHidden("ConsignmentReceiptLineId");
            AddHidden("ProductId");

            GridColumn colProduct = gridViewKalemler.Columns.AddField("ProductName");
            colProduct.Caption = LanguageManager.T("Form.ConsignmentDelivery.Product");
            colProduct.VisibleIndex = 0;
            colProduct.Width = 280;
            colProduct.OptionsColumn.AllowEdit = false;

            AddReadOnly("ReceivedQty", LanguageManager.T("Form.ConsignmentDelivery.ReceivedQty"), "N3", 1, 100);
            AddReadOnly("AlreadyDelivered", LanguageManager.T("Form.ConsignmentDelivery.PreviousDelivery"), "N3", 2, 100);
            AddReadOnly("RemainingQty", LanguageManager.T("Form.ConsignmentDelivery.Remaining"), "N3", 3, 90);

            // The only editable column. Every other visible column is read-only.
            GridColumn colDeliver = gridViewKalemler.Columns.AddField("DeliverQty");
            colDeliver.Caption = LanguageManager.T("Form.ConsignmentDelivery.DeliverQty");
            colDeliver.ColumnEdit = qtyEdit;
            colDeliver.VisibleIndex = 4;
            colDeliver.Width = 120;
            colDeliver.AppearanceHeader.ForeColor = System.Drawing.Color.DarkBlue;

            // A null format leaves the unit column as plain text.
            AddReadOnly("UnitName", LanguageManager.T("Form.ConsignmentDelivery.Unit"), null, 5, 80);
        }

        private void AddHidden(string field)
        {
            gridViewKalemler.Columns.AddField(field).Visible = false;
        }

        /// <summary>
        /// Adds a non-editable column at the given visible position and width. A numeric display
        /// format is applied only when a format string is given.
        /// </summary>
        private void AddReadOnly(string field, string caption, string format, int idx, int width)
        {
            GridColumn col = gridViewKalemler.Columns.AddField(field);
            col.Caption = caption;
            col.VisibleIndex = idx;
            col.Width = width;
            col.OptionsColumn.AllowEdit = false;
            if (!string.IsNullOrEmpty(format))
            {
                col.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                col.DisplayFormat.FormatString = format;
            }
        }

        #endregion

        /// <summary>
        /// Both firm editors share the button and F3/F4 handlers, but only the code editor
        /// validates typed text. The receipt lookup stays disabled until LoadReceiptsForFirm finds
        /// at least one open receipt.
        /// </summary>
        private void InitializeFirmLookup()
        {
            btnEditFirmaKod.ButtonClick += BtnEditFirma_ButtonClick;
            btnEditFirmaAd.ButtonClick += BtnEditFirma_ButtonClick;
            btnEditFirmaKod.KeyDown += BtnEditFirma_KeyDown;
            btnEditFirmaAd.KeyDown += BtnEditFirma_KeyDown;
            btnEditFirmaKod.Validating += BtnEditFirmaKod_Validating;

            lookupKabulFis.Enabled = false;
        }

        #region Firma Secim

        private void BtnEditFirma_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            OpenFirmSelectDialog();
        }

        /// <summary>
        /// F3 or F4 opens the firm dialog. The key is marked handled so the editor does not also
        /// process it.
        /// </summary>
        private void BtnEditFirma_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.F4)
            {
                OpenFirmSelectDialog();
                e.Handled = true;
            }
        }

        /// <summary>
        /// An empty code clears the firm, receipt and lines. A code matching a firm in the active
        /// company selects it, unless it is the firm already selected; skipping it then keeps the
        /// current receipt and entered quantities. An unknown code opens the selection dialog.
        /// Validation is never cancelled.
        /// </summary>
        private void BtnEditFirmaKod_Validating(object sender, CancelEventArgs e)
        {
            string code = btnEditFirmaKod.Text?.Trim();
            if (string.IsNullOrEmpty(code))
            {
                ClearFirm();
                return;
            }

            // Firma DB'den bul
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                var firm = ctx.firms.FirstOrDefault(f => f.Code == code && f.CompanyId == companyId);

                if (firm != null)
                {
                    if (firm.ID != _selectedFirmId)
                        SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                }
                else
                {
                    OpenFirmSelectDialog();
                }
            }
        }

        /// <summary>
        /// The firm is read again by the selected ID, limited to the active company. If the dialog
        /// is cancelled, returns no id, or the firm is not found, the current selection stays.
        /// </summary>
        private void OpenFirmSelectDialog()
        {
            using (var firmSelect = new FirmListForSelect())
            {
                firmSelect.StartPosition = FormStartPosition.CenterParent;
                if (firmSelect.ShowDialog(this) == DialogResult.OK && firmSelect.SeciliFirmaID > 0)
                {
                    using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var companyId = MainForm.ActiveCompanyId;
                        var firm = ctx.firms.FirstOrDefault(f =>
                            f.ID == firmSelect.SeciliFirmaID && f.CompanyId == companyId);
                        if (firm != null)
                        {
                            SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the firm fields, then reloads that firm's receipts. The reload resets the receipt
        /// selection and may auto-select a single receipt.
        /// </summary>
        private void SetSelectedFirm(int firmId, string code, string name)
        {
            _selectedFirmId = firmId;
            btnEditFirmaKod.Text = code;
            btnEditFirmaAd.Text = name;
            LoadReceiptsForFirm(firmId);
        }

        /// <summary>
        /// Resets the firm, the receipt list and its selection, and empties the grid. The lookup is
        /// disabled until another firm is chosen.
        /// </summary>
        private void ClearFirm()
        {
            _selectedFirmId = null;
            btnEditFirmaKod.Text = string.Empty;
            btnEditFirmaAd.Text = string.Empty;
            lookupKabulFis.Properties.DataSource = null;
            lookupKabulFis.EditValue = null;
            lookupKabulFis.Enabled = false;
            _lines.Clear();
        }

        #endregion

        #region Kabul Fisi Yukleme

        /// <summary>
        /// Lists the firm's receipts in Waiting or PartialDelivery status, newest first. Setting
        /// EditValue to null raises the change handler, which empties the lines outside delivery
        /// loading. With exactly one receipt it is selected at once, which loads its lines. With
        /// two or more, the lookup is enabled, shows the placeholder and leaves the choice to the
        /// user.
        /// </summary>
        private void LoadReceiptsForFirm(int firmId)
        {
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var receipts = ctx.consignmentReceipts
                        .Where(r => r.FirmId == firmId &&
                                    (r.Status == ConsignmentStatus.Waiting ||
                                     r.Status == ConsignmentStatus.PartialDelivery))
                        .OrderByDescending(r => r.ReceiptDate)
                        .Select(r => new ReceiptSelectItem
                        {
                            ID = r.ID,
                            SlipNo = r.SlipNo,
                            ReceiptDate = r.ReceiptDate
                        })
                        .ToList();

                    lookupKabulFis.Properties.DataSource = receipts;
                    lookupKabulFis.EditValue = null;
                    lookupKabulFis.Enabled = receipts.Count > 0;

                    if (receipts.Count == 0)
                    {
                        lookupKabulFis.Properties.NullText = LanguageManager.T("Form.ConsignmentDelivery.NoOpenReceipts");
                        _lines.Clear();
                    }
                    else
                    {
                        lookupKabulFis.Properties.NullText = LanguageManager.T("Form.ConsignmentDelivery.SelectReceiptPlaceholder");
                        if (receipts.Count == 1)
                        {
                            lookupKabulFis.EditValue = receipts[0].ID;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AppErrorHandler.Handle(ex, LanguageManager.T("Common.LookupInitError"));
            }
        }

        /// <summary>
        /// Any receipt change reloads the lines, except while an existing delivery is being loaded.
        /// </summary>
        private void LookupKabulFis_EditValueChanged(object sender, EventArgs e)
        {
            if (_loadingDelivery) return; // Duzenleme kaydi yuklenirken otomatik yukleme yapma
            LoadReceiptLines();
        }

        /// <summary>
        /// Clears the rows first, so an empty or unknown receipt leaves an empty grid. Product and
        /// unit names are loaded once into dictionaries instead of once per line, while earlier
        /// deliveries are summed per line by the service. Example: received 10 and delivered 4
        /// gives AlreadyDelivered 4, DeliverQty 6, RemainingQty 6. An unknown product is shown as
        /// "#" plus its id. A missing unit id is looked up as 0, and an unmatched id leaves the
        /// unit name empty.
        /// </summary>
        private void LoadReceiptLines()
        {
            _lines.Clear();

            int receiptId = GetSelectedReceiptId();
            if (receiptId <= 0) return;

            var result = _service.LoadReceipt(receiptId);
            if (result == null) return;

            // Urun/birim adlarini toplu yukle
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                var products = ctx.products.AsNoTracking()
                    .Select(p => new { p.ID, p.Name, Code = p.Code })
                    .ToList()
                    .ToDictionary(p => p.ID);

                var units = ctx.units.AsNoTracking()
                    .Select(u => new { u.ID, u.Name })
                    .ToList()
                    .ToDictionary(u => u.ID);

                foreach (var cl in result.Lines)
                {
                    // Bu satir icin onceki teslim toplami
                    decimal alreadyDelivered = _service.GetDeliveredQty(cl.ID);

                    products.TryGetValue(cl.ProductId, out var prod);
                    units.TryGetValue(cl.UnitId.GetValueOrDefault(), out var unit);

                    _lines.Add(new DeliveryLineRow
                    {
                        ConsignmentReceiptLineId = cl.ID,
                        ProductId = cl.ProductId,
                        ProductName = prod != null ? $"{prod.Code} - {prod.Name}" : $"#{cl.ProductId}",
                        ReceivedQty = cl.ReceivedQty,
                        AlreadyDelivered = alreadyDelivered,
                        DeliverQty = cl.ReceivedQty - alreadyDelivered, // Varsayılan: kalan miktar
                        UnitName = unit?.Name ?? string.Empty
                    });
                }
            }
        }

        /// <summary>
        /// Lookup row. Its property names match the lookup's ValueMember, DisplayMember and columns
        /// set in InitializeComponent.
        /// </summary>
        private class ReceiptSelectItem
        {
            public int ID { get; set; }
            public string SlipNo { get; set; }
            public DateTime ReceiptDate { get; set; }
        }

        #endregion

        #region Yardimcilar

        /// <summary>
        /// Fills the firm fields the way SetSelectedFirm does, including the receipt reload, only
        /// when the receipt's firm belongs to the active company. The receipt is selected last,
        /// because the reload resets the selection. That assignment raises the change handler,
        /// which loads the lines. If the receipt cannot be loaded, nothing changes.
        /// </summary>
        private void PreSelectReceipt(int receiptId)
        {
            var result = _service.LoadReceipt(receiptId);
            if (result == null) return;

            // Firmayi da otomatik sec
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                if (result.Receipt.FirmId > 0)
                {
                    var firm = ctx.firms.FirstOrDefault(f => f.ID == result.Receipt.FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                    if (firm != null)
                    {
                        _selectedFirmId = firm.ID;
                        btnEditFirmaKod.Text = firm.Code;
                        btnEditFirmaAd.Text = firm.Definition;
                        LoadReceiptsForFirm(firm.ID);
                    }
                }
            }

            lookupKabulFis.EditValue = receiptId;
        }

        /// <summary>
        /// Shows an error and closes the form if the delivery does not exist. The firm is restored
        /// from the delivery's receipt. Because _loadingDelivery is set, lookup changes do not
        /// reload the lines, so they are loaded explicitly and then adjusted.
        /// </summary>
        private void LoadExistingDelivery()
        {
            var loaded = _service.LoadDelivery(_deliveryId);
            if (loaded == null)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.ConsignmentDelivery.NotFound"));
                Close();
                return;
            }

            txtFisNo.Text = loaded.Delivery.SlipNo;
            dateTeslimTarihi.EditValue = loaded.Delivery.DeliveryDate;
            txtTeslimAlan.Text = loaded.Delivery.ReceivedBy;
            memoNotlar.Text = loaded.Delivery.Notes;

            // Kabul fisinin firmasini bul
            var receiptResult = _service.LoadReceipt(loaded.Delivery.ConsignmentReceiptId);
            if (receiptResult != null)
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    if (receiptResult.Receipt.FirmId > 0)
                    {
                        var firm = ctx.firms.FirstOrDefault(f => f.ID == receiptResult.Receipt.FirmId && f.CompanyId == MainForm.ActiveCompanyId);
                        if (firm != null)
                        {
                            _selectedFirmId = firm.ID;
                            btnEditFirmaKod.Text = firm.Code;
                            btnEditFirmaAd.Text = firm.Definition;
                            LoadReceiptsForFirm(firm.ID);
                        }
                    }
                }
            }

            // Assigned after LoadReceiptsForFirm, because that call resets the lookup's EditValue
            // to null.
            lookupKabulFis.EditValue = loaded.Delivery.ConsignmentReceiptId;

            // Kalemleri yukle (mevcut teslim miktarlarini goster)
            LoadReceiptLines();

            // Duzenleme modunda: mevcut teslim satirlarini DeliverQty'ye yaz
            foreach (var dlRow in _lines)
            {
                // The summed earlier deliveries include this delivery's own quantities, so those
                // are taken out. Example: received 10, total delivered 7, of which this slip 3,
                // gives AlreadyDelivered 4, DeliverQty 3, RemainingQty 6. Lines not in this
                // delivery get DeliverQty 0.
                var dl = loaded.Lines.FirstOrDefault(l => l.ConsignmentReceiptLineId == dlRow.ConsignmentReceiptLineId);
                if (dl != null)
                {
                    // Onceki teslim = bu teslimden cikararak hesapla
                    dlRow.AlreadyDelivered -= dl.DeliveredQty; // LoadReceiptLines'te zaten toplam yuklendi
                    dlRow.DeliverQty = dl.DeliveredQty;
                }
                else
                {
                    dlRow.DeliverQty = 0;
                }
            }

            // The row properties raise no change notifications, so the grid is told to refresh
            // after the rows are changed in place.
            _lines.ResetBindings();
        }

        /// <summary>
        /// Asks the document numberer for the next slip number for this company. The request uses a
        /// global scope, yearly reset, and a default template of year plus a six-digit sequence. On
        /// any exception a local number is built instead, from the year and the current Ticks
        /// modulo 100000, zero-padded to six digits.
        /// </summary>
        private void GenerateSlipNo()
        {
            try
            {
                var numberRequest = new DocumentNumberRequest
                {
                    DocumentKey = "CONSIGNMENT_DELIVERY",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = DateTime.Now,
                    ResetPolicy = DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "ET-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                };

                var numResult = new SqlServerDocumentNumberator()
                    .GetNext(MainForm.ConnectionString, numberRequest);
                txtFisNo.Text = numResult.Number;
            }
            catch
            {
                txtFisNo.Text = $"ET-{DateTime.Now:yyyy}-{DateTime.Now.Ticks % 100000:D6}";
            }
        }

        /// <summary>Tek bir teslim satırının UI gösterim verilerini taşır.</summary>
        private class DeliveryLineRow
        {
            public int ConsignmentReceiptLineId { get; set; }
            public int ProductId { get; set; }
            public string ProductName { get; set; }
            public decimal ReceivedQty { get; set; }
            public decimal AlreadyDelivered { get; set; }
            /// <summary>
            /// Computed on each read from the other two fields, so the adjustment made in
            /// LoadExistingDelivery shows up here directly.
            /// </summary>
            public decimal RemainingQty
            {
                get { return ReceivedQty - AlreadyDelivered; }
            }
            /// <summary>
            /// The only value the user edits. Only rows where it is above zero are saved.
            /// </summary>
            public decimal DeliverQty { get; set; }
            public string UnitName { get; set; }
        }

        #endregion
    }
}
