/*
 * Lets the user edit the option list of one product attribute, identified by the id given to the
 * constructor, in a grid. LoadData reads the attribute's active options, sorted by SortOrder, into
 * a BindingList bound to the grid. Add and Delete change only that in-memory list. Save marks
 * every stored option of the attribute inactive, then reactivates and updates listed rows that
 * already have an ID and inserts the new ones. Blank values are skipped. Once the save succeeds,
 * the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WelroRex.Core.Entities;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Data;
using WelroRex.Helpers;

namespace WelroRex.Forms
{
    public class ProductAttributeOptionsForm : XtraForm
    {
        /// <summary>
        /// Set only by the parameterized constructor; it filters both the load and the save
        /// queries.
        /// </summary>
        private int _attributeId;
        private BindingList<ProductAttributeOption> _options;
        /// <summary>
        /// Becomes true only after SaveChanges succeeds, and is never reset.
        /// </summary>
        private bool _saved;

        private IContainer components;
        private Panel panelTop;
        private Panel panelBottom;
        private SimpleButton btnAdd;
        private SimpleButton btnDelete;
        private SimpleButton btnSave;
        private GridControl gridControl;
        private GridView gridView;
        private GridColumn colValue;
        private GridColumn colSortOrder;

        public ProductAttributeOptionsForm()
        {
            InitializeComponent();
        }

        public ProductAttributeOptionsForm(int attributeId, string attributeName)
            : this()
        {
            // The id must be assigned before LoadData, because the query filters on it.
            _attributeId = attributeId;
            ApplyLocalization(attributeName);
            LoadData();
        }

        private void ApplyLocalization(string attributeName)
        {
            this.Text = string.Format(WelroRex.Localization.LanguageManager.T("Form.ProductAttrOpt.Title"), attributeName);
            btnAdd.Text = WelroRex.Localization.LanguageManager.T("Common.Add");
            btnDelete.Text = WelroRex.Localization.LanguageManager.T("Common.Delete");
            btnSave.Text = WelroRex.Localization.LanguageManager.T("Common.Save");
            colValue.Caption = WelroRex.Localization.LanguageManager.T("Form.ProductAttrOpt.ColValue");
            colSortOrder.Caption = WelroRex.Localization.LanguageManager.T("Form.ProductAttrOpt.ColSortOrder");
        }

        private void LoadData()
        {
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Inactive rows are never loaded, so the user cannot see or edit them.
                    var options = ctx.productAttributeOptions
                        .Where(o => o.AttributeId == _attributeId && o.IsActive)
                        .OrderBy(o => o.SortOrder)
                        .ToList();
                    _options = new BindingList<ProductAttributeOption>(options);
                    gridControl.DataSource = _options;
                }
            }
            catch (Exception ex)
            {
                // On failure the grid stays unbound and _options keeps its previous value.
                BravatixMessageBox.ShowError(ex.Message, null);
            }
        }

        private void BtnAdd_Click(object sender, EventArgs e)
        {
            // SortOrder is the count before adding, so with three rows the new one gets 3. ID
            // stays 0, which makes Save insert it.
            _options.Add(new ProductAttributeOption
            {
                AttributeId = _attributeId,
                Value = "",
                SortOrder = _options.Count,
                IsActive = true
            });
        }

        private void BtnDelete_Click(object sender, EventArgs e)
        {
            // A negative handle means no data row has focus.
            if (gridView.FocusedRowHandle < 0) return;
            var row = gridView.GetFocusedRow() as ProductAttributeOption;
            if (row != null)
                _options.Remove(row);
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            Save();
            // If the save failed, the form stays open and keeps the user's edits.
            if (!_saved) return;
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void Save()
        {
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // This includes inactive rows, so every stored option of the attribute is
                    // loaded and deactivated below.
                    var existing = ctx.productAttributeOptions
                        .Where(o => o.AttributeId == _attributeId)
                        .ToList();

                    foreach (var old in existing)
                    {
                        // This is a soft delete. Rows still in the list are reactivated by the
                        // loop that follows.
                        old.IsActive = false;
                    }

                    foreach (var opt in _options)
                    {
                        // A blank value is neither updated nor inserted, so an existing row with a
                        // blank value stays inactive.
                        if (string.IsNullOrWhiteSpace(opt.Value)) continue;

                        if (opt.ID > 0)
                        {
                            // A listed ID that is not among the stored rows is ignored.
                            var existing_opt = existing.FirstOrDefault(x => x.ID == opt.ID);
                            if (existing_opt != null)
                            {
                                existing_opt.Value = opt.Value;
                                existing_opt.SortOrder = opt.SortOrder;
                                existing_opt.IsActive = true;
                            }
                        }
                        else
                        {
                            ctx.productAttributeOptions.Add(new ProductAttributeOption
                            {
                                AttributeId = _attributeId,
                                Value = opt.Value,
                                SortOrder = opt.SortOrder,
                                IsActive = true
                            });
                        }
                    }

                    // Deactivations, updates and inserts are all written in this one call.
                    ctx.SaveChanges();
                    _saved = true;
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(ex.Message, null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The fixed captions set here are overwritten by ApplyLocalization.
        /// NewItemRowPosition.None removes the grid's new-row line, so rows can only be added with
        /// the Add button.
        /// </summary>
        private void InitializeComponent()
        {
            panelTop = new Panel();
            btnDelete = new SimpleButton();
            btnAdd = new SimpleButton();
            panelBottom = new Panel();
            btnSave = new SimpleButton();
            gridControl = new GridControl();
            gridView = new GridView();
            colValue = new GridColumn();
            colSortOrder = new GridColumn();
            panelTop.SuspendLayout();
            panelBottom.SuspendLayout();
            ((ISupportInitialize)gridControl).BeginInit();
            ((ISupportInitialize)gridView).BeginInit();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            panelTop.Controls.Add(btnDelete);
            panelTop.Controls.Add(btnAdd);
            panelTop.Dock = DockStyle.Top;
            panelTop.Location = new Point(0, 0);
            panelTop.Name = "panelTop";
            panelTop.Size = new Size(434, 36);
            panelTop.TabIndex = 0;
            // 
            // btnAdd
            // 
            btnAdd.Location = new Point(4, 6);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(80, 24);
            btnAdd.TabIndex = 0;
            btnAdd.Text = "Ekle";
            btnAdd.Click += new EventHandler(BtnAdd_Click);
            // 
            // btnDelete
            // 
            btnDelete.Location = new Point(90, 6);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(80, 24);
            btnDelete.TabIndex = 1;
            btnDelete.Text = "Sil";
            btnDelete.Click += new EventHandler(BtnDelete_Click);
            // 
            // panelBottom
            // 
            panelBottom.Controls.Add(btnSave);
            panelBottom.Dock = DockStyle.Bottom;
            panelBottom.Location = new Point(0, 321);
            panelBottom.Name = "panelBottom";
            panelBottom.Size = new Size(434, 40);
            panelBottom.TabIndex = 1;
            // 
            // btnSave
            // 
            btnSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSave.Location = new Point(326, 6);
            btnSave.Name = "btnSave";
            btnSave.Size = new Size(100, 28);
            btnSave.TabIndex = 0;
            btnSave.Text = "Kaydet";
            btnSave.Click += new EventHandler(BtnSave_Click);
            // 
            // gridControl
            // 
            gridControl.Dock = DockStyle.Fill;
            gridControl.Location = new Point(0, 36);
            gridControl.MainView = gridView;
            gridControl.Name = "gridControl";
            gridControl.Size = new Size(434, 285);
            gridControl.TabIndex = 2;
            gridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            // 
            // gridView
            // 
            gridView.Columns.AddRange(new GridColumn[] { colValue, colSortOrder });
            gridView.GridControl = gridControl;
            gridView.Name = "gridView";
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            // 
            // colValue
            // 
            colValue.Caption = "Değer";
            colValue.FieldName = "Value";
            colValue.Name = "colValue";
            colValue.Visible = true;
            colValue.VisibleIndex = 0;
            colValue.Width = 300;
            // 
            // colSortOrder
            // 
            colSortOrder.Caption = "Sıra";
            colSortOrder.FieldName = "SortOrder";
            colSortOrder.Name = "colSortOrder";
            colSortOrder.Visible = true;
            colSortOrder.VisibleIndex = 1;
            colSortOrder.Width = 80;
            // 
            // ProductAttributeOptionsForm
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 361);
            this.Controls.Add(gridControl);
            this.Controls.Add(panelBottom);
            this.Controls.Add(panelTop);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Icon = WelroRex.Properties.Resources.AppIcon;
            this.Name = "ProductAttributeOptionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Seçenekler";
            panelTop.ResumeLayout(false);
            panelBottom.ResumeLayout(false);
            ((ISupportInitialize)gridControl).EndInit();
            ((ISupportInitialize)gridView).EndInit();
            this.ResumeLayout(false);
        }
    }
}
