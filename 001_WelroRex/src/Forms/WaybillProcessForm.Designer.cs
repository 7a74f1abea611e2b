using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Forms.Base;
using WelroRex.Controls.Lookup;

namespace WelroRex.Forms
{
    /// <summary>
    /// İrsaliye işlem formu
    /// </summary>
    public partial class WaybillProcessForm : BaseProcessForm
    {
        #region Component

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaybillProcessForm));
            this.panelTop = new DevExpress.XtraEditors.PanelControl();
            this.gridControlDetails = new DevExpress.XtraGrid.GridControl();
            this.gridViewDetails = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelFooter = new DevExpress.XtraEditors.PanelControl();
            this.gridControlExpensesDiscounts = new DevExpress.XtraGrid.GridControl();
            this.gridViewExpensesDiscounts = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridControlTotals = new DevExpress.XtraGrid.GridControl();
            this.gridViewTotals = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelBottom = new DevExpress.XtraEditors.PanelControl();
            this.splitContainerFooter = new DevExpress.XtraEditors.SplitContainerControl();
            this.cmbStatus = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.cmbCurrency = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblCurrency = new DevExpress.XtraEditors.LabelControl();
            this.lookUpFirmCode = new FirmLookupButtonEdit();
            this.lookUpFirmName = new FirmLookupButtonEdit();
            this._lblWarehouse = new DevExpress.XtraEditors.LabelControl();
            this._lookUpWarehouse = new DevExpress.XtraEditors.LookUpEdit();
            this.lblFirm = new DevExpress.XtraEditors.LabelControl();
            this.cmbDocumentType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblDocumentType = new DevExpress.XtraEditors.LabelControl();
            this.dateShipmentDate = new DevExpress.XtraEditors.DateEdit();
            this.lblShipmentDate = new DevExpress.XtraEditors.LabelControl();
            this.dateWaybillDate = new DevExpress.XtraEditors.DateEdit();
            this.lblWaybillDate = new DevExpress.XtraEditors.LabelControl();
            this.txtWaybillNumber = new DevExpress.XtraEditors.TextEdit();
            this.lblWaybillNumber = new DevExpress.XtraEditors.LabelControl();
            this.lblDocumentNumber = new DevExpress.XtraEditors.LabelControl();
            this.txtDocumentNumber = new DevExpress.XtraEditors.TextEdit();
            this.txtShippingAddress = new DevExpress.XtraEditors.MemoEdit();
            this.lblShippingAddress = new DevExpress.XtraEditors.LabelControl();
            this.txtDescription = new DevExpress.XtraEditors.MemoEdit();
            this.lblDescription = new DevExpress.XtraEditors.LabelControl();
            this.lookUpRepresentative = new DevExpress.XtraEditors.LookUpEdit();
            this.lblRepresentative = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).BeginInit();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).BeginInit();
            this.panelFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel1)).BeginInit();
            this.splitContainerFooter.Panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel2)).BeginInit();
            this.splitContainerFooter.Panel2.SuspendLayout();
            this.splitContainerFooter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlExpensesDiscounts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewExpensesDiscounts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTotals)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTotals)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbStatus.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCurrency.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._lookUpWarehouse.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateShipmentDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateShipmentDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateWaybillDate.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateWaybillDate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWaybillNumber.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtShippingAddress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpRepresentative.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Controls.Add(this.lookUpRepresentative);
            this.panelTop.Controls.Add(this.lblRepresentative);
            this.panelTop.Controls.Add(this.txtShippingAddress);
            this.panelTop.Controls.Add(this.lblShippingAddress);
            this.panelTop.Controls.Add(this.txtDescription);
            this.panelTop.Controls.Add(this.lblDescription);
            this.panelTop.Controls.Add(this.cmbStatus);
            this.panelTop.Controls.Add(this.lblStatus);
            this.panelTop.Controls.Add(this.cmbCurrency);
            this.panelTop.Controls.Add(this.lblCurrency);
            this.panelTop.Controls.Add(this.lookUpFirmCode);
            this.panelTop.Controls.Add(this.lookUpFirmName);
            this.panelTop.Controls.Add(this._lblWarehouse);
            this.panelTop.Controls.Add(this._lookUpWarehouse);
            this.panelTop.Controls.Add(this.lblFirm);
            this.panelTop.Controls.Add(this.cmbDocumentType);
            this.panelTop.Controls.Add(this.lblDocumentType);
            this.panelTop.Controls.Add(this.dateShipmentDate);
            this.panelTop.Controls.Add(this.lblShipmentDate);
            this.panelTop.Controls.Add(this.dateWaybillDate);
            this.panelTop.Controls.Add(this.lblWaybillDate);
            this.panelTop.Controls.Add(this.txtDocumentNumber);
            this.panelTop.Controls.Add(this.lblDocumentNumber);
            this.panelTop.Controls.Add(this.txtWaybillNumber);
            this.panelTop.Controls.Add(this.lblWaybillNumber);
            this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTop.Location = new System.Drawing.Point(0, 0);
            this.panelTop.Name = "panelTop";
            this.panelTop.Size = new System.Drawing.Size(1455, 155);
            this.panelTop.TabIndex = 0;
            // 
            // lookUpRepresentative
            // 
            this.lookUpRepresentative.Location = new System.Drawing.Point(810, 40);
            this.lookUpRepresentative.Name = "lookUpRepresentative";
            this.lookUpRepresentative.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lookUpRepresentative.Properties.NullText = "Temsilci";
            this.lookUpRepresentative.Properties.ShowFooter = false;
            this.lookUpRepresentative.Properties.ShowHeader = false;
            this.lookUpRepresentative.Size = new System.Drawing.Size(250, 20);
            this.lookUpRepresentative.TabIndex = 23;
            // 
            // lblRepresentative
            // 
            this.lblRepresentative.Location = new System.Drawing.Point(730, 43);
            this.lblRepresentative.Name = "lblRepresentative";
            this.lblRepresentative.Size = new System.Drawing.Size(40, 13);
            this.lblRepresentative.TabIndex = 22;
            this.lblRepresentative.Text = "Temsilci:";
            // 
            // txtShippingAddress
            // 
            this.txtShippingAddress.Location = new System.Drawing.Point(1164, 16);
            this.txtShippingAddress.Name = "txtShippingAddress";
            this.txtShippingAddress.Size = new System.Drawing.Size(250, 92);
            this.txtShippingAddress.TabIndex = 17;
            // 
            // lblShippingAddress
            // 
            this.lblShippingAddress.Location = new System.Drawing.Point(1084, 19);
            this.lblShippingAddress.Name = "lblShippingAddress";
            this.lblShippingAddress.Size = new System.Drawing.Size(60, 13);
            this.lblShippingAddress.TabIndex = 16;
            this.lblShippingAddress.Text = "Sevk Adresi:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(810, 69);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(250, 39);
            this.txtDescription.TabIndex = 15;
            // 
            // lblDescription
            // 
            this.lblDescription.Location = new System.Drawing.Point(730, 72);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(45, 13);
            this.lblDescription.TabIndex = 14;
            this.lblDescription.Text = "Açıklama:";
            // 
            // cmbStatus
            // 
            this.cmbStatus.Location = new System.Drawing.Point(520, 66);
            this.cmbStatus.Name = "cmbStatus";
            this.cmbStatus.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbStatus.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            this.cmbStatus.Size = new System.Drawing.Size(185, 20);
            this.cmbStatus.TabIndex = 13;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(450, 69);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(35, 13);
            this.lblStatus.TabIndex = 12;
            this.lblStatus.Text = "Durum:";
            // 
            // cmbCurrency
            // 
            this.cmbCurrency.Location = new System.Drawing.Point(100, 66);
            this.cmbCurrency.Name = "cmbCurrency";
            this.cmbCurrency.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbCurrency.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            this.cmbCurrency.Size = new System.Drawing.Size(150, 20);
            this.cmbCurrency.TabIndex = 11;
            // 
            // lblCurrency
            // 
            this.lblCurrency.Location = new System.Drawing.Point(20, 69);
            this.lblCurrency.Name = "lblCurrency";
            this.lblCurrency.Size = new System.Drawing.Size(53, 13);
            this.lblCurrency.TabIndex = 10;
            this.lblCurrency.Text = "Para Birimi:";
            // 
            // lookUpFirmCode
            // 
            this.lookUpFirmCode.Location = new System.Drawing.Point(100, 40);
            this.lookUpFirmCode.Name = "lookUpFirmCode";
            this.lookUpFirmCode.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton()});
            this.lookUpFirmCode.Size = new System.Drawing.Size(150, 20);
            this.lookUpFirmCode.TabIndex = 9;
            // 
            // lookUpFirmName
            // 
            this.lookUpFirmName.Location = new System.Drawing.Point(260, 40);
            this.lookUpFirmName.Name = "lookUpFirmName";
            this.lookUpFirmName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton()});
            this.lookUpFirmName.Size = new System.Drawing.Size(445, 20);
            this.lookUpFirmName.TabIndex = 20;
            // 
            // _lblWarehouse
            // 
            this._lblWarehouse.Location = new System.Drawing.Point(730, 17);
            this._lblWarehouse.Name = "_lblWarehouse";
            this._lblWarehouse.Size = new System.Drawing.Size(29, 13);
            this._lblWarehouse.TabIndex = 18;
            this._lblWarehouse.Text = "Depo:";
            // 
            // _lookUpWarehouse
            // 
            this._lookUpWarehouse.Location = new System.Drawing.Point(810, 14);
            this._lookUpWarehouse.Name = "_lookUpWarehouse";
            this._lookUpWarehouse.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._lookUpWarehouse.Properties.NullText = "Depo seçin";
            this._lookUpWarehouse.Properties.ShowHeader = false;
            this._lookUpWarehouse.Size = new System.Drawing.Size(250, 20);
            this._lookUpWarehouse.TabIndex = 21;
            // 
            // lblFirm
            // 
            this.lblFirm.Location = new System.Drawing.Point(20, 43);
            this.lblFirm.Name = "lblFirm";
            this.lblFirm.Size = new System.Drawing.Size(30, 13);
            this.lblFirm.TabIndex = 8;
            this.lblFirm.Text = "Firma:";
            // 
            // cmbDocumentType
            // 
            this.cmbDocumentType.Location = new System.Drawing.Point(310, 66);
            this.cmbDocumentType.Name = "cmbDocumentType";
            this.cmbDocumentType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbDocumentType.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            this.cmbDocumentType.Size = new System.Drawing.Size(120, 20);
            this.cmbDocumentType.TabIndex = 7;
            // 
            // lblDocumentType
            // 
            this.lblDocumentType.Location = new System.Drawing.Point(260, 69);
            this.lblDocumentType.Name = "lblDocumentType";
            this.lblDocumentType.Size = new System.Drawing.Size(20, 13);
            this.lblDocumentType.TabIndex = 6;
            this.lblDocumentType.Text = "Tür:";
            // 
            // dateShipmentDate
            // 
            this.dateShipmentDate.EditValue = null;
            this.dateShipmentDate.Location = new System.Drawing.Point(520, 17);
            this.dateShipmentDate.Name = "dateShipmentDate";
            this.dateShipmentDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateShipmentDate.Size = new System.Drawing.Size(185, 20);
            this.dateShipmentDate.TabIndex = 5;
            // 
            // lblShipmentDate
            // 
            this.lblShipmentDate.Location = new System.Drawing.Point(450, 20);
            this.lblShipmentDate.Name = "lblShipmentDate";
            this.lblShipmentDate.Size = new System.Drawing.Size(56, 13);
            this.lblShipmentDate.TabIndex = 4;
            this.lblShipmentDate.Text = "Sevk Tarihi:";
            // 
            // dateWaybillDate
            // 
            this.dateWaybillDate.EditValue = null;
            this.dateWaybillDate.Location = new System.Drawing.Point(310, 17);
            this.dateWaybillDate.Name = "dateWaybillDate";
            this.dateWaybillDate.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.dateWaybillDate.Size = new System.Drawing.Size(120, 20);
            this.dateWaybillDate.TabIndex = 3;
            // 
            // lblWaybillDate
            // 
            this.lblWaybillDate.Location = new System.Drawing.Point(260, 20);
            this.lblWaybillDate.Name = "lblWaybillDate";
            this.lblWaybillDate.Size = new System.Drawing.Size(28, 13);
            this.lblWaybillDate.TabIndex = 2;
            this.lblWaybillDate.Text = "Tarih:";
            // 
            // lblDocumentNumber
            // 
            this.lblDocumentNumber.Location = new System.Drawing.Point(20, 118);
            this.lblDocumentNumber.Name = "lblDocumentNumber";
            this.lblDocumentNumber.Size = new System.Drawing.Size(50, 13);
            this.lblDocumentNumber.TabIndex = 100;
            this.lblDocumentNumber.Text = "Belge No:";
            // 
            // txtDocumentNumber
            // 
            ((System.ComponentModel.ISupportInitialize)(this.txtDocumentNumber.Properties)).BeginInit();
            this.txtDocumentNumber.Location = new System.Drawing.Point(100, 115);
            this.txtDocumentNumber.Name = "txtDocumentNumber";
            this.txtDocumentNumber.Size = new System.Drawing.Size(150, 20);
            this.txtDocumentNumber.TabIndex = 101;
            ((System.ComponentModel.ISupportInitialize)(this.txtDocumentNumber.Properties)).EndInit();
            // 
            // txtWaybillNumber
            // 
            this.txtWaybillNumber.Location = new System.Drawing.Point(100, 17);
            this.txtWaybillNumber.Name = "txtWaybillNumber";
            this.txtWaybillNumber.Size = new System.Drawing.Size(150, 20);
            this.txtWaybillNumber.TabIndex = 1;
            // 
            // lblWaybillNumber
            // 
            this.lblWaybillNumber.Location = new System.Drawing.Point(20, 20);
            this.lblWaybillNumber.Name = "lblWaybillNumber";
            this.lblWaybillNumber.Size = new System.Drawing.Size(33, 13);
            this.lblWaybillNumber.TabIndex = 0;
            this.lblWaybillNumber.Text = "Fiş No:";
            // 
            // gridControlDetails
            // 
            this.gridControlDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControlDetails.Location = new System.Drawing.Point(0, 130);
            this.gridControlDetails.MainView = this.gridViewDetails;
            this.gridControlDetails.Name = "gridControlDetails";
            this.gridControlDetails.Size = new System.Drawing.Size(1455, 311);
            this.gridControlDetails.TabIndex = 1;
            this.gridControlDetails.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                                this.gridViewDetails});
            // 
            // gridViewDetails
            // 
            this.gridViewDetails.GridControl = this.gridControlDetails;
            this.gridViewDetails.Name = "gridViewDetails";
            this.gridViewDetails.OptionsView.ShowGroupPanel = false;
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.splitContainerFooter);
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 441);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(1455, 200);
            this.panelFooter.TabIndex = 3;
            // 
            // splitContainerFooter
            // 
            this.splitContainerFooter.Dock = DockStyle.Fill;
            this.splitContainerFooter.Location = new System.Drawing.Point(2, 2);
            this.splitContainerFooter.Name = "splitContainerFooter";
            // 
            // splitContainerFooter.Panel1
            // 
            this.splitContainerFooter.Panel1.Controls.Add(this.gridControlExpensesDiscounts);
            this.splitContainerFooter.Panel1.Text = "Masraf ve İndirimler";
            // 
            // splitContainerFooter.Panel2
            // 
            this.splitContainerFooter.Panel2.Controls.Add(this.gridControlTotals);
            this.splitContainerFooter.Panel2.Text = "Toplamlar";
            this.splitContainerFooter.Size = new System.Drawing.Size(1451, 196);
            this.splitContainerFooter.SplitterPosition = 550;
            this.splitContainerFooter.TabIndex = 0;
            // 
            // gridControlExpensesDiscounts
            // 
            this.gridControlExpensesDiscounts.Dock = DockStyle.Fill;
            this.gridControlExpensesDiscounts.Location = new System.Drawing.Point(0, 0);
            this.gridControlExpensesDiscounts.MainView = this.gridViewExpensesDiscounts;
            this.gridControlExpensesDiscounts.Name = "gridControlExpensesDiscounts";
            this.gridControlExpensesDiscounts.Size = new System.Drawing.Size(550, 196);
            this.gridControlExpensesDiscounts.TabIndex = 0;
            this.gridControlExpensesDiscounts.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                                this.gridViewExpensesDiscounts});
            // 
            // gridViewExpensesDiscounts
            // 
            this.gridViewExpensesDiscounts.GridControl = this.gridControlExpensesDiscounts;
            this.gridViewExpensesDiscounts.Name = "gridViewExpensesDiscounts";
            this.gridViewExpensesDiscounts.OptionsView.ShowGroupPanel = false;
            // 
            // gridControlTotals
            // 
            this.gridControlTotals.Dock = DockStyle.Fill;
            this.gridControlTotals.Location = new System.Drawing.Point(0, 0);
            this.gridControlTotals.MainView = this.gridViewTotals;
            this.gridControlTotals.Name = "gridControlTotals";
            this.gridControlTotals.Size = new System.Drawing.Size(891, 196);
            this.gridControlTotals.TabIndex = 0;
            this.gridControlTotals.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                                this.gridViewTotals});
            // 
            // gridViewTotals
            // 
            this.gridViewTotals.GridControl = this.gridControlTotals;
            this.gridViewTotals.Name = "gridViewTotals";
            this.gridViewTotals.OptionsView.ShowGroupPanel = false;
            // 
            // panelBottom
            // 
            this.panelBottom.Dock = DockStyle.Bottom;
            this.panelBottom.Location = new System.Drawing.Point(0, 641);
            this.panelBottom.Name = "panelBottom";
            this.panelBottom.Size = new System.Drawing.Size(1455, 50);
            this.panelBottom.TabIndex = 2;
            // 
            // WaybillProcessForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1455, 750);
            this.Controls.Add(this.gridControlDetails);
            this.Controls.Add(this.panelFooter);
            this.Controls.Add(this.panelBottom);
            this.Controls.Add(this.panelTop);
            this.FormTitle = "İrsaliye İşlem";
            this.IconOptions.Image = ((System.Drawing.Image)(resources.GetObject("WaybillProcessForm.IconOptions.Image")));
            this.Name = "WaybillProcessForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Fiş Türü / Fiş No";
            this.Load += new System.EventHandler(this.WaybillProcessForm_Load);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelFooter, 0);
            this.Controls.SetChildIndex(this.gridControlDetails, 0);
            ((System.ComponentModel.ISupportInitialize)(this.panelTop)).EndInit();
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelFooter)).EndInit();
            this.panelFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel1)).EndInit();
            this.splitContainerFooter.Panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter.Panel2)).EndInit();
            this.splitContainerFooter.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerFooter)).EndInit();
            this.splitContainerFooter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmbStatus.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCurrency.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmCode.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpFirmName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._lookUpWarehouse.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDocumentType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateShipmentDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateShipmentDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateWaybillDate.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dateWaybillDate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtWaybillNumber.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtShippingAddress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpRepresentative.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlExpensesDiscounts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewExpensesDiscounts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridControlTotals)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTotals)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelBottom)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
