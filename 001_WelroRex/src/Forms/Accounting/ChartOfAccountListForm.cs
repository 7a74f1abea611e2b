/*
 * Shows the active company's active accounts as a tree and routes create, edit and delete actions
 * from toolbar buttons, double-click and keys. LoadData is the hub. It replaces the shared
 * database context, projects accounts into flat rows and lets the tree nest them by ID and
 * ParentId. New, child and edit actions open ChartOfAccountProcessForm modally and reload only
 * when it returns OK. Deletion is a soft delete through the context of the last load.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Security;
using WelroRex.Localization;

namespace WelroRex.Forms.Accounting
{
    /// <summary>
    /// Hesap Planı Listesi Formu.
    /// Ağaç yapısında (TreeList) hesapları gösterir.
    /// </summary>
    public class ChartOfAccountListForm : XtraForm
    {
        #region Controls

        private TreeList treeList;
        private PanelControl toolbarPanel;
        private SimpleButton btnNewRoot;
        private SimpleButton btnNewChild;
        private SimpleButton btnEdit;
        private SimpleButton btnDelete;
        private SimpleButton btnRefresh;
        private SimpleButton btnExpandAll;
        private SimpleButton btnCollapseAll;

        #endregion

        #region Properties

        /// <summary>
        /// Database context owned by this form: LoadData disposes and replaces it on every reload,
        /// OnDeleteAccount queries and saves through it, and FormClosing disposes it.
        /// </summary>
        private Data.SuiteDbContext _context;

        protected AppPermission? FormModule => AppPermission.ChartOfAccounts;

        #endregion

        #region Constructor

        public ChartOfAccountListForm()
        {
            InitializeComponents();

            this.Text = LanguageManager.T("Form.ChartOfAccount.Title");
            this.StartPosition = FormStartPosition.CenterParent;
            this.Size = new System.Drawing.Size(900, 650);
            this.KeyPreview = true;

            this.FormClosing += (s, e) =>
            {
                _context?.Dispose();
            };
        }

        private void InitializeComponents()
        {
            // Toolbar
            toolbarPanel = new PanelControl { Dock = DockStyle.Top, Height = 40 };
            this.Controls.Add(toolbarPanel);

            // Running left edge for the toolbar; each CreateToolButton call places a button at x
            // and advances it, so the call order here is the on-screen order.
            int x = 5;
            btnNewRoot = CreateToolButton(LanguageManager.T("Form.ChartOfAccount.NewRoot"), ref x);
            btnNewChild = CreateToolButton(LanguageManager.T("Form.ChartOfAccount.NewChild"), ref x);
            btnEdit = CreateToolButton(LanguageManager.T("Common.Edit"), ref x);
            btnDelete = CreateToolButton(LanguageManager.T("Common.Delete"), ref x);
            btnRefresh = CreateToolButton(LanguageManager.T("Common.Refresh"), ref x);
            btnExpandAll = CreateToolButton(LanguageManager.T("Form.ChartOfAccount.ExpandAll"), ref x);
            btnCollapseAll = CreateToolButton(LanguageManager.T("Form.ChartOfAccount.CollapseAll"), ref x);

            // Events
            btnNewRoot.Click += (s, e) => OnNewRootAccount();
            btnNewChild.Click += (s, e) => OnNewChildAccount();
            btnEdit.Click += (s, e) => OnEditAccount();
            btnDelete.Click += (s, e) => OnDeleteAccount();
            btnRefresh.Click += (s, e) => LoadData();
            btnExpandAll.Click += (s, e) => treeList.ExpandAll();
            btnCollapseAll.Click += (s, e) => treeList.CollapseAll();

            // TreeList
            treeList = new TreeList
            {
                Dock = DockStyle.Fill,
                OptionsView = { ShowIndicator = false, AutoWidth = true },
                OptionsBehavior = { Editable = false }
            };
            treeList.DoubleClick += (s, e) => OnEditAccount();
            treeList.KeyDown += TreeList_KeyDown;
            this.Controls.Add(treeList);
            // Docking lays out controls from the back of the z-order forward, so bringing the
            // Fill-docked tree to the front makes it take only the space left below the Top-docked
            // toolbar.
            treeList.BringToFront();

            // Columns
            treeList.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn
            {
                FieldName = "Code",
                Caption = LanguageManager.T("Form.ChartOfAccount.Code"),
                Width = 120,
                VisibleIndex = 0
            });

            treeList.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn
            {
                FieldName = "Name",
                Caption = LanguageManager.T("Form.ChartOfAccount.Name"),
                Width = 300,
                VisibleIndex = 1
            });

            treeList.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn
            {
                FieldName = "AccountTypeName",
                Caption = LanguageManager.T("Form.ChartOfAccount.AccountType"),
                Width = 100,
                VisibleIndex = 2
            });

            treeList.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn
            {
                FieldName = "IsPostable",
                Caption = LanguageManager.T("Form.ChartOfAccount.IsPostable"),
                Width = 100,
                VisibleIndex = 3
            });

            treeList.Columns.Add(new DevExpress.XtraTreeList.Columns.TreeListColumn
            {
                FieldName = "StatusText",
                Caption = LanguageManager.T("Common.Status"),
                Width = 80,
                VisibleIndex = 4
            });

            this.Load += (s, e) =>
            {
                ApplyPermissions();
                LoadData();
            };
        }

        /// <summary>
        /// Width is estimated from caption length at 8 px per character plus 20: a 4-character
        /// caption gives 52 px, and x then moves by 52 + 5 = 57. Height 26 at top 7 centres the
        /// button in the 40 px panel.
        /// </summary>
        private SimpleButton CreateToolButton(string text, ref int x)
        {
            var btn = new SimpleButton
            {
                Text = text,
                Location = new System.Drawing.Point(x, 7),
                Width = text.Length * 8 + 20,
                Height = 26
            };
            toolbarPanel.Controls.Add(btn);
            x += btn.Width + 5;
            return btn;
        }

        #endregion

        #region Methods

        /// <summary>
        /// With no active profile it returns and leaves all buttons visible. Both new-account
        /// buttons share the Insert right; refresh, expand and collapse are never hidden.
        /// </summary>
        private void ApplyPermissions()
        {
            if (MainForm.ActiveProfile == null) return;
            var p = MainForm.ActiveProfile;
            btnNewRoot.Visible = p.HasPermission(AppPermission.ChartOfAccounts, PermissionAction.Insert);
            btnNewChild.Visible = p.HasPermission(AppPermission.ChartOfAccounts, PermissionAction.Insert);
            btnEdit.Visible = p.HasPermission(AppPermission.ChartOfAccounts, PermissionAction.Update);
            btnDelete.Visible = p.HasPermission(AppPermission.ChartOfAccounts, PermissionAction.Delete);
        }

        /// <summary>
        /// Rebuilds the whole tree from a fresh context, so entities tracked by the previous
        /// context are not reused and changes saved by the process form's own context show up.
        /// </summary>
        private void LoadData()
        {
            _context?.Dispose();
            _context = new Data.SuiteDbContext(MainForm.ConnectionString);

            // Reads only active accounts of the active company, sorted by Code. The first ToList
            // runs the query, so the projection that calls GetAccountTypeName and LanguageManager
            // executes in memory. Because of the Status filter, every row's StatusText resolves to
            // the Active text.
            var data = _context.chartOfAccounts
                .Where(a => a.CompanyId == MainForm.ActiveCompanyId && a.Status)
                .OrderBy(a => a.Code)
                .ToList()
                .Select(a => new
                {
                    a.ID,
                    a.ParentId,
                    a.Code,
                    a.Name,
                    AccountTypeName = GetAccountTypeName(a.AccountType),
                    a.IsPostable,
                    StatusText = a.Status ? LanguageManager.T("Common.Active") : LanguageManager.T("Common.Passive")
                })
                .ToList();

            // The rows are flat. KeyFieldName and ParentFieldName make the tree nest each row
            // under the row whose ID equals its ParentId, e.g. a row with ParentId 12 appears
            // under the row with ID 12.
            treeList.DataSource = data;
            treeList.KeyFieldName = "ID";
            treeList.ParentFieldName = "ParentId";
            treeList.RefreshDataSource();
            treeList.ExpandAll();
            WelroRex.Controls.Lookup.AccountLookupDataSource.ClearSearchCache();
        }

        /// <summary>
        /// Maps stored type 1–5 to its localized name, in the same order as the process form's
        /// combo items; any other value, including 0, shows "-".
        /// </summary>
        private string GetAccountTypeName(int accountType)
        {
            return accountType switch
            {
                1 => LanguageManager.T("Form.ChartOfAccount.Type.Asset"),
                2 => LanguageManager.T("Form.ChartOfAccount.Type.Liability"),
                3 => LanguageManager.T("Form.ChartOfAccount.Type.Equity"),
                4 => LanguageManager.T("Form.ChartOfAccount.Type.Income"),
                5 => LanguageManager.T("Form.ChartOfAccount.Type.Expense"),
                _ => "-"
            };
        }

        /// <summary>
        /// TreeList ve dialog'lar için owner form - MDI child olarak açılmamış olsa bile çalışır
        /// </summary>
        private Form DialogOwner => MdiParent ?? (Form)this;

        /// <summary>
        /// Opens an empty process form with no parent; the account's place in the tree is later
        /// derived from the code typed there.
        /// </summary>
        private void OnNewRootAccount()
        {
            using var form = new ChartOfAccountProcessForm();
            if (form.ShowDialog(DialogOwner) == DialogResult.OK)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Does nothing without a focused node. Passes record ID 0 with the node's ID and Code,
        /// which the process form uses to label the parent and prefill the code as that Code
        /// followed by a dot.
        /// </summary>
        private void OnNewChildAccount()
        {
            var node = treeList.FocusedNode;
            if (node == null) return;

            int parentId = (int)node.GetValue("ID");
            string parentCode = node.GetValue("Code")?.ToString();

            using var form = new ChartOfAccountProcessForm(0, parentId, parentCode);
            if (form.ShowDialog(DialogOwner) == DialogResult.OK)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Reached from the button, double-click, Enter and F2. Only the ID is read from the node,
        /// because the dialog loads the record itself.
        /// </summary>
        private void OnEditAccount()
        {
            var node = treeList.FocusedNode;
            if (node == null) return;

            int id = (int)node.GetValue("ID");

            using var form = new ChartOfAccountProcessForm(id);
            if (form.ShowDialog(DialogOwner) == DialogResult.OK)
            {
                LoadData();
            }
        }

        /// <summary>
        /// Marks the focused account inactive instead of removing the row, after a confirmation
        /// question naming the account.
        /// </summary>
        private void OnDeleteAccount()
        {
            var node = treeList.FocusedNode;
            if (node == null) return;

            int id = (int)node.GetValue("ID");
            string name = node.GetValue("Name")?.ToString();

            if (!BravatixMessageBox.AskQuestion($"\"{name}\" {LanguageManager.T("Form.ChartOfAccount.DeleteConfirm")}"))
                return;

            // Alt hesap kontrolü
            bool hasChildren = _context.chartOfAccounts.Any(a => a.ParentId == id && a.Status);
            // Only active child accounts block deletion; inactive children do not.
            if (hasChildren)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.ChartOfAccount.HasChildren"));
                return;
            }

            // Yevmiye kaydı kontrolü
            bool hasEntries = _context.journalEntryLines.Any(l => l.AccountId == id);
            // Any journal line referencing the account blocks deletion, whatever the line's own
            // state.
            if (hasEntries)
            {
                BravatixMessageBox.ShowWarning(LanguageManager.T("Form.ChartOfAccount.UsedInEntries"));
                return;
            }

            // If the row no longer exists, nothing is saved and the tree is not reloaded.
            var account = _context.chartOfAccounts.Find(id);
            if (account != null)
            {
                account.Status = false;
                _context.SaveChanges();
                LoadData();
            }
        }

        /// <summary>
        /// Shortcuts while the tree has focus: F5 reloads, Insert adds a child of the focused node,
        /// Enter or F2 edits, Delete deletes, Escape closes the form.
        /// </summary>
        private void TreeList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
                LoadData();
            else if (e.KeyCode == Keys.Insert)
                OnNewChildAccount();
            else if (e.KeyCode == Keys.Return || e.KeyCode == Keys.F2)
                OnEditAccount();
            else if (e.KeyCode == Keys.Delete)
            {
                // Comparing with false runs deletion when the profile grants Delete and also when
                // there is no active profile, since the null-conditional then yields null.
                if (MainForm.ActiveProfile?.HasPermission(AppPermission.ChartOfAccounts, PermissionAction.Delete) != false)
                    OnDeleteAccount();
            }
            else if (e.KeyCode == Keys.Escape)
                Close();
        }

        #endregion
    }
}
