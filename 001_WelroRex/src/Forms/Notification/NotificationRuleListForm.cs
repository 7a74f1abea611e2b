/*
 * Shows notification rules in a DevExpress grid on a base list form. It loads rules that are not
 * deleted, newest first, and lets the user add, edit or soft-delete them. The constructor builds
 * the grid and passes it to the base through SetGridControl. LoadData, ConfigureGridColumns and
 * the record handlers then work through the base's mainGridControl and mainGridView. Add and edit
 * open the rule process form as a dialog and reload only when it returns OK. Rule type codes and
 * the active flag are turned into localized text when cells are drawn.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using WelroRex.Localization;
using WelroRex.Data;
using WelroRex.Core.Entities;

namespace WelroRex.Forms.Notification
{
    public class NotificationRuleListForm : WelroRex.Forms.Base.BaseListForm
    {
        private GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;

        /// <summary>
        /// Starting title only; ApplyLocalization replaces it with the localized rule list title
        /// and copies it into the window caption.
        /// </summary>
        public override string FormTitle { get; set; } = "Bildirim Kuralları";

        /// <summary>
        /// Overridden with no initializer, so it holds false unless something assigns it.
        /// </summary>
        public override bool ShowPrintButton { get; set; }

        /// <summary>
        /// Permission area the base form is given for this list.
        /// </summary>
        protected override WelroRex.Security.AppPermission? FormModule => WelroRex.Security.AppPermission.Notifications;

        public NotificationRuleListForm()
        {
            gridControl1 = new GridControl();
            gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView(gridControl1);
            gridControl1.MainView = gridView1;
            gridControl1.ViewCollection.Add(gridView1);
            gridControl1.Dock = DockStyle.Fill;
            this.Controls.Add(gridControl1);
            // A Fill-docked control must be at the front of the z-order to take only the space
            // left by other docked controls instead of lying under them.
            gridControl1.BringToFront();
            
            SetGridControl(gridControl1, gridView1);
        }

        protected override void LoadData()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Soft-delete filter: rows flagged by OnDeleteRecord drop out here.
                    var query = context.notificationRules.Where(x => !x.IsDeleted);
                    
                    // The anonymous type's property names become the grid's field names that
                    // SetColumn and CustomColumnDisplayText look up. CreatedDate is loaded but
                    // stays hidden because it gets no SetColumn call.
                    var data = query.OrderByDescending(x => x.ID).Select(x => new
                    {
                        x.ID,
                        x.RuleName,
                        x.NotificationType,
                        x.ThresholdValue,
                        x.DaysBefore,
                        x.CheckIntervalMinutes,
                        x.IsActive,
                        x.TargetUserLogin,
                        x.TargetRoleName,
                        x.Description,
                        x.CreatedDate
                    }).ToList();

                    mainGridControl.DataSource = data;
                }
            }
            catch (Exception ex)
            {
                // Load failures are shown to the user rather than thrown, leaving the grid's
                // previous data source in place.
                ShowError($"{LanguageManager.T("Common.ErrorLoadingData")} {ex.Message}");
            }
        }

        protected override void ConfigureGridColumns()
        {
            if (mainGridView == null) return;

            // Hide every column first so only the fields passed to SetColumn below appear.
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in mainGridView.Columns)
                col.Visible = false;

            SetColumn("ID", "ID", 60, true);
            SetColumn("RuleName", LanguageManager.T("Notification.ColRuleName"), 200, true);
            SetColumn("NotificationType", LanguageManager.T("Notification.ColType"), 160, true);
            SetColumn("ThresholdValue", LanguageManager.T("Notification.ColThreshold"), 120, true);
            SetColumn("DaysBefore", LanguageManager.T("Notification.ColDaysBefore"), 100, true);
            SetColumn("CheckIntervalMinutes", LanguageManager.T("Notification.ColInterval"), 100, true);
            SetColumn("IsActive", LanguageManager.T("Common.Status"), 80, true);
            SetColumn("TargetUserLogin", LanguageManager.T("Notification.ColTargetUser"), 120, true);
            SetColumn("TargetRoleName", LanguageManager.T("Notification.ColTargetRole"), 120, true);
            SetColumn("Description", LanguageManager.T("Common.Description"), 200, true);

            // NotificationType is stored as a number and IsActive as a bool; both are replaced
            // with localized text at display time without changing the underlying values.
            mainGridView.CustomColumnDisplayText += (s, e) =>
            {
                if (e.Column.FieldName == "NotificationType" && e.Value != null)
                {
                    var type = (WelroRex.Core.Entities.NotificationType)(int)e.Value;
                    e.DisplayText = GetNotificationTypeName(type);
                }
                else if (e.Column.FieldName == "IsActive" && e.Value != null)
                {
                    e.DisplayText = (bool)e.Value ? LanguageManager.T("Common.Active") : LanguageManager.T("Common.Passive");
                }
            };
        }

        private void SetColumn(string fieldName, string caption, int width, bool visible)
        {
            // A field name missing from the data source returns null and is silently skipped.
            var col = mainGridView.Columns[fieldName];
            if (col != null)
            {
                col.Caption = caption;
                col.Width = width;
                col.Visible = visible;
                // Using the current visible count appends columns in call order. For example, ID
                // gets index 0 and RuleName gets 1, so the on-screen order matches the SetColumn
                // calls.
                col.VisibleIndex = visible ? mainGridView.VisibleColumns.Count : -1;
            }
        }

        protected override void OnNewRecord()
        {
            using (var form = new NotificationRuleProcessForm())
            {
                // Reload only on OK, so a cancelled dialog leaves the grid untouched.
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnEditRecord()
        {
            var row = GetSelectedRow();
            if (row == null) return;

            using (var form = new NotificationRuleProcessForm())
            {
                // A set RecordId makes the process form work on that existing rule; OnNewRecord
                // leaves it unset.
                form.RecordId = row.ID;
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    RefreshData();
                }
            }
        }

        protected override void OnDeleteRecord()
        {
            var row = GetSelectedRow();
            if (row == null) return;

            // Nothing is changed unless the user confirms.
            if (!WelroRex.Helpers.BravatixMessageBox.AskDelete(LanguageManager.T("Common.DeleteConfirmMsg"))) return;

            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    var entity = context.notificationRules.Find(row.ID);
                    if (entity != null)
                    {
                        // Soft delete: the row stays in the table but is excluded by LoadData's
                        // IsDeleted filter.
                        entity.IsDeleted = true;
                        context.SaveChanges();
                    }
                }
                // Runs after the context is disposed, and also when Find returns no entity.
                RefreshData();
            }
            catch (Exception ex)
            {
                ShowError(LanguageManager.T("Common.ErrorDuringOperation") + " " + ex.Message);
            }
        }

        private dynamic GetSelectedRow()
        {
            // A negative handle means no data row is focused; the user is warned and callers stop
            // on the null result.
            if (mainGridView == null || mainGridView.FocusedRowHandle < 0)
            {
                ShowWarning(LanguageManager.T("Common.SelectRecord"));
                return null;
            }
            // Returns the anonymous row object as dynamic, so row.ID is resolved at runtime from
            // the projection in LoadData.
            return mainGridView.GetFocusedRow();
        }

        protected override void ApplyLocalization()
        {
            FormTitle = LanguageManager.T("Notification.RuleListTitle");
            this.Text = FormTitle;
        }

        /// <summary>
        /// Public and static so other code can get the same labels. Values without a case fall back
        /// to the enum member name.
        /// </summary>
        public static string GetNotificationTypeName(WelroRex.Core.Entities.NotificationType type)
        {
            switch (type)
            {
                case WelroRex.Core.Entities.NotificationType.StockMinLevel: return LanguageManager.T("Notification.TypeStockMin");
                case WelroRex.Core.Entities.NotificationType.ChequeMaturity: return LanguageManager.T("Notification.TypeChequeMaturity");
                case WelroRex.Core.Entities.NotificationType.AccountBalanceWarning: return LanguageManager.T("Notification.TypeAccountBalance");
                case WelroRex.Core.Entities.NotificationType.InvoiceDueDate: return LanguageManager.T("Notification.TypeInvoiceDue");
                case WelroRex.Core.Entities.NotificationType.OrderDeliveryDate: return LanguageManager.T("Notification.TypeOrderDelivery");
                default: return type.ToString();
            }
        }
    }
}
