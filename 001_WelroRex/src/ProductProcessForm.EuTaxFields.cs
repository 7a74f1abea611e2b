/*
 * Loads the active company's active tax classes into a lookup editor and places it in the general
 * layout, to the right of the tracking type item. If loading fails, the error is swallowed and the
 * editor is still added, just without data.
 */
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Business;
using WelroRex.Forms.Base;

namespace WelroRex
{
    public partial class ProductProcessForm : BaseProcessForm
    {
        private void SetupEuTaxFields()
        {
            cmbTaxClass = new LookUpEdit();
            try
            {
                using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // A null active company id becomes 0, so only classes with CompanyId 0 match.
                    // Sorting by Code fixes the list order.
                    var tcList = ctx.taxClasses.Where(c => c.CompanyId == (MainForm.ActiveCompanyId ?? 0) && c.IsActive)
                        .OrderBy(c => c.Code).ToList();
                    cmbTaxClass.Properties.DataSource = tcList;
                    cmbTaxClass.Properties.DisplayMember = "Name";
                    // The editor's value is the chosen class's ID, and NullText is shown while
                    // nothing is chosen.
                    cmbTaxClass.Properties.ValueMember = "ID";
                    cmbTaxClass.Properties.ShowHeader = false;
                    cmbTaxClass.Properties.NullText = "(Varsayılan)";
                    cmbTaxClass.Properties.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo("Name", "Sınıf"));
                }
            }
            catch { }
            layoutControlGeneral.Controls.Add(cmbTaxClass);
            layoutItemTaxClass = new LayoutControlItem { Control = cmbTaxClass, Text = "Vergi Sınıfı", TextSize = new Size(80, 13) };
            // The new item is positioned relative to layoutItemTrackingType, so that item must
            // already be in Root.
            layoutControlGeneral.Root.AddItem(layoutItemTaxClass, layoutItemTrackingType, DevExpress.XtraLayout.Utils.InsertType.Right);
        }

        protected override void Dispose(bool disposing)
        {
            // Frees the designer's component container first, then lets the base form release its
            // own resources.
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }
    }
}
