/*
 * Lists approval rules from the database in a read-only grid and lets the user add, edit or delete
 * them. LoadData opens a fresh database context, queries the rules sorted by document type and
 * then step, and binds an anonymous projection to the grid. ConfigureGridColumns then looks up the
 * grid columns by those projected property names to set captions, order, widths and number
 * formats, and hooks a handler that shows enum values as their Description text. New and edit open
 * ApprovalRuleProcessForm as a modal dialog and reload only when it returns OK. Delete asks for
 * confirmation, removes the rule through its own context, then reloads.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using WelroRex.Core.Entities;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex.Forms.Approval
{
    /// <summary>
    /// Onay Kuralları Liste Formu
    /// </summary>
    public class ApprovalRuleListForm : BaseListForm
    {
        private System.ComponentModel.IContainer components = null;
        private GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>
        /// Names ApprovalWorkflow as the permission module this form belongs to, for the base class
        /// to read.
        /// </summary>
        protected override AppPermission? FormModule => AppPermission.ApprovalWorkflow;

        #region Constructor

        public ApprovalRuleListForm()
        {
            // InitializeComponent must run first, because SetGridControl needs gridControl1 and
            // gridView1 to exist.
            InitializeComponent();

            // Base class settings
            SetGridControl(gridControl1, gridView1);
            FormTitle = LanguageManager.T("Approval.RuleListTitle");

            // Show buttons
            ShowAutoFilterRow = true;
            ShowNewButton = true;
            ShowEditButton = true;
            ShowDeleteButton = true;
            ShowRefreshButton = true;
            ShowPrintButton = false;
        }

        #endregion

        #region Data Operations

        protected override void LoadData()
        {
            try
            {
                // A new context is opened for each load and disposed right after ToList, so the
                // grid holds plain in-memory rows rather than tracked entities.
                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Sorting by DocumentType and then StepOrder keeps each document type's rules
                    // together in step sequence. The projected property names are the column names
                    // ConfigureGridColumns searches for, so renaming one here hides its settings
                    // there.
                    var rules = context.approvalRules
                        .OrderBy(r => r.DocumentType)
                        .ThenBy(r => r.StepOrder)
                        .Select(r => new
                        {
                            r.ID,
                            r.RuleName,
                            r.DocumentType,
                            r.MinAmount,
                            r.MaxAmount,
                            r.ApproverType,
                            r.ApproverUserLogin,
                            r.ApproverRoleName,
                            r.StepOrder,
                            r.IsActive,
                            r.Description,
                            r.CreatedDate,
                            r.CreatedBy
                        })
                        .ToList();

                    // ToList has already run the query, so the grid can bind to the list after the
                    // context is disposed.
                    gridControl1.DataSource = rules;
                }
            }
            catch (Exception ex)
            {
                // Builds the message from up to two levels of inner exceptions. For example, outer
                // "A" with inner "B" gives "A\n\nInner: B".
                string detail = ex.Message;
                if (ex.InnerException != null)
                    detail += "\n\nInner: " + ex.InnerException.Message;
                if (ex.InnerException?.InnerException != null)
                    detail += "\n\nInner2: " + ex.InnerException.InnerException.Message;
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorLoadingData") + "\n" + detail);
            }
        }

        protected override void ConfigureGridColumns()
        {
            try
            {
                // Each column is looked up by field name and skipped if it is missing, so a column
                // absent from the data source is simply left out.
                if (gridView1 == null) return;

                // The handler replaces the raw enum names in the DocumentType and ApproverType
                // cells with readable text.
                gridView1.CustomColumnDisplayText += GridView1_CustomColumnDisplayText;

                var colID = gridView1.Columns["ID"];
                if (colID != null) colID.Visible = false;

                var colRuleName = gridView1.Columns["RuleName"];
                if (colRuleName != null)
                {
                    colRuleName.Caption = LanguageManager.T("Approval.RuleName");
                    // VisibleIndex values 0 to 8 set the left-to-right column order.
                    // BestFitColumns may later resize the widths set here.
                    colRuleName.VisibleIndex = 0;
                    colRuleName.Width = 250;
                }

                var colDocType = gridView1.Columns["DocumentType"];
                if (colDocType != null)
                {
                    colDocType.Caption = LanguageManager.T("Approval.DocumentType");
                    colDocType.VisibleIndex = 1;
                    colDocType.Width = 120;
                }

                var colMinAmount = gridView1.Columns["MinAmount"];
                if (colMinAmount != null)
                {
                    colMinAmount.Caption = LanguageManager.T("Approval.MinAmount");
                    colMinAmount.VisibleIndex = 2;
                    colMinAmount.Width = 100;
                    // N2 shows two decimals with group separators, so 1500 shows as 1,500.00 under
                    // an English culture.
                    colMinAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colMinAmount.DisplayFormat.FormatString = "N2";
                }

                var colMaxAmount = gridView1.Columns["MaxAmount"];
                if (colMaxAmount != null)
                {
                    colMaxAmount.Caption = LanguageManager.T("Approval.MaxAmount");
                    colMaxAmount.VisibleIndex = 3;
                    colMaxAmount.Width = 100;
                    colMaxAmount.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                    colMaxAmount.DisplayFormat.FormatString = "N2";
                }

                var colApproverType = gridView1.Columns["ApproverType"];
                if (colApproverType != null)
                {
                    colApproverType.Caption = LanguageManager.T("Approval.ApproverType");
                    colApproverType.VisibleIndex = 4;
                    colApproverType.Width = 100;
                }

                var colApproverUser = gridView1.Columns["ApproverUserLogin"];
                if (colApproverUser != null)
                {
                    colApproverUser.Caption = LanguageManager.T("Approval.Approver");
                    colApproverUser.VisibleIndex = 5;
                    colApproverUser.Width = 130;
                }

                var colApproverRole = gridView1.Columns["ApproverRoleName"];
                if (colApproverRole != null)
                {
                    colApproverRole.Caption = LanguageManager.T("Approval.ApproverRole");
                    colApproverRole.VisibleIndex = 6;
                    colApproverRole.Width = 130;
                }

                var colStepOrder = gridView1.Columns["StepOrder"];
                if (colStepOrder != null)
                {
                    colStepOrder.Caption = LanguageManager.T("Approval.StepOrder");
                    colStepOrder.VisibleIndex = 7;
                    colStepOrder.Width = 80;
                }

                var colIsActive = gridView1.Columns["IsActive"];
                if (colIsActive != null)
                {
                    colIsActive.Caption = LanguageManager.T("Common.Active");
                    colIsActive.VisibleIndex = 8;
                    colIsActive.Width = 70;
                }

                // Description, CreatedDate and CreatedBy are loaded but kept hidden.
                var colDescription = gridView1.Columns["Description"];
                if (colDescription != null)
                {
                    colDescription.Visible = false;
                }

                var colCreatedDate = gridView1.Columns["CreatedDate"];
                if (colCreatedDate != null)
                {
                    colCreatedDate.Visible = false;
                }

                var colCreatedBy = gridView1.Columns["CreatedBy"];
                if (colCreatedBy != null)
                {
                    colCreatedBy.Visible = false;
                }

                // Any exception while setting up columns is swallowed, so the grid still shows
                // with whatever settings were applied before it.
                gridView1.BestFitColumns();
            }
            catch
            {
                // ignore column config errors
            }
        }

        private void GridView1_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == "DocumentType" && e.Value != null)
            {
                // Reads the enum member's DescriptionAttribute by reflection on its field. A
                // member with [Description("X")] shows "X"; a member without one shows its name.
                var documentType = (ApprovalDocumentType)e.Value;
                var attr = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(
                    documentType.GetType().GetField(documentType.ToString()),
                    typeof(System.ComponentModel.DescriptionAttribute));
                e.DisplayText = attr?.Description ?? documentType.ToString();
            }

            // Same lookup for ApproverType. A null value keeps the grid's default text.
            if (e.Column.FieldName == "ApproverType" && e.Value != null)
            {
                var approverType = (ApproverType)e.Value;
                var attr = (System.ComponentModel.DescriptionAttribute)Attribute.GetCustomAttribute(
                    approverType.GetType().GetField(approverType.ToString()),
                    typeof(System.ComponentModel.DescriptionAttribute));
                e.DisplayText = attr?.Description ?? approverType.ToString();
            }
        }

        #endregion

        #region Event Handlers

        protected override void OnNewRecord()
        {
            // Opens the dialog without an ID to create a new rule. Cancelling it leaves the grid
            // unchanged.
            using (var form = new ApprovalRuleProcessForm())
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            // A negative handle means no data row is focused, so there is nothing to edit.
            if (gridView1.FocusedRowHandle < 0) return;

            // Reads the hidden ID column of the focused row and passes it to the dialog to load
            // that rule.
            int ruleID = (int)gridView1.GetFocusedRowCellValue("ID");

            using (var form = new ApprovalRuleProcessForm(ruleID))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            if (gridView1.FocusedRowHandle < 0) return;

            // If the name is null, it adds nothing to the confirmation text.
            string ruleName = gridView1.GetFocusedRowCellValue("RuleName")?.ToString();

            // Returns before any database work if the user declines.
            if (!BravatixMessageBox.AskDelete(ruleName + " " + LanguageManager.T("Common.DeleteConfirmMsg")))
                return;

            try
            {
                int ruleID = (int)gridView1.GetFocusedRowCellValue("ID");

                using (var context = new Data.SuiteDbContext(MainForm.ConnectionString))
                {
                    // Find looks the rule up by key. If another user has already deleted it,
                    // nothing is removed, but the grid still reloads and the success message still
                    // appears.
                    var rule = context.approvalRules.Find(ruleID);
                    if (rule != null)
                    {
                        context.approvalRules.Remove(rule);
                        context.SaveChanges();
                    }
                }

                // Reloads the grid from the database so the deleted row disappears.
                RefreshData();
                BravatixMessageBox.ShowSuccess(LanguageManager.T("Common.RecordDeleted"));
            }
            catch (Exception ex)
            {
                // Only the top-level exception message is shown here, unlike LoadData.
                BravatixMessageBox.ShowError(LanguageManager.T("Common.ErrorDuringOperation") + "\n" + ex.Message);
            }
        }

        #endregion

        #region Localization

        protected override void ApplyLocalization()
        {
            base.ApplyLocalization();
            // Sets the window title after the base class runs, so the rule list title replaces the
            // fixed design-time text.
            this.Text = LanguageManager.T("Approval.RuleListTitle");
        }

        #endregion

        #region Dispose & InitializeComponent

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only when disposing is true; base.Dispose runs
            // in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the grid and adds it next to the base class's toolbarPanel. Calling SetChildIndex
        /// on the grid last puts it at the front of the z-order, so it docks last and its Fill
        /// takes the space the toolbar leaves. The Location and Size values are then overridden by
        /// docking. Editable is false, so changes go only through the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();

            // gridControl1
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.Location = new System.Drawing.Point(0, 60);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(1000, 540);
            this.gridControl1.TabIndex = 2;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView1 });

            // gridView1
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsBehavior.Editable = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;

            // Form
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.gridControl1);
            this.Name = "ApprovalRuleListForm";
            this.Text = "Onay Kuralları";
            this.Controls.SetChildIndex(this.toolbarPanel, 0);
            this.Controls.SetChildIndex(this.gridControl1, 0);
            this.toolbarPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
