using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// The "Depo Yönetimi" screens (issue 11) as the menu opens them, on a database prepared by the program's start-up
    /// code: warehouses, stock slips and the stock figures the reports show after them. Each test signs a user in to a
    /// company of its own, drives the screens' controls and buttons, answers their dialogs and reads back the rows.
    /// </summary>
    [Collection("CompanyDatabase")]
    public class Warehouse2Tests
    {
        private readonly CompanyDatabase db;

        public Warehouse2Tests(CompanyDatabase db)
        {
            this.db = db;
            LanguageManager.Initialize("tr");
        }

        [Fact]
        public void WarehouseListCreatesChangesAndDeletesAWarehouse()
        {
            int companyId = SignIn();
            var messages = new List<string>();
            using (var list = OpenList(new WarehouseListForm()))
            {
                var view = MainView(list);
                Assert.Equal(0, view.RowCount);

                // a warehouse without a name is refused, then saved once named
                int refused = -1;
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseProcessForm card)) return false;
                    Get<TextEdit>(card, "txtCode").Text = "D-01";
                    Click(card, "btnSave");
                    refused = messages.Count;
                    Get<TextEdit>(card, "txtName").Text = "Ana Depo";
                    Get<CheckEdit>(card, "chkIsStore").Checked = true;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnNew"));

                Assert.Equal(new[] { LanguageManager.T("Validation.FieldRequired", "Depo Adı"), LanguageManager.T("BaseProcess.SaveSuccess") }, messages);
                Assert.Equal(1, refused);
                Pump(() => view.RowCount == 1);
                var warehouse = Assert.IsType<Warehouse>(view.GetRow(0));
                Assert.Equal("Ana Depo", warehouse.Name);
                Assert.Equal(companyId, warehouse.CompanyId);
                Assert.True(warehouse.IsStore);
                Assert.True(warehouse.IsActive);

                Dialogs(messages, dialog =>
                {
                    if (!(dialog is WarehouseProcessForm card)) return false;
                    Assert.Equal("Ana Depo", Get<TextEdit>(card, "txtName").Text);
                    Get<TextEdit>(card, "txtPhone").Text = "0312 000 00 00";
                    Get<CheckEdit>(card, "chkActive").Checked = false;
                    Click(card, "btnSave");
                    return true;
                }, () => Click(list, "btnEdit"));
                Assert.Equal("0312 000 00 00", db.Scalar("SELECT [Phone] FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));
                Assert.Equal(false, db.Scalar("SELECT [IsActive] FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));

                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Pump(() => view.RowCount == 0);
                Assert.Equal(0, db.Scalar("SELECT COUNT(*) FROM [Bravatix_Warehouses] WHERE [ID] = " + warehouse.ID));
            }
        }

        [Fact]
        public void StockSlipsCountsAndTransfersMoveTheStockTheReportsShow()
        {
            int companyId = SignIn();
            int main = AddWarehouse(companyId, "A" + companyId, "Merkez " + companyId);
            int shop = AddWarehouse(companyId, "B" + companyId, "Mağaza " + companyId);
            var sucuk = AddProduct(companyId, "SC" + companyId, "Sucuk " + companyId);
            var pastirma = AddProduct(companyId, "PS" + companyId, "Pastırma " + companyId);
            var messages = new List<string>();

            // count surplus: 10 sucuk and 5 pastırma into the main warehouse; refused first without a warehouse
            using (var list = OpenList(new StokFisListForm(StockVoucherType.SayimFazlasi)))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    StringAssert(Field<TextEdit>(slip, "txtFisNo").Text, "SKF-" + DateTime.Today.Year + "-");
                    AddLine(slip, sucuk.Code, 10m);
                    AddLine(slip, pastirma.Code, 5m);
                    Field<SimpleButton>(slip, "btnKaydet").PerformClick();
                    Assert.Equal(LanguageManager.T("Validation.SelectWarehouse"), messages.Last());
                    SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbDepo"), main);
                    Field<SimpleButton>(slip, "btnKaydet").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                Assert.Single(messages);

                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                Assert.Equal("Merkez " + companyId, view.GetRowCellValue(0, "DepoAdi"));
                Assert.Equal(false, view.GetRowCellValue(0, "IsApproved"));

                // the draft is changed (pastırma 5 -> 6) and approved
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    var grid = Field<GridView>(slip, "gridView");
                    Assert.Equal(2, grid.RowCount);
                    grid.FocusedRowHandle = 1;
                    grid.SetFocusedRowCellValue("Quantity", 6m);
                    Field<SimpleButton>(slip, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnEdit"));
                Pump(() => true.Equals(view.GetRowCellValue(0, "IsApproved")));
                Assert.Equal(true, view.GetRowCellValue(0, "IsApproved"));

                // an approved slip is not deleted
                messages.Clear();
                Dialogs(messages, dialog => false, () => Click(list, "btnDelete"));
                Assert.Equal(LanguageManager.T("Validation.ApprovedSlipCannotDelete"), messages.Last());
                Assert.Equal(1, db.Scalar($"SELECT COUNT(*) FROM [Bravatix_StockVouchers] WHERE [CompanyId] = {companyId}"));
            }

            // waste: 3 sucuk out of the main warehouse
            Slip(StockVoucherType.FireFisi, main, null, messages, (sucuk.Code, 3m));
            // transfer: 4 sucuk from the main warehouse to the shop
            Slip(StockVoucherType.DepoAktarim, main, shop, messages, (sucuk.Code, 4m));

            Assert.Equal(new[] { ("Mağaza " + companyId, 4m), ("Merkez " + companyId, 3m) }, StockByWarehouse(sucuk));
            Assert.Equal(new[] { ("Mağaza " + companyId, 0m), ("Merkez " + companyId, 6m) }, StockByWarehouse(pastirma));

            using (var report = new WelroRex.Forms.Reports.StokDurumRaporForm())
            {
                report.Show();
                Application.DoEvents();
                Dialogs(messages, dialog => false, () => typeof(WelroRex.Forms.Reports.StokDurumRaporForm).GetMethod("ExecuteReport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(report, null));
                var view = (GridView)Field<GridControl>(report, "_gridControl").MainView;
                var rows = Enumerable.Range(0, view.RowCount)
                    .Where(h => ((string)view.GetRowCellValue(h, "ProductCode")).EndsWith(companyId.ToString()))
                    .Select(h => (string)view.GetRowCellValue(h, "ProductCode") + "@" + view.GetRowCellValue(h, "WarehouseName") + "=" + ((decimal)view.GetRowCellValue(h, "CurrentStock")).ToString("0"))
                    .OrderBy(s => s, StringComparer.Ordinal)
                    .ToArray();
                Assert.Equal(new[]
                {
                    $"PS{companyId}@Merkez {companyId}=6",
                    $"SC{companyId}@Mağaza {companyId}=4",
                    $"SC{companyId}@Merkez {companyId}=3"
                }, rows);
            }

            // slip numbers run on per type: SKF-yyyy-00001, FIR-..., DPA-...
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var numbers = ctx.stockVouchers.Where(v => v.CompanyId == companyId).OrderBy(v => v.ID).Select(v => v.VoucherNo).ToList();
                Assert.Equal(3, numbers.Count);
                Assert.StartsWith("SKF-", numbers[0]);
                Assert.StartsWith("FIR-", numbers[1]);
                Assert.Equal(3, numbers.Distinct().Count());
            }
        }

        private void Slip(StockVoucherType type, int warehouseId, int? targetId, List<string> messages, params (string Code, decimal Qty)[] lines)
        {
            using (var list = OpenList(new StokFisListForm(type)))
            {
                Dialogs(messages, dialog =>
                {
                    if (!(dialog is StokFisProcessForm slip)) return false;
                    SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbDepo"), warehouseId);
                    if (targetId.HasValue) SelectWarehouse(Field<ComboBoxEdit>(slip, "cmbHedefDepo"), targetId.Value);
                    foreach (var line in lines) AddLine(slip, line.Code, line.Qty);
                    Field<SimpleButton>(slip, "btnOnayla").PerformClick();
                    return true;
                }, () => Click(list, "btnNew"));
                var view = MainView(list);
                Pump(() => view.RowCount == 1);
                Assert.Equal(1, view.RowCount);
            }
        }

        private List<(string, decimal)> StockByWarehouse(Product product)
        {
            using (var form = new StokDepoForm(product.ID, product.Name))
            {
                form.Show();
                Application.DoEvents();
                var table = (DataTable)Field<GridControl>(form, "_grid").DataSource;
                return table.Rows.Cast<DataRow>().Select(r => ((string)r["DepoAdi"], (decimal)r["StokMiktar"])).ToList();
            }
        }

        private static void AddLine(StokFisProcessForm slip, string code, decimal quantity)
        {
            var grid = Field<GridView>(slip, "gridView");
            grid.AddNewRow();
            grid.SetFocusedRowCellValue("ProductCode", code);
            grid.SetFocusedRowCellValue("Quantity", quantity);
        }

        private static void SelectWarehouse(ComboBoxEdit combo, int warehouseId)
        {
            string name;
            using (var ctx = new SuiteDbContext(MainForm.ConnectionString))
            {
                name = ctx.warehouses.Find(warehouseId).Name;
            }
            combo.SelectedIndex = Enumerable.Range(0, combo.Properties.Items.Count).First(i => (string)combo.Properties.Items[i] == name);
        }

        private static void StringAssert(string actual, string prefix)
        {
            Assert.StartsWith(prefix, actual);
        }

        private int SignIn()
        {
            int companyId = new Random(Guid.NewGuid().GetHashCode()).Next(100000, 999999);
            MainForm.ConnectionString = db.ConnectionString;
            MainForm.SetAuthenticatedSession("tester", "Test Kullanıcısı", companyId, "Depo Şirketi");
            return companyId;
        }

        private int AddWarehouse(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var warehouse = new Warehouse { Code = code, Name = name, CompanyId = companyId, IsActive = true };
                ctx.warehouses.Add(warehouse);
                ctx.SaveChanges();
                return warehouse.ID;
            }
        }

        private Product AddProduct(int companyId, string code, string name)
        {
            using (var ctx = new SuiteDbContext(db.ConnectionString))
            {
                var product = new Product { Code = code, Name = name, Status = true, CompanyId = companyId };
                ctx.products.Add(product);
                ctx.SaveChanges();
                return product;
            }
        }

        /// <summary>Shows a list screen as the menu does and waits until it has loaded and set its columns.</summary>
        private static T OpenList<T>(T form) where T : BaseListForm
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Show();
            var view = MainView(form);
            Pump(() => view.Columns.Count > 0 && view.Columns.All(c => c.Caption != null));
            Application.DoEvents();
            return form;
        }

        private static GridView MainView(BaseListForm form)
        {
            return (GridView)typeof(BaseListForm).GetField("mainGridView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static T Get<T>(Control parent, string name) where T : Control
        {
            var found = parent.Controls.Find(name, true);
            Assert.True(found.Length >= 1, name + " not found");
            return (T)found[0];
        }

        private static T Field<T>(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(owner);
            }
            throw new InvalidOperationException(name + " not found");
        }

        private static void Click(Control parent, string name)
        {
            Get<SimpleButton>(parent, name).PerformClick();
        }

        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Runs an action; the program's message boxes it opens are answered OK / Yes and their texts recorded, other
        /// dialogs go to the handler, and one the handler does not take is cancelled.
        /// </summary>
        private static void Dialogs(List<string> messages, Func<Form, bool> handle, Action action)
        {
            EventHandler handler = (sender, e) =>
            {
                var dialog = (Form)sender;
                if (dialog is KasMessageForm box)
                {
                    messages.Add(box.Message);
                    box.Answer(box.Buttons == MessageButtons.OK ? DialogResult.OK : DialogResult.Yes);
                    return;
                }
                if (dialog is XtraMessageBox.MessageBoxForm plain)
                {
                    messages.Add(plain.Message);
                    bool yesNo = AllControls(plain).OfType<SimpleButton>().Any(b => b.DialogResult == DialogResult.Yes);
                    plain.DialogResult = yesNo ? DialogResult.Yes : DialogResult.OK;
                    return;
                }
                if (!handle(dialog)) dialog.DialogResult = DialogResult.Cancel;
            };
            XtraForm.DialogShown += handler;
            try
            {
                action();
            }
            finally
            {
                XtraForm.DialogShown -= handler;
            }
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var child in AllControls(c)) yield return child;
            }
        }
    }
}
