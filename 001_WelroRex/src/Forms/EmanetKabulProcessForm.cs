/*
 * Creates or edits one consignment receipt: a header with slip number, receipt and due dates,
 * firm, optional source invoice and notes, plus an editable grid of product lines with quantity
 * and unit. On load the form takes one of three paths: load a saved receipt, prefill from an
 * invoice, or start empty with a generated slip number. Grid rows live in the BindingList _lines,
 * and product code and name are unbound columns read from _productDisplayCache, so every path that
 * gives a line a ProductId also fills that cache. A firm must be chosen before an invoice can be
 * picked, and changing the firm clears the invoice. Save copies the header and the usable lines
 * into a save model and passes it to EmanetService.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Business.Services;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex.Forms
{
    /// <summary>
    /// Emanet Kabul Fişi İşleme Formu
    /// </summary>
    public class EmanetKabulProcessForm : BaseProcessForm
    {
        // ════════════════════════════════════════════════════════════════════════
        // Dependencies
        // ════════════════════════════════════════════════════════════════════════

        private readonly EmanetService _service;

        // ════════════════════════════════════════════════════════════════════════
        // Fields
        // ════════════════════════════════════════════════════════════════════════

        private int _receiptId;
        /// <summary>
        /// Source invoice of the receipt. It comes from the constructor, the invoice dialog or a
        /// loaded receipt, is cleared by SetSelectedFirm when the firm changes, and is sent as
        /// InvoiceId on save.
        /// </summary>
        private int? _invoiceId;
        /// <summary>
        /// Re-entry guard for btnSave_Click. It is set before any work and reset in the finally
        /// block, so a second click during a save is ignored.
        /// </summary>
        private bool _isProcessing;
        /// <summary>
        /// Null or a value of 0 or less means no firm is chosen, and both save and the invoice
        /// dialog stop with a warning in that case. Only SetSelectedFirm sets it to a real ID.
        /// </summary>
        private int? _selectedFirmId;
        /// <summary>
        /// Grid data source. It is created in InitializeGrid, which is why the load paths must run
        /// after that method.
        /// </summary>
        private BindingList<ConsignmentReceiptLine> _lines;
        /// <summary>
        /// Product ID to code and name, read during painting by GridView_CustomUnboundColumnData.
        /// Entries are added or overwritten and never removed. A line whose product has no entry
        /// shows blank code and name.
        /// </summary>
        private readonly Dictionary<int, ProductDisplayInfo> _productDisplayCache = new Dictionary<int, ProductDisplayInfo>();
        /// <summary>
        /// Active units ordered by name as ID to name pairs, the data source of the unit lookup
        /// column.
        /// </summary>
        private List<KeyValuePair<int, string>> _unitList;
        private RepositoryItemLookUpEdit _repoUnit;
        private System.ComponentModel.IContainer components;

        // ════════════════════════════════════════════════════════════════════════
        // Layout Controls
        // ════════════════════════════════════════════════════════════════════════

        private DevExpress.XtraLayout.LayoutControl layoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup;
        private DevExpress.XtraLayout.LayoutControlItem lciFisNo;
        private DevExpress.XtraLayout.LayoutControlItem lciKabulTarihi;
        private DevExpress.XtraLayout.LayoutControlItem lciSonTeslim;
        private DevExpress.XtraLayout.LayoutControlItem lciFirmaKod;
        private DevExpress.XtraLayout.LayoutControlItem lciFirmaAd;
        private DevExpress.XtraLayout.LayoutControlItem lciFatura;
        private DevExpress.XtraLayout.LayoutControlItem lciNotlar;
        private DevExpress.XtraLayout.LayoutControlItem lciGrid;

        // Editors
        private DevExpress.XtraEditors.TextEdit txtFisNo;
        private DevExpress.XtraEditors.DateEdit dateKabulTarihi;
        private DevExpress.XtraEditors.DateEdit dateSonTeslim;
        private DevExpress.XtraEditors.ButtonEdit btnEditFirmaKod;
        private DevExpress.XtraEditors.ButtonEdit btnEditFirmaAd;
        private DevExpress.XtraEditors.ButtonEdit btnEditFatura;
        private DevExpress.XtraEditors.MemoEdit memoNotlar;
        private DevExpress.XtraGrid.GridControl gridKalemler;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewKalemler;

        // ════════════════════════════════════════════════════════════════════════
        // Form Properties
        // ════════════════════════════════════════════════════════════════════════

        protected override AppPermission? FormModule => AppPermission.Emanet;
        protected override string FormHelpKey => "ConsignmentReceipt";

        // ════════════════════════════════════════════════════════════════════════
        // Constructors
        // ════════════════════════════════════════════════════════════════════════

        public EmanetKabulProcessForm()
            : this(0, null)
        {
        }

        /// <summary>
        /// Opens an existing receipt when receiptId is greater than 0.
        /// </summary>
        public EmanetKabulProcessForm(int receiptId)
            : this(receiptId, null)
        {
        }

        /// <summary>
        /// InitializeComponent runs first so every control exists before any handler can fire. A
        /// receiptId of 0 with a positive invoiceId makes the Load handler prefill from that
        /// invoice.
        /// </summary>
        public EmanetKabulProcessForm(int receiptId, int? invoiceId)
        {
            InitializeComponent();
            _receiptId = receiptId;
            _invoiceId = invoiceId;
            _service = new EmanetService(MainForm.ConnectionString);
        }

        // ════════════════════════════════════════════════════════════════════════
        // Localization
        // ════════════════════════════════════════════════════════════════════════

        protected override void ApplyLocalization()
        {
            // The base class localizes first, then the layout captions are replaced, which
            // overwrites the Turkish captions set in InitializeComponent.
            base.ApplyLocalization();
            lciFisNo.Text = Localization.LanguageManager.T("Form.Consignment.SlipNo") + ":";
            lciKabulTarihi.Text = Localization.LanguageManager.T("Form.Consignment.ReceiptDate") + ":";
            lciSonTeslim.Text = Localization.LanguageManager.T("Form.Consignment.DueDate") + ":";
            lciFirmaKod.Text = Localization.LanguageManager.T("Form.Consignment.FirmCode") + ":";
            lciFirmaAd.Text = Localization.LanguageManager.T("Form.Consignment.FirmName") + ":";
            lciFatura.Text = Localization.LanguageManager.T("Form.Consignment.SourceInvoice") + ":";
            lciNotlar.Text = Localization.LanguageManager.T("Form.Consignment.Notes") + ":";
        }

        // ════════════════════════════════════════════════════════════════════════
        // Event Handlers
        // ════════════════════════════════════════════════════════════════════════

        private void EmanetKabulProcessForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The title follows the mode: edit for a positive receipt ID, new otherwise,
                // including the invoice-prefill case.
                Text = _receiptId > 0
                    ? Localization.LanguageManager.T("Form.Consignment.EditTitle")
                    : Localization.LanguageManager.T("Form.Consignment.NewTitle");

                // These two calls must come before any loader, because loaders call
                // SetSelectedFirm and add rows to _lines, and _lines exists only after
                // InitializeGrid.
                InitializeFirmLookup();
                InitializeGrid();

                // A receipt ID takes precedence over an invoice ID. For example, (12, 40) edits
                // receipt 12 and ignores invoice 40 here, although _invoiceId still holds 40 until
                // the loaded receipt overwrites it.
                if (_receiptId > 0)
                {
                    LoadExistingReceipt();
                }
                else if (_invoiceId.HasValue && _invoiceId.Value > 0)
                {
                    LoadFromInvoice(_invoiceId.Value);
                }
                else
                {
                    NewReceipt();
                }
            }
            catch (Exception ex)
            {
                // Any load failure goes to the shared error handler and the form stays open in
                // whatever state it reached.
                Helpers.AppErrorHandler.Handle(ex, Localization.LanguageManager.T("Form.Consignment.LoadError"));
            }
        }

        protected override void btnSave_Click(object sender, EventArgs e)
        {
            NotifySaveHandlerCalled();

            // Ignores the click while an earlier save is still running.
            if (_isProcessing) return;
            _isProcessing = true;

            try
            {
                // Commits the cell being edited into its ConsignmentReceiptLine, so that the
                // filter below sees the value just typed.
                gridViewKalemler.CloseEditor();
                gridViewKalemler.UpdateCurrentRow();

                // Validation
                if (!_selectedFirmId.HasValue || _selectedFirmId.Value <= 0)
                {
                    // The return leaves the try block, and the finally block still clears
                    // _isProcessing.
                    Helpers.BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.SelectFirm"));
                    return;
                }

                // Detach navigation properties from lines before saving
                var linesToSave = _lines
                    .Where(l => l.ProductId > 0 && l.ReceivedQty > 0)
                    .Select(l => new ConsignmentReceiptLineSaveModel
                    {
                        ProductId = l.ProductId,
                        ReceivedQty = l.ReceivedQty,
                        UnitId = l.UnitId,
                        Notes = l.Notes
                    })
                    .ToList();

                // Only rows with a product and a positive quantity are kept. For example, rows
                // (product 7, qty 2), (product 0, qty 1) and (product 9, qty 0) save only the
                // first. A new receipt sends a null ReceiptId, and an empty receipt date editor
                // falls back to the current time.
                var saveModel = new ConsignmentReceiptSaveModel
                {
                    ReceiptId = _receiptId > 0 ? (int?)_receiptId : null,
                    SlipNo = txtFisNo.Text.Trim(),
                    ReceiptDate = dateKabulTarihi.EditValue as DateTime? ?? DateTime.Now,
                    DueDate = dateSonTeslim.EditValue as DateTime?,
                    FirmId = _selectedFirmId.Value,
                    InvoiceId = _invoiceId,
                    Notes = memoNotlar.Text,
                    CompanyId = MainForm.ActiveCompanyId,
                    CreatedBy = MainForm.ActiveUserLogin,
                    UpdatedBy = MainForm.ActiveUserLogin,
                    Lines = linesToSave
                };

                // The service reports its outcome through Success and an Errors collection rather
                // than by throwing.
                var result = _service.SaveReceipt(saveModel);

                if (result.Success)
                {
                    // The form closes with OK only on success. On failure every error is shown on
                    // its own line and the form stays open for correction.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    Helpers.BravatixMessageBox.ShowError(string.Join("\n", result.Errors));
                }
            }
            catch (Exception ex)
            {
                // Unexpected exceptions, including those from the service, are reported without
                // closing the form.
                Helpers.AppErrorHandler.Handle(ex, Localization.LanguageManager.T("Form.Consignment.SaveError"));
            }
            finally
            {
                // Always runs, so a failed or rejected save never leaves the guard stuck.
                _isProcessing = false;
            }
        }

        /// <summary>
        /// A plain Delete press is swallowed. Only Shift+Delete removes the focused row, after
        /// committing any pending edit and asking for confirmation. The grid's new-item row is
        /// never deleted here.
        /// </summary>
        private void GridViewKalemler_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (!e.Shift)
                {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }

                var view = sender as GridView;
                if (view == null) return;

                // Commits the pending edit first, so the confirmation applies to the row as it
                // currently stands.
                view.CloseEditor();
                view.UpdateCurrentRow();

                if (view.FocusedRowHandle == GridControl.NewItemRowHandle) return;

                if (Helpers.BravatixMessageBox.AskDelete(Localization.LanguageManager.T("Common.DeleteRowConfirm")))
                {
                    view.DeleteRow(view.FocusedRowHandle);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Disposes the components container when present, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        // ════════════════════════════════════════════════════════════════════════
        // Designer Code
        // ════════════════════════════════════════════════════════════════════════

        private void InitializeComponent()
        {
            this.layoutControl = new DevExpress.XtraLayout.LayoutControl();
            this.txtFisNo = new DevExpress.XtraEditors.TextEdit();
            this.dateKabulTarihi = new DevExpress.XtraEditors.DateEdit();
            this.dateSonTeslim = new DevExpress.XtraEditors.DateEdit();
            this.btnEditFirmaKod = new DevExpress.XtraEditors.ButtonEdit();
            this.btnEditFirmaAd = new DevExpress.XtraEditors.ButtonEdit();
            this.btnEditFatura = new DevExpress.XtraEditors.ButtonEdit();
            this.memoNotlar = new DevExpress.XtraEditors.MemoEdit();
            this.gridKalemler = new DevExpress.XtraGrid.GridControl();
            this.gridViewKalemler = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.layoutControlGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lciFisNo = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciKabulTarihi = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciSonTeslim = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciFirmaKod = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciFirmaAd = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciFatura = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciNotlar = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciGrid = new DevExpress.XtraLayout.LayoutControlItem();

            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).BeginInit();
            this.layoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtFisNo.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateKabulTarihi.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateKabulTarihi.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateSonTeslim.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateSonTeslim.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirmaKod.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirmaAd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFatura.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoNotlar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridKalemler)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewKalemler)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFisNo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciKabulTarihi)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciSonTeslim)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFirmaKod)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFirmaAd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFatura)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciNotlar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciGrid)).BeginInit();
            this.SuspendLayout();

            // ════════════════════════════════════════════════════════════════
            // layoutControl
            // ════════════════════════════════════════════════════════════════
            this.layoutControl.Controls.Add(this.txtFisNo);
            this.layoutControl.Controls.Add(this.dateKabulTarihi);
            this.layoutControl.Controls.Add(this.dateSonTeslim);
            this.layoutControl.Controls.Add(this.btnEditFirmaKod);
            this.layoutControl.Controls.Add(this.btnEditFirmaAd);
            this.layoutControl.Controls.Add(this.btnEditFatura);
            this.layoutControl.Controls.Add(this.memoNotlar);
            this.layoutControl.Controls.Add(this.gridKalemler);
            this.layoutControl.Dock = DockStyle.Fill;
            this.layoutControl.Root = this.layoutControlGroup;
            this.layoutControl.Name = "layoutControl";

            // ════════════════════════════════════════════════════════════════
            // txtFisNo
            // ════════════════════════════════════════════════════════════════
            this.txtFisNo.Name = "txtFisNo";
            this.txtFisNo.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // dateKabulTarihi
            // ════════════════════════════════════════════════════════════════
            this.dateKabulTarihi.Name = "dateKabulTarihi";
            this.dateKabulTarihi.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dateKabulTarihi.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.dateKabulTarihi.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dateKabulTarihi.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.dateKabulTarihi.Properties.Mask.EditMask = "dd.MM.yyyy";
            this.dateKabulTarihi.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // dateSonTeslim
            // ════════════════════════════════════════════════════════════════
            this.dateSonTeslim.Name = "dateSonTeslim";
            this.dateSonTeslim.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
            this.dateSonTeslim.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dateSonTeslim.Properties.DisplayFormat.FormatString = "dd.MM.yyyy";
            this.dateSonTeslim.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            this.dateSonTeslim.Properties.EditFormat.FormatString = "dd.MM.yyyy";
            this.dateSonTeslim.Properties.Mask.EditMask = "dd.MM.yyyy";
            this.dateSonTeslim.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // btnEditFirmaKod
            // ════════════════════════════════════════════════════════════════
            this.btnEditFirmaKod.Name = "btnEditFirmaKod";
            this.btnEditFirmaKod.Properties.TextEditStyle = TextEditStyles.Standard;
            this.btnEditFirmaKod.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
            {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            });
            this.btnEditFirmaKod.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // btnEditFirmaAd
            // ════════════════════════════════════════════════════════════════
            this.btnEditFirmaAd.Name = "btnEditFirmaAd";
            this.btnEditFirmaAd.Properties.TextEditStyle = TextEditStyles.Standard;
            this.btnEditFirmaAd.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
            {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            });
            this.btnEditFirmaAd.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // btnEditFatura
            // ════════════════════════════════════════════════════════════════
            this.btnEditFatura.Name = "btnEditFatura";
            this.btnEditFatura.Properties.TextEditStyle = TextEditStyles.Standard;
            this.btnEditFatura.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[]
            {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)
            });
            this.btnEditFatura.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // memoNotlar
            // ════════════════════════════════════════════════════════════════
            this.memoNotlar.Name = "memoNotlar";
            this.memoNotlar.StyleController = this.layoutControl;

            // ════════════════════════════════════════════════════════════════
            // gridKalemler
            // ════════════════════════════════════════════════════════════════
            this.gridKalemler.MainView = this.gridViewKalemler;
            this.gridKalemler.ViewCollection.AddRange(new BaseView[] { this.gridViewKalemler });
            this.gridKalemler.Name = "gridKalemler";
            this.gridViewKalemler.GridControl = this.gridKalemler;
            this.gridViewKalemler.Name = "gridViewKalemler";
            this.gridViewKalemler.OptionsView.ShowGroupPanel = false;
            this.gridViewKalemler.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            this.gridViewKalemler.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.True;
            this.gridViewKalemler.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GridViewKalemler_KeyDown);

            // ════════════════════════════════════════════════════════════════
            // layoutControlGroup
            // ════════════════════════════════════════════════════════════════
            this.layoutControlGroup.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup.GroupBordersVisible = false;
            this.layoutControlGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lciFisNo,
            this.lciKabulTarihi,
            this.lciSonTeslim,
            this.lciFirmaKod,
            this.lciFirmaAd,
            this.lciFatura,
            this.lciNotlar,
            this.lciGrid});
            this.layoutControlGroup.Name = "Root";
            this.layoutControlGroup.TextVisible = false;

            // ════════════════════════════════════════════════════════════════
            // lciFisNo - Row1 Col1
            // ════════════════════════════════════════════════════════════════
            this.lciFisNo.Control = this.txtFisNo;
            this.lciFisNo.Location = new Point(0, 0);
            this.lciFisNo.Name = "lciFisNo";
            this.lciFisNo.Size = new Size(300, 24);
            this.lciFisNo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciFisNo.MinSize = new Size(250, 24);
            this.lciFisNo.MaxSize = new Size(350, 24);
            this.lciFisNo.Text = "Fiş No:";
            this.lciFisNo.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciKabulTarihi - Row1 Col2
            // ════════════════════════════════════════════════════════════════
            this.lciKabulTarihi.Control = this.dateKabulTarihi;
            this.lciKabulTarihi.Location = new Point(300, 0);
            this.lciKabulTarihi.Name = "lciKabulTarihi";
            this.lciKabulTarihi.Size = new Size(300, 24);
            this.lciKabulTarihi.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciKabulTarihi.MinSize = new Size(250, 24);
            this.lciKabulTarihi.MaxSize = new Size(350, 24);
            this.lciKabulTarihi.Text = "Kabul Tarihi:";
            this.lciKabulTarihi.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciSonTeslim - Row1 Col3
            // ════════════════════════════════════════════════════════════════
            this.lciSonTeslim.Control = this.dateSonTeslim;
            this.lciSonTeslim.Location = new Point(600, 0);
            this.lciSonTeslim.Name = "lciSonTeslim";
            this.lciSonTeslim.Size = new Size(280, 24);
            this.lciSonTeslim.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciSonTeslim.MinSize = new Size(250, 24);
            this.lciSonTeslim.MaxSize = new Size(350, 24);
            this.lciSonTeslim.Text = "Son Teslim:";
            this.lciSonTeslim.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciFirmaKod - Row2 Col1
            // ════════════════════════════════════════════════════════════════
            this.lciFirmaKod.Control = this.btnEditFirmaKod;
            this.lciFirmaKod.Location = new Point(0, 24);
            this.lciFirmaKod.Name = "lciFirmaKod";
            this.lciFirmaKod.Size = new Size(300, 24);
            this.lciFirmaKod.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciFirmaKod.MinSize = new Size(250, 24);
            this.lciFirmaKod.MaxSize = new Size(350, 24);
            this.lciFirmaKod.Text = "Firma Kodu:";
            this.lciFirmaKod.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciFirmaAd - Row2 Col2-3
            // ════════════════════════════════════════════════════════════════
            this.lciFirmaAd.Control = this.btnEditFirmaAd;
            this.lciFirmaAd.Location = new Point(300, 24);
            this.lciFirmaAd.Name = "lciFirmaAd";
            this.lciFirmaAd.Size = new Size(580, 24);
            this.lciFirmaAd.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciFirmaAd.MinSize = new Size(350, 24);
            this.lciFirmaAd.MaxSize = new Size(0, 24);
            this.lciFirmaAd.Text = "Firma Adı:";
            this.lciFirmaAd.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciFatura - Row3 Col1
            // ════════════════════════════════════════════════════════════════
            this.lciFatura.Control = this.btnEditFatura;
            this.lciFatura.Location = new Point(0, 48);
            this.lciFatura.Name = "lciFatura";
            this.lciFatura.Size = new Size(300, 24);
            this.lciFatura.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciFatura.MinSize = new Size(250, 24);
            this.lciFatura.MaxSize = new Size(350, 24);
            this.lciFatura.Text = "Kaynak Fatura:";
            this.lciFatura.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciNotlar - Row3 Col2-3
            // ════════════════════════════════════════════════════════════════
            this.lciNotlar.Control = this.memoNotlar;
            this.lciNotlar.Location = new Point(300, 48);
            this.lciNotlar.Name = "lciNotlar";
            this.lciNotlar.Size = new Size(580, 50);
            this.lciNotlar.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.lciNotlar.MinSize = new Size(300, 50);
            this.lciNotlar.MaxSize = new Size(0, 50);
            this.lciNotlar.Text = "Notlar:";
            this.lciNotlar.TextSize = new Size(75, 13);

            // ════════════════════════════════════════════════════════════════
            // lciGrid - Row4 Full
            // ════════════════════════════════════════════════════════════════
            this.lciGrid.Control = this.gridKalemler;
            this.lciGrid.Location = new Point(0, 98);
            this.lciGrid.Name = "lciGrid";
            this.lciGrid.Size = new Size(880, 400);
            this.lciGrid.TextVisible = false;

            // ════════════════════════════════════════════════════════════════
            // EmanetKabulProcessForm
            // ════════════════════════════════════════════════════════════════
            this.Controls.Add(this.layoutControl);
            this.Name = "EmanetKabulProcessForm";
            this.Text = "Emanet Kabul Fişi";
            this.ClientSize = new Size(900, 580);
            this.Load += new EventHandler(this.EmanetKabulProcessForm_Load);

            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFisNo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciKabulTarihi)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciSonTeslim)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFirmaKod)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFirmaAd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciFatura)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciNotlar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtFisNo.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateKabulTarihi.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateKabulTarihi.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateSonTeslim.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateSonTeslim.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirmaKod.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFirmaAd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnEditFatura.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.memoNotlar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridKalemler)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewKalemler)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl)).EndInit();
            this.layoutControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        // ════════════════════════════════════════════════════════════════════════
        // Grid Initialization
        // ════════════════════════════════════════════════════════════════════════

        private void InitializeGrid()
        {
            // Units are read once per form load with a short-lived context that is disposed right
            // after the query.
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The first ToList pulls the anonymous rows into memory, because LINQ to Entities
                // cannot translate the KeyValuePair constructor into SQL.
                _unitList = context.units.Where(u => u.IsActive).OrderBy(u => u.Name)
                    .Select(u => new { u.ID, u.Name }).ToList().Select(u => new KeyValuePair<int, string>(u.ID, u.Name)).ToList();
            }

            // The lookup stores the unit ID (Key) in UnitId and displays the unit name (Value).
            _repoUnit = new RepositoryItemLookUpEdit();
            _repoUnit.DataSource = _unitList;
            _repoUnit.DisplayMember = "Value";
            _repoUnit.ValueMember = "Key";
            _repoUnit.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Value",
                Localization.LanguageManager.T("Form.Consignment.Unit"), 120));
            // An empty NullText shows a blank cell when a line has no unit value, instead of the
            // default placeholder text.
            _repoUnit.NullText = string.Empty;
            gridKalemler.RepositoryItems.Add(_repoUnit);

            // The code and name columns get separate button editors that share the click and key
            // handlers but use different validators: an exact code match versus an exact name
            // match with a picker fallback.
            var repoBtnCode = GridHelper.CreateButtonEditRepository(RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditCode_Validating);
            gridKalemler.RepositoryItems.Add(repoBtnCode);
            var repoBtnName = GridHelper.CreateButtonEditRepository(RepoButtonEdit_ButtonClick, RepoButtonEdit_KeyDown, RepoButtonEditName_Validating);
            gridKalemler.RepositoryItems.Add(repoBtnName);

            // Each call creates a new list and rebinds the grid to it.
            _lines = new BindingList<ConsignmentReceiptLine>();
            gridKalemler.DataSource = _lines;

            GridHelper.ConfigureBaseGrid(gridViewKalemler);
            gridViewKalemler.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.True;
            // Overrides the designer's True, so rows are removed only through the Shift+Delete
            // path in GridViewKalemler_KeyDown.
            gridViewKalemler.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            gridViewKalemler.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;

            // Supplies the values of the unbound ProductCode and ProductName columns from the
            // cache.
            gridViewKalemler.CustomUnboundColumnData += GridView_CustomUnboundColumnData;

            // Clears any columns the grid generated, so only the columns defined below exist and
            // in this order.
            gridViewKalemler.Columns.Clear();

            // These key columns stay bound but hidden.
            gridViewKalemler.Columns.AddField("ID").Visible = false;
            gridViewKalemler.Columns.AddField("ConsignmentReceiptId").Visible = false;
            gridViewKalemler.Columns.AddField("ProductId").Visible = false;

            // Unbound column: the line type is not read for it. Its text comes from
            // _productDisplayCache, and typing in it drives the code validator.
            var colProductCode = gridViewKalemler.Columns.AddField("ProductCode");
            colProductCode.Caption = Localization.LanguageManager.T("Common.ItemCode");
            colProductCode.UnboundType = DevExpress.Data.UnboundColumnType.String;
            colProductCode.ColumnEdit = repoBtnCode;
            colProductCode.VisibleIndex = 0;
            colProductCode.Width = 100;

            var colProductName = gridViewKalemler.Columns.AddField("ProductName");
            colProductName.Caption = Localization.LanguageManager.T("Common.Item");
            colProductName.UnboundType = DevExpress.Data.UnboundColumnType.String;
            colProductName.ColumnEdit = repoBtnName;
            colProductName.VisibleIndex = 1;
            colProductName.Width = 250;

            // N3 shows three decimals, so 2.5 displays as 2.500 with the current culture's
            // separators.
            var colReceivedQty = gridViewKalemler.Columns.AddField("ReceivedQty");
            colReceivedQty.Caption = Localization.LanguageManager.T("Form.Consignment.ReceivedQty");
            colReceivedQty.VisibleIndex = 2;
            colReceivedQty.Width = 110;
            colReceivedQty.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colReceivedQty.DisplayFormat.FormatString = "N3";

            var colUnitId = gridViewKalemler.Columns.AddField("UnitId");
            colUnitId.Caption = Localization.LanguageManager.T("Form.Consignment.Unit");
            colUnitId.ColumnEdit = _repoUnit;
            colUnitId.VisibleIndex = 3;
            colUnitId.Width = 100;

            var colNotes = gridViewKalemler.Columns.AddField("Notes");
            colNotes.Caption = Localization.LanguageManager.T("Form.Consignment.Notes");
            colNotes.VisibleIndex = 4;
            colNotes.Width = 250;
        }

        /// <summary>
        /// Fills code or name only when the row has a ProductId above 0 and a cache entry.
        /// Otherwise e.Value is left unset and the cell paints blank. For example, ProductId 15
        /// cached as ("P-15", "Bolt") shows "P-15" in the code column and "Bolt" in the name
        /// column.
        /// </summary>
        private void GridView_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            var row = e.Row as ConsignmentReceiptLine;
            if (row == null) return;

            var fieldName = e.Column.FieldName;
            if (fieldName == "ProductCode" || fieldName == "ProductName")
            {
                ProductDisplayInfo info;
                if (row.ProductId > 0 && _productDisplayCache.TryGetValue(row.ProductId, out info))
                {
                    e.Value = fieldName == "ProductCode" ? info.Code : info.Name;
                }
            }
        }

        // ════════════════════════════════════════════════════════════════════════
        // Line Creation
        // ════════════════════════════════════════════════════════════════════════

        private ConsignmentReceiptLine CreateNewLine(int currentCount)
        {
            // New rows start with quantity 1 and ProductId 0, so save skips them until a product
            // is chosen.
            return new ConsignmentReceiptLine
            {
                ReceivedQty = 1
            };
        }

        // ════════════════════════════════════════════════════════════════════════
        // Fill Line From Product
        // ════════════════════════════════════════════════════════════════════════

        private void FillLineFromProduct(ConsignmentReceiptLine line, Product product, SuiteDbContext context)
        {
            // Sets the product, caches its display text so painting needs no database query, then
            // picks a unit. The caller owns the context and disposes it.
            line.ProductId = product.ID;
            
            // Cache display info preventing DB rounds during paint
            _productDisplayCache[product.ID] = new ProductDisplayInfo { Code = product.Code, Name = product.Name };

            // Only active product-unit rows count, and only the two needed fields are fetched.
            var productUnitsProjection = context.productUnits
                .Where(x => x.ProductId == product.ID && x.IsActive)
                .Select(x => new { x.UnitId, x.IsBaseUnit })
                .ToList();

            // With exactly one active unit, that unit is chosen whether or not it is the base
            // unit.
            if (productUnitsProjection.Count == 1)
            {
                // Tek birim var -> direkt sec
                line.UnitId = productUnitsProjection[0].UnitId;
            }
            else if (productUnitsProjection.Count > 1)
            {
                // Cok birim var -> BASE birimi olani sec, yoksa ilkini
                var baseUnit = productUnitsProjection.FirstOrDefault(x => x.IsBaseUnit);
                // With several units the base unit wins, otherwise the first row returned. For
                // example, {(3, not base), (8, base)} gives 8, and {(3, no), (4, no)} gives 3.
                line.UnitId = baseUnit != null ? baseUnit.UnitId : productUnitsProjection[0].UnitId;
            }
            else
            {
                // Yedek: Eski hesabi ProductUnit'te yoksa
                if (!string.IsNullOrEmpty(product.Unit))
                {
                    // With no product-unit rows, the product's Unit text is matched by exact name
                    // against active units. FirstOrDefault yields 0 when nothing matches.
                    var unitId = context.units
                        .Where(u => u.Name == product.Unit && u.IsActive)
                        .Select(u => u.ID)
                        .FirstOrDefault();
                    // On a 0 result the line keeps its previous UnitId.
                    if (unitId > 0)
                    {
                        line.UnitId = unitId;
                    }
                }
            }
        }

        // ════════════════════════════════════════════════════════════════════════
        // Repository Events
        // ════════════════════════════════════════════════════════════════════════

        private void RepoButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // GridHelper.EnsureRealRow gets CreateNewLine as the factory for new lines. The
            // focused row is read only after this call.
            GridHelper.EnsureRealRow(gridKalemler, gridViewKalemler, _lines, i => CreateNewLine(i));

            var line = gridViewKalemler.GetFocusedRow() as ConsignmentReceiptLine;
            if (line == null) return;

            // Ends the in-cell edit before the modal product picker opens.
            gridViewKalemler.CloseEditor();

            using (var f = new ProductListForSelect())
            {
                f.ForcedItemType = 1;
                f.StartPosition = FormStartPosition.CenterParent;
                f.Text = Localization.LanguageManager.T("Common.ItemSelect");

                // The line changes only if the dialog returns OK, an ID was chosen and that
                // product still exists. Any other outcome leaves it untouched.
                if (f.ShowDialog(this) == DialogResult.OK)
                {
                    if (f.SelectedProductId.HasValue)
                    {
                        using (var context = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            var product = context.products.Find(f.SelectedProductId.Value);
                            if (product != null)
                            {
                                FillLineFromProduct(line, product, context);
                                // RefreshRow repaints the unbound code and name from the freshly
                                // filled cache, and UpdateCurrentRow commits the changed line.
                                gridViewKalemler.RefreshRow(gridViewKalemler.FocusedRowHandle);
                                gridViewKalemler.UpdateCurrentRow();
                            }
                        }
                    }
                }
            }
        }

        private void RepoButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // F3, Enter and F4 open the same picker as the button. The event args are passed as
            // null because the click handler does not read them.
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                RepoButtonEdit_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// An empty code does nothing. An exact code match fills the line. No match leaves the line
        /// as it was and does not cancel validation, so the cell can still be left.
        /// </summary>
        private void RepoButtonEditCode_Validating(object sender, CancelEventArgs e)
        {
            var editor = sender as ButtonEdit;
            if (editor == null) return;

            var code = editor.Text?.Trim();
            if (string.IsNullOrEmpty(code)) return;

            var line = gridViewKalemler.GetFocusedRow() as ConsignmentReceiptLine;
            if (line == null) return;

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Exact, case-as-stored match on Code. If several products share a code, the first
                // row the database returns is used.
                var product = context.products.FirstOrDefault(p => p.Code == code);
                if (product != null)
                {
                    FillLineFromProduct(line, product, context);
                    gridViewKalemler.RefreshRow(gridViewKalemler.FocusedRowHandle);
                }
            }
        }

        /// <summary>
        /// Tries an exact product-name match first. If none is found, it opens the picker
        /// pre-filtered with the typed text and keeps focus in the cell when nothing is picked. An
        /// empty name passes without any change.
        /// </summary>
        private void RepoButtonEditName_Validating(object sender, CancelEventArgs e)
        {
            var editor = sender as ButtonEdit;
            if (editor == null) return;

            var name = editor.Text?.Trim();
            var line = gridViewKalemler.GetFocusedRow() as ConsignmentReceiptLine;
            if (line == null) return;

            if (!string.IsNullOrEmpty(name))
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var product = context.products.FirstOrDefault(p => p.Name == name);
                    if (product != null)
                    {
                        FillLineFromProduct(line, product, context);
                        gridViewKalemler.RefreshRow(gridViewKalemler.FocusedRowHandle);
                        gridViewKalemler.UpdateCurrentRow();
                    }
                    else
                    {
                        // Closes the editor and processes pending window messages so the grid
                        // settles before the modal picker is shown.
                        gridViewKalemler.CloseEditor();
                        System.Windows.Forms.Application.DoEvents();

                        var f = new ProductListForSelect();
                        f.ForcedItemType = 1;
                        f.SearchText = name;
                        f.StartPosition = FormStartPosition.CenterParent;
                        // The dialog title includes the typed text in quotes, followed by the
                        // localized not-found text.
                        f.Text = Localization.LanguageManager.T("Common.ItemSelect") + " - '" + name + "' " + Localization.LanguageManager.T("Common.NotFound");

                        if (f.ShowDialog(this) == DialogResult.OK)
                        {
                            if (f.SelectedProductId.HasValue)
                            {
                                using (var context2 = new SuiteDbContext(MainForm.ConnectionString))
                                {
                                    var selected = context2.products.Find(f.SelectedProductId.Value);
                                    if (selected != null)
                                    {
                                        FillLineFromProduct(line, selected, context2);
                                        gridViewKalemler.RefreshRow(gridViewKalemler.FocusedRowHandle);
                                        gridViewKalemler.UpdateCurrentRow();
                                    }
                                }
                                // Once an ID is returned, validation is accepted even if Find does
                                // not locate that product.
                                e.Cancel = false;
                                return;
                            }
                        }

                        // The dialog was cancelled or closed without a selection, so focus stays
                        // in the name cell.
                        e.Cancel = true;
                    }
                }
            }
        }

        // ════════════════════════════════════════════════════════════════════════
        // Firm Lookup
        // ════════════════════════════════════════════════════════════════════════

        private void InitializeFirmLookup()
        {
            // Code and name editors share the picker handlers, but only the code editor validates
            // typed text. The invoice editor has its own handlers.
            btnEditFirmaKod.ButtonClick += BtnEditFirma_ButtonClick;
            btnEditFirmaAd.ButtonClick += BtnEditFirma_ButtonClick;
            btnEditFirmaKod.KeyDown += BtnEditFirma_KeyDown;
            btnEditFirmaAd.KeyDown += BtnEditFirma_KeyDown;
            btnEditFirmaKod.Validating += BtnEditFirmaKod_Validating;

            btnEditFatura.ButtonClick += BtnEditFatura_ButtonClick;
            btnEditFatura.KeyDown += BtnEditFatura_KeyDown;
        }

        private void BtnEditFirma_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            OpenFirmSelectDialog();
        }

        private void BtnEditFirma_KeyDown(object sender, KeyEventArgs e)
        {
            // Only F3 and F4 open the firm picker. Enter is not mapped here, unlike in the grid's
            // product editors.
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.F4)
            {
                OpenFirmSelectDialog();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A blank code clears the firm ID and the displayed name. _invoiceId and the invoice text
        /// are not touched on this path.
        /// </summary>
        private void BtnEditFirmaKod_Validating(object sender, CancelEventArgs e)
        {
            var code = btnEditFirmaKod.Text?.Trim();
            if (string.IsNullOrEmpty(code))
            {
                _selectedFirmId = null;
                btnEditFirmaAd.Text = string.Empty;
                return;
            }

            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var companyId = MainForm.ActiveCompanyId;
                // The firm must belong to the active company, so a code that exists only under
                // another company counts as not found.
                var firm = context.firms
                    .FirstOrDefault(f => f.Code == code && f.CompanyId == companyId);
                if (firm != null)
                {
                    SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                }
                else
                {
                    // An unknown code clears the firm and opens the picker. Until a firm is
                    // chosen, the typed code remains in the editor while _selectedFirmId is null.
                    _selectedFirmId = null;
                    OpenFirmSelectDialog();
                }
            }
        }

        private void OpenFirmSelectDialog()
        {
            // The picker returns only an ID. It is read again with the active-company filter, so a
            // firm from another company is ignored.
            using (var firmSelect = new FirmListForSelect())
            {
                firmSelect.StartPosition = FormStartPosition.CenterParent;
                if (firmSelect.ShowDialog(this) == DialogResult.OK && firmSelect.SeciliFirmaID > 0)
                {
                    using (var context = new SuiteDbContext(MainForm.ConnectionString))
                    {
                        var companyId = MainForm.ActiveCompanyId;
                        var firm = context.firms
                            .FirstOrDefault(f => f.ID == firmSelect.SeciliFirmaID && f.CompanyId == companyId);
                        if (firm != null)
                        {
                            SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A firm change clears the invoice, because invoices are listed per firm. Reselecting the
        /// same firm keeps it. For example, firm 5 with invoice 40 becomes firm 6 with no invoice,
        /// while firm 5 to firm 5 keeps 40. Callers that also set an invoice must call this first.
        /// </summary>
        private void SetSelectedFirm(int firmId, string code, string name)
        {
            if (_selectedFirmId != firmId)
            {
                _invoiceId = null;
                btnEditFatura.Text = string.Empty;
            }
            _selectedFirmId = firmId;
            btnEditFirmaKod.Text = code;
            btnEditFirmaAd.Text = name;
        }

        // ════════════════════════════════════════════════════════════════════════
        // Invoice Lookup
        // ════════════════════════════════════════════════════════════════════════

        private void BtnEditFatura_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            OpenInvoiceSelectDialog();
        }

        private void BtnEditFatura_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.F4)
            {
                OpenInvoiceSelectDialog();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Requires a firm. It lists that firm's invoices with Status true, newest first, in a
        /// dialog built here, and on a choice calls SetSelectedInvoice, which replaces the grid
        /// lines.
        /// </summary>
        private void OpenInvoiceSelectDialog()
        {
            if (!_selectedFirmId.HasValue || _selectedFirmId.Value <= 0)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Validation.SelectFirm"));
                return;
            }

            List<InvoiceSelectItem> invoices;
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Only the four display fields are projected, so the dialog never holds invoice
                // entities.
                invoices = context.invoices
                    .Where(i => i.FirmId == _selectedFirmId.Value && i.Status)
                    .OrderByDescending(i => i.InvoiceDate)
                    .Select(i => new InvoiceSelectItem
                    {
                        ID = i.ID,
                        InvoiceNumber = i.InvoiceNumber,
                        InvoiceDate = i.InvoiceDate,
                        InvoiceType = i.InvoiceType
                    })
                    .ToList();
            }

            // With no matching invoices, a warning is shown and no dialog opens.
            if (invoices.Count == 0)
            {
                BravatixMessageBox.ShowWarning(Localization.LanguageManager.T("Form.Consignment.NoInvoicesForFirm"));
                return;
            }

            // The dialog and its grid and button are built in code, and the using block disposes
            // them after ShowDialog returns.
            using (var form = new DevExpress.XtraEditors.XtraForm())
            {
                form.Text = Localization.LanguageManager.T("Form.Consignment.SelectInvoice");
                form.Size = new Size(600, 400);
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.FormBorderStyle = FormBorderStyle.Sizable;

                var grid = new DevExpress.XtraGrid.GridControl();
                var gridView = new GridView();
                grid.MainView = gridView;
                grid.ViewCollection.Add(gridView);
                grid.Dock = DockStyle.Fill;
                grid.DataSource = invoices;

                gridView.GridControl = grid;
                GridHelper.ConfigureBaseGrid(gridView);
                gridView.OptionsBehavior.Editable = false;
                gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
                gridView.OptionsView.ColumnAutoWidth = true;
                gridView.OptionsSelection.EnableAppearanceFocusedRow = true;

                gridView.Columns.Clear();

                var colInvoiceNumber = gridView.Columns.AddField("InvoiceNumber");
                colInvoiceNumber.Caption = Localization.LanguageManager.T("Entity.Invoice.InvoiceNumber");
                colInvoiceNumber.VisibleIndex = 0;
                colInvoiceNumber.Width = 150;

                var colInvoiceDate = gridView.Columns.AddField("InvoiceDate");
                colInvoiceDate.Caption = Localization.LanguageManager.T("Entity.Invoice.InvoiceDate");
                colInvoiceDate.VisibleIndex = 1;
                colInvoiceDate.Width = 100;
                colInvoiceDate.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
                colInvoiceDate.DisplayFormat.FormatString = "dd.MM.yyyy";

                var colInvoiceType = gridView.Columns.AddField("InvoiceTypeName");
                colInvoiceType.Caption = Localization.LanguageManager.T("Entity.Invoice.InvoiceType");
                colInvoiceType.VisibleIndex = 2;
                colInvoiceType.Width = 120;

                // Captured by both handlers below. It stays 0 unless a row is chosen, so closing
                // the dialog with its close box selects nothing.
                int selectedId = 0;
                // Double-clicking a row and pressing the select button do the same thing: record
                // the focused row's ID and close with OK.
                grid.DoubleClick += (s, ev) =>
                {
                    var item = gridView.GetFocusedRow() as InvoiceSelectItem;
                    if (item != null)
                    {
                        selectedId = item.ID;
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                    }
                };

                var btnSelect = new SimpleButton();
                btnSelect.Text = Localization.LanguageManager.T("Common.Select");
                btnSelect.Dock = DockStyle.Bottom;
                btnSelect.Height = 30;
                btnSelect.Click += (s, ev) =>
                {
                    var item = gridView.GetFocusedRow() as InvoiceSelectItem;
                    if (item != null)
                    {
                        selectedId = item.ID;
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                    }
                };

                // Adding the grid first puts it at index 0, so the fill-docked grid takes the
                // space left over after the bottom-docked button.
                form.Controls.Add(grid);
                form.Controls.Add(btnSelect);

                // Both conditions must hold. An OK result with selectedId 0 does nothing.
                if (form.ShowDialog(this) == DialogResult.OK && selectedId > 0)
                {
                    SetSelectedInvoice(selectedId);
                }
            }
        }

        /// <summary>
        /// Replaces every grid line with the invoice's detail rows that have a product, copying
        /// quantity and unit (0 when the detail has none). A missing invoice returns before
        /// anything changes.
        /// </summary>
        private void SetSelectedInvoice(int invoiceId)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var invoice = context.invoices.Find(invoiceId);
                if (invoice == null) return;

                _invoiceId = invoiceId;
                btnEditFatura.Text = invoice.InvoiceNumber;

                var details = context.invoiceDetails
                    .Where(d => d.InvoiceId == invoiceId && d.ProductId.HasValue)
                    .ToList();

                // The distinct IDs feed one Contains query, which becomes a single SQL IN list
                // instead of one query per product.
                var detProductIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();

                var products = context.products.Where(p => detProductIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToList();

                // The cache is filled before the rows are added, so the first repaint already
                // shows codes and names.
                foreach (var p in products)
                {
                    _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
                }

                // Change notifications are off while clearing and refilling, so the grid does not
                // redraw for every row.
                _lines.RaiseListChangedEvents = false;
                _lines.Clear();

                foreach (var det in details)
                {
                    _lines.Add(new ConsignmentReceiptLine
                    {
                        ProductId = det.ProductId.GetValueOrDefault(),
                        ReceivedQty = det.Quantity,
                        UnitId = det.Unit.GetValueOrDefault()
                    });
                }

                // Turns notifications back on, and ResetBindings tells the grid to reload the
                // whole list once.
                _lines.RaiseListChangedEvents = true;
                _lines.ResetBindings();
            }
        }

        // ════════════════════════════════════════════════════════════════════════
        // Load Data
        // ════════════════════════════════════════════════════════════════════════

        private void LoadExistingReceipt()
        {
            // An unknown receipt shows an error and closes the form while it is still loading.
            var result = _service.LoadReceipt(_receiptId);
            if (result == null)
            {
                Helpers.BravatixMessageBox.ShowError(Localization.LanguageManager.T("Form.Consignment.NotFound"));
                Close();
                return;
            }

            // Header editors are filled directly from the loaded receipt.
            txtFisNo.Text = result.Receipt.SlipNo;
            dateKabulTarihi.EditValue = result.Receipt.ReceiptDate;
            dateSonTeslim.EditValue = result.Receipt.DueDate;
            memoNotlar.Text = result.Receipt.Notes;
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                // The firm is looked up under the active company. If it is not found,
                // _selectedFirmId stays null and save will require a firm to be chosen.
                if (result.Receipt.FirmId > 0)
                {
                    var companyId = MainForm.ActiveCompanyId;
                    var firm = context.firms.FirstOrDefault(f => f.ID == result.Receipt.FirmId && f.CompanyId == companyId);
                    if (firm != null)
                        SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                }

                // This is set after SetSelectedFirm, which clears _invoiceId when the firm changes
                // from null to the loaded one.
                if (result.Receipt.InvoiceId.HasValue)
                {
                    _invoiceId = result.Receipt.InvoiceId;
                    var invoice = context.invoices.Find(result.Receipt.InvoiceId.Value);
                    // If the stored invoice no longer exists, the editor shows blank but
                    // _invoiceId keeps the stored ID.
                    btnEditFatura.Text = invoice?.InvoiceNumber ?? string.Empty;
                }

                // Display data for every referenced product is fetched in one query before the
                // lines are added, so the unbound columns resolve on the first paint.
                var productIds = result.Lines.Where(l => l.ProductId > 0).Select(l => l.ProductId).Distinct().ToList();
                var products = context.products.Where(p => productIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToList();

                foreach (var p in products)
                {
                    _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
                }
            }

            // Appends the loaded lines to the empty list from InitializeGrid with notifications
            // off, then triggers one reset.
            _lines.RaiseListChangedEvents = false;
            foreach (var line in result.Lines)
            {
                _lines.Add(line);
            }
            _lines.RaiseListChangedEvents = true;
            _lines.ResetBindings();
        }

        /// <summary>
        /// Fills firm, invoice and lines from the invoice, then generates a slip number and sets
        /// today's receipt date. If the invoice is not found, the method returns before the slip
        /// number and date are set.
        /// </summary>
        private void LoadFromInvoice(int invoiceId)
        {
            using (var context = new SuiteDbContext(MainForm.ConnectionString))
            {
                var invoice = context.invoices.Find(invoiceId);
                if (invoice == null) return;

                if (invoice.FirmId.HasValue)
                {
                    // The firm is set before _invoiceId below, because SetSelectedFirm clears the
                    // invoice whenever the firm changes.
                    var firm = context.firms.FirstOrDefault(f => f.ID == invoice.FirmId.Value && f.CompanyId == MainForm.ActiveCompanyId);
                    if (firm != null)
                        SetSelectedFirm(firm.ID, firm.Code, firm.Definition);
                }

                _invoiceId = invoiceId;
                btnEditFatura.Text = invoice.InvoiceNumber;

                // Only detail rows with a product become lines. Quantity is copied as is and a
                // missing unit becomes 0.
                var details = context.invoiceDetails
                    .Where(d => d.InvoiceId == invoiceId && d.ProductId.HasValue)
                    .ToList();

                var detProductIds = details.Where(d => d.ProductId.HasValue).Select(d => d.ProductId.Value).Distinct().ToList();

                var products = context.products.Where(p => detProductIds.Contains(p.ID))
                    .Select(p => new { p.ID, p.Code, p.Name })
                    .ToList();

                foreach (var p in products)
                {
                    _productDisplayCache[p.ID] = new ProductDisplayInfo { Code = p.Code, Name = p.Name };
                }

                // Notifications stay on here, so the grid receives one change event per added
                // line.
                foreach (var det in details)
                {
                    _lines.Add(new ConsignmentReceiptLine
                    {
                        ProductId = det.ProductId.GetValueOrDefault(),
                        ReceivedQty = det.Quantity,
                        UnitId = det.Unit.GetValueOrDefault()
                    });
                }
            }

            // A new slip number and the current date are set for every invoice-based receipt.
            GenerateSlipNo();
            dateKabulTarihi.EditValue = DateTime.Now;
        }

        /// <summary>
        /// An empty receipt only needs a slip number and today's date. The firm and lines start
        /// empty.
        /// </summary>
        private void NewReceipt()
        {
            GenerateSlipNo();
            dateKabulTarihi.EditValue = DateTime.Now;
        }

        /// <summary>
        /// Asks the numbering service for the next number for this document key and company under a
        /// global scope with a yearly reset, supplying a default template, start 1 and step 1.
        /// </summary>
        private void GenerateSlipNo()
        {
            try
            {
                var numberator = new WelroRex.Core.Numbering.SqlServerDocumentNumberator();
                var result = numberator.GetNext(MainForm.ConnectionString, new WelroRex.Core.Numbering.DocumentNumberRequest
                {
                    DocumentKey = "CONSIGNMENT_RECEIPT",
                    CompanyId = MainForm.ActiveCompanyId,
                    ScopeKey = "GLOBAL",
                    DocumentDate = DateTime.Now,
                    ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                    DefaultTemplate = "EK-{YYYY}-{SEQ:6}",
                    StartNumber = 1,
                    Step = 1
                });

                txtFisNo.Text = result.Number;
            }
            catch
            {
                // On any numbering failure, a number is built locally from the year and the clock
                // ticks modulo 100000, padded to six digits. For example, a remainder of 4217
                // gives EK-<year>-004217.
                txtFisNo.Text = string.Format("EK-{0:yyyy}-{1:D6}", DateTime.Now, DateTime.Now.Ticks % 100000);
            }
        }

        // ════════════════════════════════════════════════════════════════════════
        // Inner Classes
        // ════════════════════════════════════════════════════════════════════════

        private class ProductDisplayInfo
        {
            /// <summary>
            /// Code and name kept per product for painting the grid's unbound columns.
            /// </summary>
            public string Code { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Row type of the invoice selection grid. InvoiceTypeName is the column shown instead of
        /// the raw enum value.
        /// </summary>
        private class InvoiceSelectItem
        {
            public int ID { get; set; }
            public string InvoiceNumber { get; set; }
            public DateTime InvoiceDate { get; set; }
            public InvoiceType InvoiceType { get; set; }
            public string InvoiceTypeName
            {
                get
                {
                    // The four known invoice types map to Turkish labels, and any other value
                    // falls back to the enum name.
                    switch (InvoiceType)
                    {
                        case InvoiceType.Satis: return "Satış";
                        case InvoiceType.Alis: return "Alış";
                        case InvoiceType.SatisIade: return "Satış İade";
                        case InvoiceType.AlisIade: return "Alış İade";
                        default: return InvoiceType.ToString();
                    }
                }
            }
        }
    }
}
