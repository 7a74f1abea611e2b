namespace WelroRex.Forms
{
    partial class ProductAttributeManagementForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelTop;
        private System.Windows.Forms.Panel panelBottom;
        private DevExpress.XtraEditors.SimpleButton btnAdd;
        private DevExpress.XtraEditors.SimpleButton btnDelete;
        private DevExpress.XtraEditors.SimpleButton btnOptions;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnClose;
        private DevExpress.XtraGrid.GridControl gridControlAttrs;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewAttrs;
        private DevExpress.XtraGrid.Columns.GridColumn colName;
        private DevExpress.XtraGrid.Columns.GridColumn colDataType;
        private DevExpress.XtraGrid.Columns.GridColumn colIsRequired;
        private DevExpress.XtraGrid.Columns.GridColumn colSortOrder;
        private DevExpress.XtraGrid.Columns.GridColumn colCategoryScope;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repoDataType;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repoScope;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            panelTop = new System.Windows.Forms.Panel();
            btnOptions = new DevExpress.XtraEditors.SimpleButton();
            btnDelete = new DevExpress.XtraEditors.SimpleButton();
            btnAdd = new DevExpress.XtraEditors.SimpleButton();
            panelBottom = new System.Windows.Forms.Panel();
            btnSave = new DevExpress.XtraEditors.SimpleButton();
            btnClose = new DevExpress.XtraEditors.SimpleButton();
            gridControlAttrs = new DevExpress.XtraGrid.GridControl();
            gridViewAttrs = new DevExpress.XtraGrid.Views.Grid.GridView();
            colName = new DevExpress.XtraGrid.Columns.GridColumn();
            colDataType = new DevExpress.XtraGrid.Columns.GridColumn();
            repoDataType = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            colIsRequired = new DevExpress.XtraGrid.Columns.GridColumn();
            colSortOrder = new DevExpress.XtraGrid.Columns.GridColumn();
            colCategoryScope = new DevExpress.XtraGrid.Columns.GridColumn();
            repoScope = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            panelTop.SuspendLayout();
            panelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridControlAttrs).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewAttrs).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repoDataType).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repoScope).BeginInit();
            SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Controls.Add(btnOptions);
            panelTop.Controls.Add(btnDelete);
            panelTop.Controls.Add(btnAdd);
            panelTop.Dock = System.Windows.Forms.DockStyle.Top;
            panelTop.Location = new System.Drawing.Point(0, 0);
            panelTop.Name = "panelTop";
            panelTop.Size = new System.Drawing.Size(734, 40);
            panelTop.TabIndex = 0;
            // 
            // btnAdd
            // 
            btnAdd.Location = new System.Drawing.Point(4, 8);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(120, 26);
            btnAdd.TabIndex = 0;
            btnAdd.Text = "Özellik Ekle";
            btnAdd.Click += new System.EventHandler(BtnAdd_Click);
            // 
            // btnDelete
            // 
            btnDelete.Location = new System.Drawing.Point(130, 8);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(120, 26);
            btnDelete.TabIndex = 1;
            btnDelete.Text = "Özellik Sil";
            btnDelete.Click += new System.EventHandler(BtnDelete_Click);
            // 
            // btnOptions
            // 
            btnOptions.Location = new System.Drawing.Point(260, 8);
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(160, 26);
            btnOptions.TabIndex = 2;
            btnOptions.Text = "Seçenekleri Yönet";
            btnOptions.Click += new System.EventHandler(BtnOptions_Click);
            // 
            // panelBottom
            // 
            panelBottom.Controls.Add(btnSave);
            panelBottom.Controls.Add(btnClose);
            panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            panelBottom.Location = new System.Drawing.Point(0, 417);
            panelBottom.Name = "panelBottom";
            panelBottom.Size = new System.Drawing.Size(734, 44);
            panelBottom.TabIndex = 1;
            // 
            // btnSave
            // 
            btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnSave.Location = new System.Drawing.Point(520, 7);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(100, 30);
            btnSave.TabIndex = 0;
            btnSave.Text = "Kaydet";
            btnSave.Click += new System.EventHandler(BtnSave_Click);
            // 
            // btnClose
            // 
            btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnClose.Location = new System.Drawing.Point(626, 7);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(100, 30);
            btnClose.TabIndex = 1;
            btnClose.Text = "Kapat";
            btnClose.Click += new System.EventHandler(BtnClose_Click);
            // 
            // gridControlAttrs
            // 
            gridControlAttrs.Dock = System.Windows.Forms.DockStyle.Fill;
            gridControlAttrs.Location = new System.Drawing.Point(0, 40);
            gridControlAttrs.MainView = gridViewAttrs;
            gridControlAttrs.Name = "gridControlAttrs";
            gridControlAttrs.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] { repoDataType, repoScope });
            gridControlAttrs.Size = new System.Drawing.Size(734, 377);
            gridControlAttrs.TabIndex = 2;
            gridControlAttrs.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewAttrs });
            // 
            // gridViewAttrs
            // 
            gridViewAttrs.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { colName, colDataType, colIsRequired, colSortOrder, colCategoryScope });
            gridViewAttrs.GridControl = gridControlAttrs;
            gridViewAttrs.Name = "gridViewAttrs";
            gridViewAttrs.OptionsView.ShowGroupPanel = false;
            gridViewAttrs.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.None;
            // 
            // colName
            // 
            colName.Caption = "Özellik Adı";
            colName.FieldName = "Name";
            colName.Name = "colName";
            colName.Visible = true;
            colName.VisibleIndex = 0;
            colName.Width = 200;
            // 
            // colDataType
            // 
            colDataType.Caption = "Veri Tipi";
            colDataType.ColumnEdit = repoDataType;
            colDataType.FieldName = "DataType";
            colDataType.Name = "colDataType";
            colDataType.Visible = true;
            colDataType.VisibleIndex = 1;
            colDataType.Width = 120;
            // 
            // repoDataType
            // 
            repoDataType.AutoHeight = false;
            repoDataType.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            repoDataType.Items.AddRange(new object[] { "Text", "Number", "Decimal", "Boolean", "Date", "List" });
            repoDataType.Name = "repoDataType";
            repoDataType.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // colIsRequired
            // 
            colIsRequired.Caption = "Zorunlu";
            colIsRequired.FieldName = "IsRequired";
            colIsRequired.Name = "colIsRequired";
            colIsRequired.Visible = true;
            colIsRequired.VisibleIndex = 2;
            colIsRequired.Width = 80;
            // 
            // colSortOrder
            // 
            colSortOrder.Caption = "Sıra";
            colSortOrder.FieldName = "SortOrder";
            colSortOrder.Name = "colSortOrder";
            colSortOrder.Visible = true;
            colSortOrder.VisibleIndex = 3;
            colSortOrder.Width = 80;
            // 
            // colCategoryScope
            // 
            colCategoryScope.Caption = "Kapsam";
            colCategoryScope.ColumnEdit = repoScope;
            colCategoryScope.FieldName = "CategoryId";
            colCategoryScope.Name = "colCategoryScope";
            colCategoryScope.Visible = true;
            colCategoryScope.VisibleIndex = 4;
            colCategoryScope.Width = 140;
            // 
            // repoScope
            // 
            repoScope.AutoHeight = false;
            repoScope.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            repoScope.Name = "repoScope";
            repoScope.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // ProductAttributeManagementForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(734, 461);
            Controls.Add(gridControlAttrs);
            Controls.Add(panelBottom);
            Controls.Add(panelTop);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            MaximizeBox = false;
            MinimizeBox = false;
            Icon = WelroRex.Properties.Resources.AppIcon;
            Name = "ProductAttributeManagementForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Özellik Tanımları";
            panelTop.ResumeLayout(false);
            panelBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)gridControlAttrs).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewAttrs).EndInit();
            ((System.ComponentModel.ISupportInitialize)repoDataType).EndInit();
            ((System.ComponentModel.ISupportInitialize)repoScope).EndInit();
            ResumeLayout(false);
        }
    }
}
