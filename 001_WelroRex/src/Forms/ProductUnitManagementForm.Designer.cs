namespace WelroRex.Forms
{
    partial class ProductUnitManagementForm
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraEditors.GroupControl groupControlUnits;
        private DevExpress.XtraGrid.GridControl gridControlUnits;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewUnits;
        private DevExpress.XtraGrid.Columns.GridColumn colUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colIsBaseUnit;

        private DevExpress.XtraEditors.GroupControl groupControlConversions;
        private DevExpress.XtraGrid.GridControl gridControlConversions;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewConversions;
        private DevExpress.XtraGrid.Columns.GridColumn colFromUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditFromUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colToUnitId;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEditToUnit;
        private DevExpress.XtraGrid.Columns.GridColumn colConversionRate;
        private DevExpress.XtraGrid.Columns.GridColumn colDescription;

        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            groupControlUnits = new DevExpress.XtraEditors.GroupControl();
            gridControlUnits = new DevExpress.XtraGrid.GridControl();
            gridViewUnits = new DevExpress.XtraGrid.Views.Grid.GridView();
            colUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
            repositoryItemLookUpEditUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            colIsBaseUnit = new DevExpress.XtraGrid.Columns.GridColumn();
            groupControlConversions = new DevExpress.XtraEditors.GroupControl();
            gridControlConversions = new DevExpress.XtraGrid.GridControl();
            gridViewConversions = new DevExpress.XtraGrid.Views.Grid.GridView();
            colFromUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
            repositoryItemLookUpEditFromUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            colToUnitId = new DevExpress.XtraGrid.Columns.GridColumn();
            repositoryItemLookUpEditToUnit = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            colConversionRate = new DevExpress.XtraGrid.Columns.GridColumn();
            colDescription = new DevExpress.XtraGrid.Columns.GridColumn();
            btnSave = new DevExpress.XtraEditors.SimpleButton();
            btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)groupControlUnits).BeginInit();
            groupControlUnits.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridControlUnits).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewUnits).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditUnit).BeginInit();
            ((System.ComponentModel.ISupportInitialize)groupControlConversions).BeginInit();
            groupControlConversions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridControlConversions).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewConversions).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditFromUnit).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditToUnit).BeginInit();
            SuspendLayout();
            // 
            // groupControlUnits
            // 
            groupControlUnits.Controls.Add(gridControlUnits);
            groupControlUnits.Location = new System.Drawing.Point(12, 12);
            groupControlUnits.Name = "groupControlUnits";
            groupControlUnits.Size = new System.Drawing.Size(776, 250);
            groupControlUnits.TabIndex = 0;
            groupControlUnits.Text = "Ürün Birimleri";
            // 
            // gridControlUnits
            // 
            gridControlUnits.Dock = System.Windows.Forms.DockStyle.Fill;
            gridControlUnits.Location = new System.Drawing.Point(2, 23);
            gridControlUnits.MainView = gridViewUnits;
            gridControlUnits.Name = "gridControlUnits";
            gridControlUnits.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { repositoryItemLookUpEditUnit });
            gridControlUnits.Size = new System.Drawing.Size(772, 225);
            gridControlUnits.TabIndex = 0;
            gridControlUnits.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewUnits });
            // 
            // gridViewUnits
            // 
            gridViewUnits.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { colUnitId, colIsBaseUnit });
            gridViewUnits.GridControl = gridControlUnits;
            gridViewUnits.Name = "gridViewUnits";
            gridViewUnits.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewUnits.OptionsView.ShowGroupPanel = false;
            // 
            // colUnitId
            // 
            colUnitId.Caption = "Birim";
            colUnitId.ColumnEdit = repositoryItemLookUpEditUnit;
            colUnitId.FieldName = "UnitId";
            colUnitId.Name = "colUnitId";
            colUnitId.Visible = true;
            colUnitId.VisibleIndex = 0;
            colUnitId.Width = 400;
            // 
            // repositoryItemLookUpEditUnit
            // 
            repositoryItemLookUpEditUnit.AutoHeight = false;
            repositoryItemLookUpEditUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            repositoryItemLookUpEditUnit.Name = "repositoryItemLookUpEditUnit";
            // 
            // colIsBaseUnit
            // 
            colIsBaseUnit.Caption = "Ana Birim";
            colIsBaseUnit.FieldName = "IsBaseUnit";
            colIsBaseUnit.Name = "colIsBaseUnit";
            colIsBaseUnit.Visible = true;
            colIsBaseUnit.VisibleIndex = 1;
            colIsBaseUnit.Width = 100;
            // 
            // groupControlConversions
            // 
            groupControlConversions.Controls.Add(gridControlConversions);
            groupControlConversions.Location = new System.Drawing.Point(12, 268);
            groupControlConversions.Name = "groupControlConversions";
            groupControlConversions.Size = new System.Drawing.Size(776, 280);
            groupControlConversions.TabIndex = 1;
            groupControlConversions.Text = "Birim Dönüşümleri (Örn: 1 Koli = 20 Paket)";
            // 
            // gridControlConversions
            // 
            gridControlConversions.Dock = System.Windows.Forms.DockStyle.Fill;
            gridControlConversions.Location = new System.Drawing.Point(2, 23);
            gridControlConversions.MainView = gridViewConversions;
            gridControlConversions.Name = "gridControlConversions";
            gridControlConversions.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { repositoryItemLookUpEditFromUnit, repositoryItemLookUpEditToUnit });
            gridControlConversions.Size = new System.Drawing.Size(772, 255);
            gridControlConversions.TabIndex = 0;
            gridControlConversions.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewConversions });
            // 
            // gridViewConversions
            // 
            gridViewConversions.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { colFromUnitId, colToUnitId, colConversionRate, colDescription });
            gridViewConversions.GridControl = gridControlConversions;
            gridViewConversions.Name = "gridViewConversions";
            gridViewConversions.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridViewConversions.OptionsView.ShowGroupPanel = false;
            // 
            // colFromUnitId
            // 
            colFromUnitId.Caption = "1";
            colFromUnitId.ColumnEdit = repositoryItemLookUpEditFromUnit;
            colFromUnitId.FieldName = "FromUnitId";
            colFromUnitId.Name = "colFromUnitId";
            colFromUnitId.Visible = true;
            colFromUnitId.VisibleIndex = 0;
            colFromUnitId.Width = 150;
            // 
            // repositoryItemLookUpEditFromUnit
            // 
            repositoryItemLookUpEditFromUnit.AutoHeight = false;
            repositoryItemLookUpEditFromUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            repositoryItemLookUpEditFromUnit.Name = "repositoryItemLookUpEditFromUnit";
            // 
            // colToUnitId
            // 
            colToUnitId.Caption = "=";
            colToUnitId.ColumnEdit = repositoryItemLookUpEditToUnit;
            colToUnitId.FieldName = "ToUnitId";
            colToUnitId.Name = "colToUnitId";
            colToUnitId.Visible = true;
            colToUnitId.VisibleIndex = 2;
            colToUnitId.Width = 150;
            // 
            // repositoryItemLookUpEditToUnit
            // 
            repositoryItemLookUpEditToUnit.AutoHeight = false;
            repositoryItemLookUpEditToUnit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            repositoryItemLookUpEditToUnit.Name = "repositoryItemLookUpEditToUnit";
            // 
            // colConversionRate
            // 
            colConversionRate.Caption = "Miktar";
            colConversionRate.FieldName = "ConversionRate";
            colConversionRate.Name = "colConversionRate";
            colConversionRate.Visible = true;
            colConversionRate.VisibleIndex = 1;
            colConversionRate.Width = 100;
            // 
            // colDescription
            // 
            colDescription.Caption = "Açıklama";
            colDescription.FieldName = "Description";
            colDescription.Name = "colDescription";
            colDescription.Visible = true;
            colDescription.VisibleIndex = 3;
            colDescription.Width = 200;
            // 
            // btnSave
            // 
            btnSave.Location = new System.Drawing.Point(592, 554);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(90, 30);
            btnSave.TabIndex = 2;
            btnSave.Text = "Kaydet";
            btnSave.Click += btnSave_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(698, 554);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(90, 30);
            btnCancel.TabIndex = 3;
            btnCancel.Text = "İptal";
            btnCancel.Click += btnCancel_Click;
            // 
            // ProductUnitManagementForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(800, 596);
            Controls.Add(btnCancel);
            Controls.Add(btnSave);
            Controls.Add(groupControlConversions);
            Controls.Add(groupControlUnits);
            Icon = Properties.Resources.AppIcon;
            Name = "ProductUnitManagementForm";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Ürün Birim Yönetimi";
            Load += ProductUnitManagementForm_Load;
            ((System.ComponentModel.ISupportInitialize)groupControlUnits).EndInit();
            groupControlUnits.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControlUnits).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewUnits).EndInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditUnit).EndInit();
            ((System.ComponentModel.ISupportInitialize)groupControlConversions).EndInit();
            groupControlConversions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControlConversions).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewConversions).EndInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditFromUnit).EndInit();
            ((System.ComponentModel.ISupportInitialize)repositoryItemLookUpEditToUnit).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }

    // Helper classes for data binding
    public class ProductUnitViewModel
    {
        public int ID { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public bool IsBaseUnit { get; set; }
    }

    public class ProductUnitConversionViewModel
    {
        public int ID { get; set; }
        public int FromUnitId { get; set; }
        public string FromUnitName { get; set; }
        public int ToUnitId { get; set; }
        public string ToUnitName { get; set; }
        public decimal ConversionRate { get; set; }
        public string Description { get; set; }
    }
}
