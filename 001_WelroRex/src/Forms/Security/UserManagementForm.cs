/*
 * Edits users, roles and each role's permission matrix in SQL Server tables, using MainForm's
 * connection string and opening a short-lived connection for each action. The constructor builds
 * both tabs and loads the set of permission keys that exist in the database. It then loads roles,
 * branches and users in that order, so the check lists already hold items when a focused user row
 * asks for that user's role and branch checks. Focusing a user fills the role and branch check
 * lists, and selecting a role fills a grouped grid bound to an in-memory table of screens by
 * action. Saves replace the user's or role's link rows inside a transaction, and most database
 * failures are shown in a message box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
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
using WelroRex.Core.Helpers;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Licensing;
using WelroRex.Security;

namespace WelroRex.Forms.Security
{
    /// <summary>
    /// The form keeps its selection state in fields rather than in the controls: _selectedUserId
    /// and _selectedRoleId are -1 when nothing is selected, and each handler reloads from the
    /// database after writing so the lists match what was stored.
    /// </summary>
    public class UserManagementForm : XtraForm
    {
        // ── Veri sınıfları ─────────────────────────────────────────────────
        private class PermDef
        {
            /// <summary>
            /// One screen in the permission matrix. The enum name of PermKey becomes the row key,
            /// and Group and DisplayName are already-translated texts used for grouping and for the
            /// Module column.
            /// </summary>
            public AppPermission PermKey    { get; }
            public string        Group      { get; }
            public string        DisplayName { get; }
            public PermDef(AppPermission key, string group, string display)
            { PermKey = key; Group = group; DisplayName = display; }
        }

        /// <summary>
        /// A row of the roles table as held in _allRoles. The same instances are the values of both
        /// the user role check list and the roles list box, so their ID links either list back to
        /// the database.
        /// </summary>
        private class RoleItem
        {
            public int    ID          { get; set; }
            public string Name        { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// System roles can be renamed and have their permissions edited, but not deleted: the
            /// list box handler disables the delete button for them, and both the delete handler
            /// and its SQL filter refuse them.
            /// </summary>
            public bool   IsSystem    { get; set; }
            /// <summary>
            /// Used as the roles list box text. A role named Admin with description Full access
            /// shows as "Admin  (Full access)", with two spaces, and a blank description shows the
            /// name alone. The user role check list passes Name explicitly, so it never shows the
            /// description.
            /// </summary>
            public override string ToString()
                => string.IsNullOrWhiteSpace(Description)
                    ? Name
                    : $"{Name}  ({Description})";
        }

        // ── Tüm ekranlar ───────────────────────────────────────────────────
        private static List<PermDef>? _permDefs;
        /// <summary>
        /// Built on first access and then kept for the life of the process, so the translated group
        /// and screen texts reflect the language active at that moment.
        /// </summary>
        private static List<PermDef> PermDefs => _permDefs ??= BuildPermDefs();

        /// <summary>
        /// Defines the 27 rows of the permission matrix in display order, and the grid groups them
        /// by the translated group text. Adding a screen here adds a row, but its cells stay greyed
        /// and locked until the permissions table holds keys of the form Name.Action for it.
        /// </summary>
        private static List<PermDef> BuildPermDefs() => new List<PermDef>
        {
            new(AppPermission.POSCashier,        LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.POSCashier")),
            new(AppPermission.ManualOffer,       LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.ManualOffer")),
            new(AppPermission.Quotes,            LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.Quotes")),
            new(AppPermission.Orders,            LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.Orders")),
            new(AppPermission.Waybills,          LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.Waybills")),
            new(AppPermission.Invoices,          LanguageManager.T("Permission.Group.SalesInvoice"), LanguageManager.T("Permission.Screen.Invoices")),
            new(AppPermission.Cheques,           LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.Cheques")),
            new(AppPermission.Banks,             LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.BankAccounts")),
            new(AppPermission.BankSlips,         LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.BankSlips")),
            new(AppPermission.Cash,              LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.CashList")),
            new(AppPermission.KasaSlips,         LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.CashSlips")),
            new(AppPermission.AccountTransfer,   LanguageManager.T("Permission.Group.Finance"),       LanguageManager.T("Permission.Screen.AccountTransfer")),
            new(AppPermission.Products,          LanguageManager.T("Permission.Group.StockWarehouse"), LanguageManager.T("Permission.Screen.ProductService")),
            new(AppPermission.StockCounting,     LanguageManager.T("Permission.Group.StockWarehouse"), LanguageManager.T("Permission.Screen.StockCount")),
            new(AppPermission.StockSlips,        LanguageManager.T("Permission.Group.StockWarehouse"), LanguageManager.T("Permission.Screen.StockSlips")),
            new(AppPermission.Warehouses,        LanguageManager.T("Permission.Group.StockWarehouse"), LanguageManager.T("Permission.Screen.WarehouseList")),
            new(AppPermission.RetailLabels,      LanguageManager.T("Permission.Group.StockWarehouse"), LanguageManager.T("Permission.Screen.ShelfLabels")),
            new(AppPermission.Firms,             LanguageManager.T("Permission.Group.Account"),       LanguageManager.T("Permission.Screen.FirmList")),
            new(AppPermission.CurrentAccounts,   LanguageManager.T("Permission.Group.Account"),       LanguageManager.T("Permission.Screen.AccountList")),
            new(AppPermission.CurrentAccountSlips, LanguageManager.T("Permission.Group.Account"),   LanguageManager.T("Permission.Screen.AccountSlips")),
            new(AppPermission.DatabaseSettings,  LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.DatabaseSettings")),
            new(AppPermission.MailSettings,      LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.EmailSettings")),
            new(AppPermission.WhatsAppSettings,  LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.WhatsAppSettings")),
            new(AppPermission.NumberatorSettings, LanguageManager.T("Permission.Group.Settings"),    LanguageManager.T("Permission.Screen.NumeratorSettings")),
            new(AppPermission.CompanySwitch,     LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.ChangeCompany")),
            new(AppPermission.FormWizard,        LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.FormDesigner")),
            new(AppPermission.UserManagement,    LanguageManager.T("Permission.Group.Settings"),     LanguageManager.T("Permission.Screen.UserManagement")),
        };

        // İzin tablosundaki aksiyon kolonları — DB alanlarıyla eşleşmeli
        private static readonly string[] ActionFields    = { "Select", "Insert", "Update", "Delete", "Print" };
        /// <summary>
        /// Captions for the action columns, matched to ActionFields by index, so both arrays must
        /// keep the same length and order. ActionFields serves three purposes: DataTable column
        /// names, grid column tags and the suffix of each permission key, as in Invoices.Print.
        /// </summary>
        private static readonly string[] ActionCaptionKeys = {
            "Form.UserManagement.ColView", "Form.UserManagement.ColInsert",
            "Form.UserManagement.ColEdit", "Form.UserManagement.ColDelete",
            "Form.UserManagement.ColPrint"
        };

        // Yetkisi olmayan hücreler için renk
        private static readonly Color DisabledCellColor = Color.FromArgb(235, 235, 235);

        // ── Alanlar ───────────────────────────────────────────────────────
        private List<RoleItem>     _allRoles        = new();
        /// <summary>
        /// -1 means no user is focused, and the user buttons check it before acting. LoadUsers
        /// reads it to restore focus after a reload, which is why adding a user stores the new ID
        /// here before reloading.
        /// </summary>
        private int                _selectedUserId  = -1;
        /// <summary>
        /// -1 means no stored role is being edited: either nothing is selected or New role was
        /// pressed. In either case the next save inserts a role instead of updating one.
        /// </summary>
        private int                _selectedRoleId  = -1;
        /// <summary>
        /// Replaced with a fresh table on every LoadUsers; the grid's DataSource is reassigned only
        /// when the fill succeeds.
        /// </summary>
        private DataTable?         _usersTable;
        /// <summary>
        /// Holds one row per PermDefs entry with a bool column per action. It is created once while
        /// the roles tab is built; afterwards no rows are added or removed, and only the bool cells
        /// are rewritten.
        /// </summary>
        private DataTable?         _permsTable;

        // Mevcut DB'deki izin key'leri — sadece bunlar düzenlenebilir
        private HashSet<string> _availablePermKeys = new(StringComparer.OrdinalIgnoreCase);

        // ── UI bileşenleri ────────────────────────────────────────────────
        private TabControl       tabControl    = null!;
        private TabPage          tabUsers      = null!;
        private TabPage          tabRoles      = null!;

        // Kullanıcı sekmesi
        private GridControl      gridUsers     = null!;
        private GridView         viewUsers     = null!;
        private SimpleButton     btnAddUser    = null!;
        private SimpleButton     btnEditUser   = null!;
        private SimpleButton     btnDeleteUser = null!;
        private SimpleButton     btnResetPassword = null!;
        private CheckedListBoxControl clbUserRoles = null!;
        private LabelControl     lblSelectedUser = null!;
        private SimpleButton     btnSaveUserRoles = null!;
        /// <summary>
        /// Active branches of the current company, loaded by LoadBranches; the branch check list
        /// items carry these objects as their values.
        /// </summary>
        private List<BranchItem>           _allBranches  = new();
        private CheckedListBoxControl      clbUserBranches = null!;
        private SimpleButton               btnSaveUserBranches = null!;

        // Rol sekmesi
        private ListBoxControl   lbRoles       = null!;
        private TextEdit         txtRoleName   = null!;
        private TextEdit         txtRoleDesc   = null!;
        private GridControl      gridPerms     = null!;
        private GridView         viewPerms     = null!;
        private SimpleButton     btnAddRole    = null!;
        private SimpleButton     btnSaveRole   = null!;
        private SimpleButton     btnDeleteRole = null!;

        /// <summary>
        /// Order matters here. BuildUI creates every control the loaders write to. LoadAll runs
        /// LoadRoles and LoadBranches before LoadUsers because binding the user grid can focus a
        /// row, and that row's handler checks role and branch items that must already exist.
        /// </summary>
        public UserManagementForm()
        {
            BuildUI();
            Load += UserManagementForm_Load;
            // Runs before the form is shown, so the first paint of the permission grid already
            // knows which cells are editable.
            LoadAvailablePermKeys();
            LoadAll();
        }

        /// <summary>
        /// Column setup runs at Load, after the constructor has bound _permsTable, because
        /// PopulateColumns builds the grid columns from that bound source.
        /// </summary>
        private void UserManagementForm_Load(object? sender, EventArgs e)
        {
            SetupPermColumns();
        }

        private void SetupPermColumns()
        {
            // A single check-box editor is registered with the grid and shared by all five action
            // columns.
            var chkItem = new RepositoryItemCheckEdit();
            gridPerms.RepositoryItems.Add(chkItem);

            // Creates one column per DataTable column, so the names indexed below must match the
            // ones added in BuildPermDataTable.
            viewPerms.PopulateColumns();
            // PermKey stays in the data for the lookups done by the style and editor handlers, but
            // it is not shown.
            viewPerms.Columns["PermKey"].Visible = false;

            viewPerms.Columns["Group"].Visible = false;
            // Grouping on Group gives one collapsible block per translated group. The column
            // itself is hidden because the group row already shows its value.
            viewPerms.Columns["Group"].GroupIndex = 0;

            // Ana sütun — modül adı
            viewPerms.Columns["Module"].Caption   = LanguageManager.T("Form.UserManagement.ModuleColumn");
            viewPerms.Columns["Module"].Width      = 210;
            viewPerms.Columns["Module"].OptionsColumn.ReadOnly  = true;
            viewPerms.Columns["Module"].OptionsColumn.AllowEdit = false;

            // Aksiyon sütunları — DB alanlarıyla tam eşleşir
            for (int i = 0; i < ActionFields.Length; i++)
            {
                var col = viewPerms.Columns[ActionFields[i]];
                col.Caption    = LanguageManager.T(ActionCaptionKeys[i]);
                col.ColumnEdit = chkItem;
                col.Width      = 78;
                // The Tag marks this as an action column. The style and showing-editor handlers
                // return early for any column whose Tag is null, which keeps the Module, Group and
                // PermKey columns out of the availability check.
                col.Tag        = ActionFields[i]; // DB kolon adını Tag'de sakla
            }

            // Groups start expanded; the load and select-all paths expand them again after
            // refreshing the data source.
            viewPerms.ExpandAllGroups();
        }

        // ── UI kurulumu ───────────────────────────────────────────────────
        private void BuildUI()
        {
            // Builds both tabs and the bottom Close bar. BuildUsersTab and BuildRolesTab run after
            // the tab pages are created because they add their panels to those pages.
            Text = LanguageManager.T("Form.UserManagement.Title");
            Size          = new Size(1060, 660);
            MinimumSize   = new Size(820, 540);
            StartPosition = FormStartPosition.CenterScreen;

            tabControl = new TabControl { Dock = DockStyle.Fill };
            tabUsers  = new TabPage(LanguageManager.T("Form.UserManagement.TabUsers"));
            tabRoles  = new TabPage(LanguageManager.T("Form.UserManagement.TabRoles"));

            BuildUsersTab();
            BuildRolesTab();

            tabControl.TabPages.Add(tabUsers);
            tabControl.TabPages.Add(tabRoles);

            var pnlBottom = new FlowLayoutPanel
            {
                Dock          = DockStyle.Bottom,
                FlowDirection = FlowDirection.RightToLeft,
                Height        = 44,
                Padding       = new Padding(6)
            };
            var btnClose = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.CloseBtn"), Size = new Size(90, 30) };
            btnClose.Click += (s, e) => Close();
            pnlBottom.Controls.Add(btnClose);

            // WinForms docks the most recently added control first. The bottom bar, added after
            // the tab control, therefore takes its 44 pixels, and the tab control fills what
            // remains.
            Controls.Add(tabControl);
            Controls.Add(pnlBottom);
        }

        /// <summary>
        /// Users tab: on the left, a fixed-width user grid with its action buttons, then a
        /// splitter; on the right, the role and branch assignment lists, each with its own save
        /// button.
        /// </summary>
        private void BuildUsersTab()
        {
            // Sol panel — kullanıcı listesi
            var pnlLeft = new Panel { Dock = DockStyle.Left, Width = 400 };
            var pnlLeftHeader = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(8, 4, 0, 0) };
            pnlLeftHeader.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.UserManagement.UsersHeader"), Dock = DockStyle.Fill, Font = new Font("Tahoma", 9f, FontStyle.Bold) });

            var pnlBtns = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            // The add button is always enabled. Edit, delete, reset-password and the two save
            // buttons start disabled and are switched together by SetUserButtonsEnabled when a
            // user row is focused.
            btnAddUser = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.NewUser"), Size = new Size(76, 28), Location = new Point(6,  6) };
            btnAddUser.Click += BtnAddUser_Click;
            btnEditUser = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.EditUser"), Size = new Size(76, 28), Location = new Point(88, 6), Enabled = false };
            btnEditUser.Click += BtnEditUser_Click;
            btnDeleteUser = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.DeleteUser"), Size = new Size(56, 28), Location = new Point(170, 6), Enabled = false };
            btnDeleteUser.Click += BtnDeleteUser_Click;
            btnResetPassword = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.ResetPassword"), Size = new Size(100, 28), Location = new Point(232, 6), Enabled = false };
            btnResetPassword.Click += BtnResetPassword_Click;
            pnlBtns.Controls.AddRange(new Control[] { btnAddUser, btnEditUser, btnDeleteUser, btnResetPassword });

            gridUsers = new GridControl { Dock = DockStyle.Fill };
            viewUsers = new GridView(gridUsers);
            gridUsers.MainView = viewUsers;
            viewUsers.OptionsView.ShowGroupPanel = false;
            // The grid is display-only. Every change goes through the dialogs and buttons, which
            // write to the database and then reload.
            viewUsers.OptionsBehavior.ReadOnly = true;
            // Focus changes drive the right-hand panel: the handler stores the user ID and loads
            // that user's role and branch checks.
            viewUsers.FocusedRowChanged += ViewUsers_FocusedRowChanged;

            // The fill control is added first and the header last. Because docking runs in reverse
            // order, the header and button bar claim their edges and the grid fills the middle.
            pnlLeft.Controls.Add(gridUsers);
            pnlLeft.Controls.Add(pnlBtns);
            pnlLeft.Controls.Add(pnlLeftHeader);

            // Sağ panel — rol atama + şube atama
            var pnlRight = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 8, 8, 0) };
            var pnlRightHeader = new Panel { Dock = DockStyle.Top, Height = 28 };

            lblSelectedUser = new LabelControl { Text = LanguageManager.T("Form.UserManagement.SelectUserHint"), Location = new Point(0, 2), Font = new Font("Tahoma", 9f, FontStyle.Bold), AutoSizeMode = LabelAutoSizeMode.Vertical };
            pnlRightHeader.Controls.Add(lblSelectedUser);

            // Rol atama bölümü — üst yarı
            var grpRoles = new GroupControl { Text = "Rol Atama", Dock = DockStyle.Fill, Padding = new Padding(4) };
            // LoadRoles adds the role check items with RoleItem values, and LoadUserRoles sets
            // their check states for each user.
            clbUserRoles = new CheckedListBoxControl { Dock = DockStyle.Fill };
            var pnlRoleSave = new Panel { Dock = DockStyle.Bottom, Height = 38 };
            btnSaveUserRoles = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.SaveRoles"), Size = new Size(130, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(0, 4), Enabled = false };
            btnSaveUserRoles.Click += BtnSaveUserRoles_Click;
            pnlRoleSave.Controls.Add(btnSaveUserRoles);
            // The save button has an absolute location, so on each layout pass it is moved to sit
            // 4 pixels from the panel's right edge.
            pnlRoleSave.Layout += (s, ev) => { btnSaveUserRoles.Left = pnlRoleSave.ClientSize.Width - btnSaveUserRoles.Width - 4; };
            grpRoles.Controls.Add(clbUserRoles);
            grpRoles.Controls.Add(pnlRoleSave);

            // Şube atama bölümü — alt yarı
            var grpBranches = new GroupControl { Text = "Şube Atama", Dock = DockStyle.Bottom, Height = 200, Padding = new Padding(4) };
            // LoadBranches adds the branch items with BranchItem values, and LoadUserBranches
            // checks them for each user.
            clbUserBranches = new CheckedListBoxControl { Dock = DockStyle.Fill };
            var pnlBranchSave = new Panel { Dock = DockStyle.Bottom, Height = 38 };
            btnSaveUserBranches = new SimpleButton { Text = "Şubeleri Kaydet", Size = new Size(130, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(0, 4), Enabled = false };
            btnSaveUserBranches.Click += BtnSaveUserBranches_Click;
            pnlBranchSave.Controls.Add(btnSaveUserBranches);
            pnlBranchSave.Layout += (s, ev) => { btnSaveUserBranches.Left = pnlBranchSave.ClientSize.Width - btnSaveUserBranches.Width - 4; };
            grpBranches.Controls.Add(clbUserBranches);
            grpBranches.Controls.Add(pnlBranchSave);

            // The role group fills whatever space is left after the 200-pixel branch group docks
            // at the bottom and the header docks at the top.
            pnlRight.Controls.Add(grpRoles);
            pnlRight.Controls.Add(grpBranches);
            pnlRight.Controls.Add(pnlRightHeader);

            tabUsers.Controls.Add(pnlRight);
            tabUsers.Controls.Add(new Splitter { Dock = DockStyle.Left, Width = 4 });
            tabUsers.Controls.Add(pnlLeft);
        }

        /// <summary>
        /// Roles tab: the role list on the left; on the right, the name and description fields
        /// above the permission grid and its select-all, clear-all and save buttons.
        /// </summary>
        private void BuildRolesTab()
        {
            // Sol panel — rol listesi
            var pnlLeft = new Panel { Dock = DockStyle.Left, Width = 240 };
            var pnlLeftTitle = new Panel { Dock = DockStyle.Top, Height = 28, Padding = new Padding(8, 4, 0, 0) };
            pnlLeftTitle.Controls.Add(new LabelControl { Text = LanguageManager.T("Form.UserManagement.RolesHeader"), Dock = DockStyle.Fill, Font = new Font("Tahoma", 9f, FontStyle.Bold) });

            var pnlBtns = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            btnAddRole = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.NewRole"), Size = new Size(100, 28), Location = new Point(6, 6) };
            btnAddRole.Click += BtnAddRole_Click;
            // Reuses the caption key of the user delete button. It starts disabled and is enabled
            // only for a selected non-system role.
            btnDeleteRole = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.DeleteUser"), Size = new Size(56, 28), Location = new Point(114, 6), Enabled = false };
            btnDeleteRole.Click += BtnDeleteRole_Click;
            pnlBtns.Controls.AddRange(new Control[] { btnAddRole, btnDeleteRole });

            lbRoles = new ListBoxControl { Dock = DockStyle.Fill };
            // Selecting a role loads its name, description and permission checks into the right
            // panel.
            lbRoles.SelectedIndexChanged += LbRoles_SelectedIndexChanged;

            pnlLeft.Controls.Add(lbRoles);
            pnlLeft.Controls.Add(pnlBtns);
            pnlLeft.Controls.Add(pnlLeftTitle);

            // Sağ panel — rol adı + açıklama + izin matrisi
            var pnlRight = new Panel { Dock = DockStyle.Fill };

            // Rol bilgisi
            var pnlRoleInfo = new Panel { Dock = DockStyle.Top, Height = 66, Padding = new Padding(8, 8, 8, 4) };
            var lblRoleName = new LabelControl { Text = LanguageManager.T("Form.UserManagement.RoleName"), Location = new Point(8, 10), AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(70, 18) };
            txtRoleName = new TextEdit { Location = new Point(82, 7), Size = new Size(320, 22) };
            var lblRoleDesc = new LabelControl { Text = LanguageManager.T("Form.UserManagement.RoleDescription"), Location = new Point(8, 38), AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(70, 18) };
            txtRoleDesc = new TextEdit { Location = new Point(82, 35), Size = new Size(460, 22) };
            pnlRoleInfo.Controls.AddRange(new Control[] { lblRoleName, txtRoleName, lblRoleDesc, txtRoleDesc });

            // Grid — DataTable ile (gruplama desteği için)
            _permsTable = BuildPermDataTable();
            // _permsTable is built just before the grid so it can be bound here; the columns
            // themselves are configured later, in SetupPermColumns.
            gridPerms = new GridControl { Dock = DockStyle.Fill };
            viewPerms = new GridView(gridPerms);
            gridPerms.MainView = viewPerms;
            viewPerms.OptionsView.ShowGroupPanel = false;
            viewPerms.OptionsView.ShowIndicator  = false;
            viewPerms.OptionsBehavior.AutoSelectAllInEditor = false;
            viewPerms.OptionsSelection.MultiSelect = false;
            viewPerms.OptionsCustomization.AllowColumnMoving  = false;
            viewPerms.OptionsCustomization.AllowColumnResizing = true;
            // Sorting is turned off, so rows keep the PermDefs order within each group.
            viewPerms.OptionsCustomization.AllowSort = false;
            // Both handlers apply one rule: a cell is greyed and cannot be edited unless the
            // permissions table holds the key PermKey.Action for it.
            viewPerms.RowCellStyle  += ViewPerms_RowCellStyle;
            viewPerms.ShowingEditor += ViewPerms_ShowingEditor;
            gridPerms.DataSource = _permsTable;

            // Butonlar
            var pnlPermBtns = new Panel { Dock = DockStyle.Bottom, Height = 44 };
            var btnSelectAll = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.SelectAll"), Size = new Size(110, 28), Location = new Point(8, 8) };
            // Select all and Clear all touch only cells whose key exists in the database, the same
            // cells the editor allows by hand.
            btnSelectAll.Click += (s, e) => SetAllPerms(true);
            var btnClearAll = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.ClearAll"), Size = new Size(125, 28), Location = new Point(126, 8) };
            btnClearAll.Click += (s, e) => SetAllPerms(false);
            // Enabled once a role is selected or New role is pressed, and disabled again after a
            // role is deleted.
            btnSaveRole = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.SaveRole"), Size = new Size(120, 28), Anchor = AnchorStyles.Top | AnchorStyles.Right, Enabled = false };
            btnSaveRole.Click += BtnSaveRole_Click;

            var pnlSaveBtn = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.LeftToRight, AutoSize = true, Padding = new Padding(0, 8, 8, 0) };
            pnlSaveBtn.Controls.Add(btnSaveRole);

            pnlPermBtns.Controls.AddRange(new Control[] { btnSelectAll, btnClearAll });
            pnlPermBtns.Controls.Add(pnlSaveBtn);

            pnlRight.Controls.Add(gridPerms);
            pnlRight.Controls.Add(pnlPermBtns);
            pnlRight.Controls.Add(pnlRoleInfo);

            tabRoles.Controls.Add(pnlRight);
            tabRoles.Controls.Add(new Splitter { Dock = DockStyle.Left, Width = 4 });
            tabRoles.Controls.Add(pnlLeft);
        }

        /// <summary>
        /// Builds the in-memory matrix: PermKey (the enum name), Group, Module, then one bool
        /// column per action. It adds one row per PermDefs entry with every action set to false.
        /// Rows are created only here; LoadRolePermissions and SetAllPerms later overwrite the bool
        /// cells.
        /// </summary>
        private DataTable BuildPermDataTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("PermKey", typeof(string));
            dt.Columns.Add("Group",   typeof(string));
            dt.Columns.Add("Module",  typeof(string));
            foreach (var f in ActionFields)
                dt.Columns.Add(f, typeof(bool));

            foreach (var def in PermDefs)
            {
                var row = dt.NewRow();
                row["PermKey"] = def.PermKey.ToString();
                row["Group"]   = def.Group;
                row["Module"]  = def.DisplayName;
                foreach (var f in ActionFields)
                    row[f] = false;
                dt.Rows.Add(row);
            }
            return dt;
        }

        // DB'de olmayan izinleri soluk renkle göster, düzenlenmelerini engelle
        private void ViewPerms_RowCellStyle(object? sender, RowCellStyleEventArgs e)
        {
            // Only action columns have a Tag, so every other column keeps its normal style.
            if (e.Column.Tag == null) return;
            // Negative handles are group rows, which have no PermKey to look up.
            if (e.RowHandle < 0) return;

            string? permKey = viewPerms.GetRowCellValue(e.RowHandle, "PermKey")?.ToString();
            if (string.IsNullOrEmpty(permKey)) return;

            string? actionField = (string?)e.Column.Tag;
            // The key is built as PermKey.Action, for example Invoices.Select for the Invoices row
            // in the Select column. It is compared case-insensitively against the keys loaded from
            // the database.
            if (!_availablePermKeys.Contains($"{permKey}.{actionField}"))
                e.Appearance.BackColor = DisabledCellColor;
        }

        private void ViewPerms_ShowingEditor(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Same check as the style handler, applied to the focused cell. Setting Cancel stops
            // the check-box editor from opening, so a greyed cell cannot be toggled by clicking
            // it.
            if (viewPerms.FocusedColumn?.Tag == null) return;
            if (viewPerms.FocusedRowHandle < 0) return;

            string? permKey    = viewPerms.GetRowCellValue(viewPerms.FocusedRowHandle, "PermKey")?.ToString();
            if (string.IsNullOrEmpty(permKey)) return;

            string? actionField = (string?)viewPerms.FocusedColumn.Tag;
            if (!_availablePermKeys.Contains($"{permKey}.{actionField}"))
                e.Cancel = true;
        }

        // ── Veri yükleme ──────────────────────────────────────────────────
        private void LoadAvailablePermKeys()
        {
            // The set is cleared first so a reload does not keep keys that are no longer in the
            // table.
            _availablePermKeys.Clear();
            // Any failure in this block, such as the table not existing, leaves the set empty.
            // Every action cell is then greyed and locked, and select-all does nothing.
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("SELECT PermKey FROM Bravatix_Permissions", cn);
                using var r = cmd.ExecuteReader();
                while (r.Read()) _availablePermKeys.Add(r.GetString(0));
            }
            catch { /* tablo henüz yoksa göz ardı et */ }
            // Repaints the permission grid so RowCellStyle runs again with the new key set. The
            // null-conditional covers a call made before the grid exists.
            viewPerms?.Invalidate();
        }

        /// <summary>
        /// Roles and branches are loaded before users so the check lists are populated when the
        /// user grid focuses its first row.
        /// </summary>
        private void LoadAll()
        {
            LoadRoles();
            LoadBranches();
            LoadUsers();
        }

        private void LoadUsers()
        {
            _usersTable = new DataTable();
            // The current selection is captured before the table is rebuilt and rebound, so it can
            // be restored even if focus moves during the rebind.
            int savedId = _selectedUserId;

            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                const string sql = @"SELECT ID, Username, FullName, IsActive FROM Bravatix_Users ORDER BY Username";
                using var da = new SqlDataAdapter(sql, cn);
                da.Fill(_usersTable);
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.UsersLoadError") + "\n" + ex.Message);
                // On failure the grid keeps its previous data source, and no selection restore is
                // attempted.
                return;
            }

            gridUsers.DataSource = _usersTable;
            // The ID column is hidden. The other captions are set only when those columns are
            // present.
            viewUsers.Columns["ID"].Visible = false;
            if (viewUsers.Columns["Username"] != null) viewUsers.Columns["Username"].Caption = LanguageManager.T("Form.UserManagement.ColUsername");
            if (viewUsers.Columns["FullName"] != null) viewUsers.Columns["FullName"].Caption  = LanguageManager.T("Form.UserManagement.ColFullName");
            if (viewUsers.Columns["IsActive"] != null) viewUsers.Columns["IsActive"].Caption  = LanguageManager.T("Form.UserManagement.ColActive");

            // Önceki seçimi geri yükle
            if (savedId > 0)
            {
                // Row handles 0 to RowCount-1 are the visible rows of this ungrouped view. The
                // first row whose ID matches gets focus, which fires the focus handler and reloads
                // that user's roles and branches. After a delete, savedId is -1 and no row is
                // refocused here.
                for (int i = 0; i < viewUsers.RowCount; i++)
                {
                    var row = viewUsers.GetRow(i) as DataRowView;
                    if (row != null && Convert.ToInt32(row["ID"]) == savedId)
                    {
                        viewUsers.FocusedRowHandle = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads _allRoles from the roles table, ordered by name, and rebuilds both role lists
        /// from it. Clearing the lists drops any selection and check marks, so the user's checks
        /// are read again, and callers that need a role selected must reselect it by ID.
        /// </summary>
        private void LoadRoles()
        {
            _allRoles.Clear();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("SELECT ID, Name, Description, IsSystem FROM Bravatix_Roles ORDER BY Name", cn);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // A NULL description becomes an empty string, which makes RoleItem.ToString
                    // show the name alone.
                    _allRoles.Add(new RoleItem
                    {
                        ID          = r.GetInt32(0),
                        Name        = r.GetString(1),
                        Description = r.IsDBNull(2) ? "" : r.GetString(2),
                        IsSystem    = r.GetBoolean(3)
                    });
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.RolesLoadError") + "\n" + ex.Message);
                return;
            }

            // Each check item carries its RoleItem as the value, which the save handler casts back
            // to read the ID.
            clbUserRoles.Items.Clear();
            foreach (var r in _allRoles)
                clbUserRoles.Items.Add(r, r.Name, CheckState.Unchecked, true);
            // Rebuilt items start unchecked, so the focused user's assignments are read again.
            // During construction the ID is still -1, so this step is skipped.
            if (_selectedUserId > 0) LoadUserRoles(_selectedUserId);

            lbRoles.Items.Clear();
            foreach (var r in _allRoles)
                lbRoles.Items.Add(r);
        }

        /// <summary>
        /// A negative handle, such as on an empty grid, disables the user buttons; the stored user
        /// ID is left as it was.
        /// </summary>
        private void ViewUsers_FocusedRowChanged(object? sender, FocusedRowChangedEventArgs e)
        {
            if (e.FocusedRowHandle < 0) { SetUserButtonsEnabled(false); return; }
            var row = viewUsers.GetRow(e.FocusedRowHandle) as DataRowView;
            if (row == null) return;
            _selectedUserId = Convert.ToInt32(row["ID"]);
            string uname = row["Username"]?.ToString() ?? "";
            string full  = row["FullName"]?.ToString() ?? "";
            // Shows FullName (Username), for example Sales Desk (sales). It shows only the
            // username when the full name is blank or NULL, since DBNull converts to an empty
            // string.
            lblSelectedUser.Text = string.IsNullOrWhiteSpace(full) ? uname : $"{full} ({uname})";
            SetUserButtonsEnabled(true);
            LoadUserRoles(_selectedUserId);
            LoadUserBranches(_selectedUserId);
        }

        /// <summary>
        /// One switch for every button that acts on the selected user, so they are always enabled
        /// and disabled together.
        /// </summary>
        private void SetUserButtonsEnabled(bool enabled)
        {
            btnEditUser.Enabled = btnDeleteUser.Enabled = btnResetPassword.Enabled = btnSaveUserRoles.Enabled = btnSaveUserBranches.Enabled = enabled;
        }

        /// <summary>
        /// Reads the user's role IDs into a set, checks each item whose RoleItem ID is in it, and
        /// unchecks the rest. Assigned IDs with no matching item are ignored, and on a query error
        /// the previous check marks stay.
        /// </summary>
        private void LoadUserRoles(int userId)
        {
            var assignedIds = new HashSet<int>();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("SELECT RoleID FROM Bravatix_UserRoles WHERE UserID = @uid", cn);
                cmd.Parameters.AddWithValue("@uid", userId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) assignedIds.Add(r.GetInt32(0));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.UserRolesLoadError") + "\n" + ex.Message);
                return;
            }

            for (int i = 0; i < clbUserRoles.Items.Count; i++)
            {
                var item = clbUserRoles.Items[i].Value as RoleItem;
                if (item != null)
                    clbUserRoles.SetItemCheckState(i, assignedIds.Contains(item.ID) ? CheckState.Checked : CheckState.Unchecked);
            }
        }

        // ── Kullanıcı işlemleri ───────────────────────────────────────────
        private void BtnAddUser_Click(object? sender, EventArgs e)
        {
            // Kullanıcı limiti kontrolü
            var license = LicenseManager.Current;
            // The limit applies only when a license is loaded and MaxUsers is above zero; zero
            // skips the check. Only active users count: with MaxUsers 5 and five active users the
            // warning is shown, and inactive accounts do not use up the limit.
            if (license != null && license.MaxUsers > 0)
            {
                // If the count query fails, the error is only logged and the new-user dialog still
                // opens.
                try
                {
                    using var cn = new SqlConnection(MainForm.ConnectionString);
                    cn.Open();
                    using var cmd = new SqlCommand(
                        "SELECT COUNT(*) FROM Bravatix_Users WHERE IsActive = 1", cn);
                    // COUNT(*) returns an int, so the direct cast matches the scalar's type.
                    var currentCount = (int)cmd.ExecuteScalar()!;
                    if (currentCount >= license.MaxUsers)
                    {
                        BravatixMessageBox.ShowWarning(
                            string.Format(LanguageManager.T("License.MaxUsersReached"), license.MaxUsers, currentCount));
                        return;
                    }
                }
                catch (Exception ex) { AppLogger.Error("UserManagement.MaxUsersCheck", ex); }
            }

            // The dialog validates its own input and returns OK only with a username and a
            // matching password.
            using var dlg = new UserEditDialog(true);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                using var cn  = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                // The insert sets Language to 'tr' for every new user and returns the new identity
                // in the same batch. SCOPE_IDENTITY yields a decimal, hence the Convert.ToInt32
                // below.
                const string sql = @"
                    INSERT INTO Bravatix_Users (Username, Password, FullName, IsActive, Language)
                    VALUES (@u, @p, @fn, @a, 'tr'); SELECT SCOPE_IDENTITY();";
                using var cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@u",  dlg.ResultUsername);
                // The database receives the hash produced by PasswordHelper, not the plain text
                // from the dialog.
                cmd.Parameters.AddWithValue("@p",  PasswordHelper.HashPassword(dlg.ResultPassword));
                // The dialog returns a blank full name as null, and it is stored as NULL.
                cmd.Parameters.AddWithValue("@fn", (object?)dlg.ResultFullName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@a",  dlg.ResultIsActive);
                // Storing the new ID before LoadUsers makes the reload focus the new user, which
                // also loads its empty role and branch lists.
                _selectedUserId = Convert.ToInt32(cmd.ExecuteScalar());
                LoadUsers();
                BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("Form.UserManagement.UserCreated"), dlg.ResultUsername));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.UserCreateError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the dialog in edit mode with the focused row's values. The username is read-only
        /// there and is not part of the update.
        /// </summary>
        private void BtnEditUser_Click(object? sender, EventArgs e)
        {
            if (_selectedUserId < 0) return;
            var row = viewUsers.GetRow(viewUsers.FocusedRowHandle) as DataRowView;
            if (row == null) return;
            // row["FullName"] may be DBNull, whose ToString is an empty string, so the dialog
            // starts blank rather than null.
            using var dlg = new UserEditDialog(false, row["Username"]?.ToString(), row["FullName"]?.ToString(), Convert.ToBoolean(row["IsActive"]));
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                using var cn  = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                // COALESCE keeps the stored password when @p is NULL, which is what a blank
                // password in the dialog produces. UpdateDate comes from the server clock.
                const string sql = "UPDATE Bravatix_Users SET FullName=@fn, IsActive=@a, Password=COALESCE(@p, Password), UpdateDate=GETDATE() WHERE ID=@id";
                using var cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@fn", (object?)dlg.ResultFullName ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@a",  dlg.ResultIsActive);
                cmd.Parameters.AddWithValue("@id", _selectedUserId);
                // An empty password means no change: DBNull is passed, and the COALESCE above
                // keeps the old hash.
                cmd.Parameters.AddWithValue("@p",  string.IsNullOrEmpty(dlg.ResultPassword) ? DBNull.Value : (object)PasswordHelper.HashPassword(dlg.ResultPassword));
                cmd.ExecuteNonQuery();
                // The reload restores focus to the same ID, so the edited user stays selected.
                LoadUsers();
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.UserManagement.UserUpdated"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.UpdateError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Deletes the focused user after two guards. The account currently logged in, compared
        /// case-insensitively with MainForm.ActiveUserLogin, cannot be removed, and the user must
        /// confirm the delete.
        /// </summary>
        private void BtnDeleteUser_Click(object? sender, EventArgs e)
        {
            if (_selectedUserId < 0) return;
            var row = viewUsers.GetRow(viewUsers.FocusedRowHandle) as DataRowView;
            if (row == null) return;
            string uname = row["Username"]?.ToString() ?? "";
            if (string.Equals(uname, MainForm.ActiveUserLogin, StringComparison.OrdinalIgnoreCase))
            { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.CannotDeleteActiveUser")); return; }
            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.UserManagement.DeleteUserConfirm"), uname))) return;
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("DELETE FROM Bravatix_Users WHERE ID=@id", cn);
                cmd.Parameters.AddWithValue("@id", _selectedUserId);
                cmd.ExecuteNonQuery();
                // Selection state is reset before LoadUsers so the reload does not try to refocus
                // the deleted ID.
                _selectedUserId      = -1;
                lblSelectedUser.Text = LanguageManager.T("Form.UserManagement.SelectUserHint");
                SetUserButtonsEnabled(false);
                LoadUsers();
                BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("Form.UserManagement.UserDeleted"), uname));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.DeleteError") + "\n" + ex.Message);
            }
        }

        private void BtnResetPassword_Click(object? sender, EventArgs e)
        {
            if (_selectedUserId < 0) return;
            var row = viewUsers.GetRow(viewUsers.FocusedRowHandle) as DataRowView;
            if (row == null) return;
            string uname = row["Username"]?.ToString() ?? "";
            using var dlg = new PasswordResetDialog(uname);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                using var cn  = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                const string sql = "UPDATE Bravatix_Users SET Password=@p, UpdateDate=GETDATE() WHERE ID=@id";
                using var cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@p",  PasswordHelper.HashPassword(dlg.NewPassword));
                cmd.Parameters.AddWithValue("@id", _selectedUserId);
                cmd.ExecuteNonQuery();
                BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("Form.UserManagement.PasswordUpdated"), uname));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.PasswordUpdateError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Replaces the user's role links with the checked roles: one DELETE of all the user's
        /// rows, then one INSERT per checked role, all in one transaction. With nothing checked,
        /// the user ends up with no roles. If any statement throws, Commit is not reached and
        /// disposing the uncommitted transaction rolls it back, so the old links remain.
        /// </summary>
        private void BtnSaveUserRoles_Click(object? sender, EventArgs e)
        {
            if (_selectedUserId < 0) return;
            // Each checked item's value is the RoleItem added by LoadRoles, so the cast reads its
            // database ID.
            var selectedIds = clbUserRoles.Items.OfType<CheckedListBoxItem>()
                .Where(x => x.CheckState == CheckState.Checked)
                .Select(x => ((RoleItem)x.Value).ID)
                .ToList();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var tr = cn.BeginTransaction();
                using var cmdDel = new SqlCommand("DELETE FROM Bravatix_UserRoles WHERE UserID=@uid", cn, tr);
                cmdDel.Parameters.AddWithValue("@uid", _selectedUserId);
                cmdDel.ExecuteNonQuery();
                foreach (int roleId in selectedIds)
                {
                    using var cmdAdd = new SqlCommand("INSERT INTO Bravatix_UserRoles(UserID,RoleID) VALUES(@uid,@rid)", cn, tr);
                    cmdAdd.Parameters.AddWithValue("@uid", _selectedUserId);
                    cmdAdd.Parameters.AddWithValue("@rid", roleId);
                    cmdAdd.ExecuteNonQuery();
                }
                tr.Commit();
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.UserManagement.UserRolesSaved"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.SaveError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Loads only the active branches of MainForm.ActiveCompanyId, ordered by name. NULL codes
        /// and names become empty strings so BranchItem.ToString can test them.
        /// </summary>
        private void LoadBranches()
        {
            _allBranches.Clear();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                const string sql = @"SELECT ID, Code, Name FROM Bravatix_Branches
                        WHERE CompanyId = @cid AND IsActive = 1 ORDER BY Name";
                using var cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@cid", MainForm.ActiveCompanyId);
                using var r = cmd.ExecuteReader();
                while (r.Read())
                {
                    _allBranches.Add(new BranchItem
                    {
                        ID   = r.GetInt32(0),
                        Code = r.IsDBNull(1) ? "" : r.GetString(1),
                        Name = r.IsDBNull(2) ? "" : r.GetString(2)
                    });
                }
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError("Şubeler yüklenirken hata oluştu.\n" + ex.Message);
                return;
            }

            // The item text comes from BranchItem.ToString, for example A1 - Main, or just the
            // name when the code is blank.
            clbUserBranches.Items.Clear();
            foreach (var b in _allBranches)
                clbUserBranches.Items.Add(b, b.ToString(), CheckState.Unchecked, true);
        }

        /// <summary>
        /// Mirrors LoadUserRoles for branches: the assigned IDs are read into a set, and each
        /// listed branch is checked if its ID is in the set. Assigned branches that are not in the
        /// list are not shown.
        /// </summary>
        private void LoadUserBranches(int userId)
        {
            var assignedIds = new HashSet<int>();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("SELECT BranchID FROM Bravatix_UserBranches WHERE UserID = @uid", cn);
                cmd.Parameters.AddWithValue("@uid", userId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) assignedIds.Add(r.GetInt32(0));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError("Kullanıcı şubeleri yüklenirken hata oluştu.\n" + ex.Message);
                return;
            }

            for (int i = 0; i < clbUserBranches.Items.Count; i++)
            {
                var item = clbUserBranches.Items[i].Value as BranchItem;
                if (item != null)
                    clbUserBranches.SetItemCheckState(i, assignedIds.Contains(item.ID) ? CheckState.Checked : CheckState.Unchecked);
            }
        }

        /// <summary>
        /// Same replace-all pattern as the role save: every branch link of the user is deleted and
        /// the checked branches are inserted, in one transaction that rolls back on any error.
        /// </summary>
        private void BtnSaveUserBranches_Click(object? sender, EventArgs e)
        {
            if (_selectedUserId < 0) return;
            var selectedIds = clbUserBranches.Items.OfType<CheckedListBoxItem>()
                .Where(x => x.CheckState == CheckState.Checked)
                .Select(x => ((BranchItem)x.Value).ID)
                .ToList();
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var tr = cn.BeginTransaction();
                using var cmdDel = new SqlCommand("DELETE FROM Bravatix_UserBranches WHERE UserID=@uid", cn, tr);
                cmdDel.Parameters.AddWithValue("@uid", _selectedUserId);
                cmdDel.ExecuteNonQuery();
                foreach (int branchId in selectedIds)
                {
                    using var cmdAdd = new SqlCommand("INSERT INTO Bravatix_UserBranches(UserID,BranchID) VALUES(@uid,@bid)", cn, tr);
                    cmdAdd.Parameters.AddWithValue("@uid", _selectedUserId);
                    cmdAdd.Parameters.AddWithValue("@bid", branchId);
                    cmdAdd.ExecuteNonQuery();
                }
                tr.Commit();
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.UserManagement.BranchSaved"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError("Şubeler kaydedilirken hata oluştu.\n" + ex.Message);
            }
        }
        // ── Rol işlemleri ─────────────────────────────────────────────────
        private void LbRoles_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // The cast gives null when the selection is cleared to index -1, for example by New
            // role, and the handler then leaves the editor as it is.
            var item = lbRoles.SelectedItem as RoleItem;
            if (item == null) return;
            _selectedRoleId      = item.ID;
            txtRoleName.Text     = item.Name;
            txtRoleDesc.Text     = item.Description;
            btnSaveRole.Enabled  = true;
            // Only deletion is blocked for system roles; saving remains enabled for them.
            btnDeleteRole.Enabled = !item.IsSystem;
            LoadRolePermissions(item.ID);
        }

        /// <summary>
        /// Asks the database for the PermKey strings linked to the role through the role-permission
        /// table, then sets each matrix cell to whether PermKey.Action is among them. Returned keys
        /// that match no row and action are ignored, and cells whose keys are not linked become
        /// false. On a query error the grid keeps its previous checks.
        /// </summary>
        private void LoadRolePermissions(int roleId)
        {
            // DB'den bu role ait izin key'lerini çek
            var roleHas = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                const string sql = @"
                        SELECT p.PermKey FROM Bravatix_RolePermissions rp
                        JOIN Bravatix_Permissions p ON p.ID = rp.PermissionID
                        WHERE rp.RoleID = @rid";
                using var cmd = new SqlCommand(sql, cn);
                cmd.Parameters.AddWithValue("@rid", roleId);
                using var r = cmd.ExecuteReader();
                while (r.Read()) roleHas.Add(r.GetString(0));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.PermissionsLoadError") + "\n" + ex.Message);
                return;
            }

            // DataTable'a yaz — grid otomatik olarak checkbox olarak gösterir
            foreach (DataRow row in _permsTable!.Rows)
            {
                // _permsTable is non-null here because BuildRolesTab creates it during
                // construction.
                string? permKey = row["PermKey"]?.ToString();

                foreach (var f in ActionFields)
                    row[f] = roleHas.Contains($"{permKey}.{f}");
            }
            // RefreshDataSource makes the grid show the rewritten cells; the groups are then
            // expanded again.
            gridPerms.RefreshDataSource();
            viewPerms.ExpandAllGroups();
        }

        /// <summary>
        /// Sets or clears every action cell whose key is available in the database and leaves
        /// locked cells as they were. Nothing is written to the database until Save role is
        /// pressed.
        /// </summary>
        private void SetAllPerms(bool check)
        {
            if (_permsTable == null) return;
            foreach (DataRow row in _permsTable.Rows)
            {
                string? permKey = row["PermKey"]?.ToString();
                foreach (var f in ActionFields)
                    if (_availablePermKeys.Contains($"{permKey}.{f}"))
                        row[f] = check;
            }
            gridPerms.RefreshDataSource();
            viewPerms.ExpandAllGroups();
        }

        /// <summary>
        /// Switches the editor to new-role mode: clearing the list selection and setting
        /// _selectedRoleId to -1 makes the next save insert. The permission grid keeps the checks
        /// it was showing, and the insert path does not read them.
        /// </summary>
        private void BtnAddRole_Click(object? sender, EventArgs e)
        {
            lbRoles.SelectedIndex  = -1;
            _selectedRoleId        = -1;
            txtRoleName.Text       = "";
            txtRoleDesc.Text       = "";
            btnSaveRole.Enabled    = true;
            btnDeleteRole.Enabled  = false;
            txtRoleName.Focus();
        }

        /// <summary>
        /// Saves in one of two modes chosen by _selectedRoleId. Below zero it inserts a new role
        /// and returns; otherwise it updates the role and rewrites its permission links.
        /// </summary>
        private void BtnSaveRole_Click(object? sender, EventArgs e)
        {
            // The name is trimmed, so a name made only of spaces is rejected by the next check.
            string name = txtRoleName.Text.Trim();
            if (string.IsNullOrWhiteSpace(name))
            { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.RoleNameRequired")); txtRoleName.Focus(); return; }

            // New role: inserts the name and description with IsSystem 0, reads the new ID,
            // reloads the lists and reselects the role by ID. The reselection fires the selection
            // handler, which loads the role's empty permission set from the database. Permissions
            // are written on the following save, which takes the update path.
            if (_selectedRoleId < 0)
            {
                try
                {
                    using var cn = new SqlConnection(MainForm.ConnectionString);
                    cn.Open();
                    const string sqlInsRole = "INSERT INTO Bravatix_Roles(Name,Description,IsSystem) VALUES(@n,@d,0); SELECT SCOPE_IDENTITY();";
                    using var cmd = new SqlCommand(sqlInsRole, cn);
                    cmd.Parameters.AddWithValue("@n", name);
                    cmd.Parameters.AddWithValue("@d", (object?)txtRoleDesc.Text.Trim() ?? DBNull.Value);
                    _selectedRoleId = Convert.ToInt32(cmd.ExecuteScalar());
                    LoadRoles();
                    // LoadRoles cleared the list, so the new role is found by ID and selected, and
                    // that selection re-enables Save and Delete.
                    for (int i = 0; i < lbRoles.Items.Count; i++)
                        if ((lbRoles.Items[i] as RoleItem)?.ID == _selectedRoleId) { lbRoles.SelectedIndex = i; break; }
                    BravatixMessageBox.ShowInfo(string.Format(LanguageManager.T("Form.UserManagement.RoleCreated"), name));
                }
                catch (Exception ex)
                {
                    BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.RoleCreateError") + "\n" + ex.Message);
                }
                return;
            }

            // Seçili izinleri topla (sadece DB'de olanlar yazılır)
            var selectedKeys = new List<string>();
            // Collects every checked cell as PermKey.Action. Any key that is not in the
            // permissions table matches no row in the insert below.
            if (_permsTable != null)
                foreach (DataRow row in _permsTable.Rows)
                {
                    string? permKey = row["PermKey"]?.ToString();
                    foreach (var f in ActionFields)
                        if (Convert.ToBoolean(row[f]))
                            selectedKeys.Add($"{permKey}.{f}");
                }

            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                // The role update, the deletion of its links and the re-insert share one
                // transaction, so an exception before Commit leaves the role and its links
                // unchanged.
                using var tr = cn.BeginTransaction();

                const string sqlUpdRole = "UPDATE Bravatix_Roles SET Name=@n, Description=@d WHERE ID=@id";
                using var cmdRole = new SqlCommand(sqlUpdRole, cn, tr);
                cmdRole.Parameters.AddWithValue("@n",  name);
                cmdRole.Parameters.AddWithValue("@d",  (object?)txtRoleDesc.Text.Trim() ?? DBNull.Value);
                cmdRole.Parameters.AddWithValue("@id", _selectedRoleId);
                cmdRole.ExecuteNonQuery();

                // All of the role's links are removed first, so unchecked cells are simply not
                // re-inserted.
                using var cmdDel = new SqlCommand("DELETE FROM Bravatix_RolePermissions WHERE RoleID=@rid", cn, tr);
                cmdDel.Parameters.AddWithValue("@rid", _selectedRoleId);
                cmdDel.ExecuteNonQuery();

                // The INSERT runs only when there is at least one key, because an empty IN () list
                // is a SQL syntax error. With no keys, the role ends up with no permissions.
                if (selectedKeys.Count > 0)
                {
                    // Sadece DB'de kayıtlı izinleri ekle
                    string[] paramNames = selectedKeys.Select((_, i) => "@p" + i).ToArray();
                    // Each key gets its own parameter, @p0 to @pN-1; for example, three keys give
                    // IN (@p0,@p1,@p2). The SQL text is built only from parameter names, not from
                    // key text. The INSERT ... SELECT resolves keys to permission IDs, so a key
                    // absent from the permissions table adds nothing. With 27 screens and 5
                    // actions, the statement uses at most 136 parameters.
                    string sql = $@"
                        INSERT INTO Bravatix_RolePermissions(RoleID, PermissionID)
                        SELECT @rid, ID FROM Bravatix_Permissions
                        WHERE PermKey IN ({string.Join(",", paramNames)})";
                    using var cmdPerm = new SqlCommand(sql, cn, tr);
                    cmdPerm.Parameters.AddWithValue("@rid", _selectedRoleId);
                    for (int i = 0; i < selectedKeys.Count; i++)
                        cmdPerm.Parameters.AddWithValue("@p" + i, selectedKeys[i]);
                    cmdPerm.ExecuteNonQuery();
                }

                tr.Commit();
                // Reloading clears the list selection. Reselecting by ID reloads the permissions
                // from the database, so the grid shows what was actually stored.
                LoadRoles();
                for (int i = 0; i < lbRoles.Items.Count; i++)
                    if ((lbRoles.Items[i] as RoleItem)?.ID == _selectedRoleId) { lbRoles.SelectedIndex = i; break; }
                BravatixMessageBox.ShowInfo(LanguageManager.T("Form.UserManagement.RoleSaved"));
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.SaveError") + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// Refuses a missing or system role with a warning, asks for confirmation, then deletes.
        /// The SQL repeats the IsSystem=0 filter, so this statement matches no system role.
        /// </summary>
        private void BtnDeleteRole_Click(object? sender, EventArgs e)
        {
            var item = lbRoles.SelectedItem as RoleItem;
            if (item == null || item.IsSystem)
            { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.SystemRoleCannotDelete")); return; }
            if (!BravatixMessageBox.AskQuestion(string.Format(LanguageManager.T("Form.UserManagement.DeleteRoleConfirm"), item.Name))) return;
            try
            {
                using var cn = new SqlConnection(MainForm.ConnectionString);
                cn.Open();
                using var cmd = new SqlCommand("DELETE FROM Bravatix_Roles WHERE ID=@id AND IsSystem=0", cn);
                cmd.Parameters.AddWithValue("@id", item.ID);
                cmd.ExecuteNonQuery();
                // Clears the editor and disables both role buttons before reloading, since the
                // deleted role can no longer be selected.
                _selectedRoleId        = -1;
                txtRoleName.Text       = "";
                txtRoleDesc.Text       = "";
                btnSaveRole.Enabled    = false;
                btnDeleteRole.Enabled  = false;
                LoadRoles();
            }
            catch (Exception ex)
            {
                BravatixMessageBox.ShowError(LanguageManager.T("Form.UserManagement.DeleteError") + "\n" + ex.Message);
            }
        }

        // ══ İç sınıf: Kullanıcı ekle / düzenle ════════════════════════════
        private class UserEditDialog : XtraForm
        {
            /// <summary>
            /// True for a new user: the username is editable and a password is required. In edit
            /// mode the username is read-only, and a blank password means keep the current one.
            /// </summary>
            private readonly bool        _isNew;
            private TextEdit txtUsername = null!;
            private TextEdit txtFullName = null!;
            private TextEdit txtPassword = null!;
            private TextEdit txtPasswordConfirm = null!;
            private CheckEdit chkIsActive = null!;

            /// <summary>
            /// The Result properties are set only when the OK handler passes validation; callers
            /// read them after ShowDialog returns OK.
            /// </summary>
            public string? ResultUsername { get; private set; }
            public string? ResultFullName { get; private set; }
            /// <summary>
            /// May be an empty string in edit mode when no new password was typed; the edit handler
            /// treats that as no change.
            /// </summary>
            public string? ResultPassword { get; private set; }
            public bool    ResultIsActive  { get; private set; }

            /// <summary>
            /// Lays out the rows from the top with a running y offset. Four labelled text boxes sit
            /// 34 pixels apart starting at 16, the active check box is at 152, and the buttons are
            /// 38 pixels lower at 190, so the client height becomes 240.
            /// </summary>
            public UserEditDialog(bool isNew, string username = "", string fullName = "", bool isActive = true)
            {
                _isNew  = isNew;
                Text    = isNew
                    ? LanguageManager.T("Form.UserManagement.NewUserTitle")
                    : LanguageManager.T("Form.UserManagement.EditUserTitle");
                Size    = new Size(380, 300);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition   = FormStartPosition.CenterParent;
                MaximizeBox = false; MinimizeBox = false;
                int rowY = 16;

                Controls.Add(MkLabel(LanguageManager.T("Form.UserManagement.UsernameLabel"), 14, rowY + 3, 110));
                txtUsername = new TextEdit { Location = new Point(128, rowY), Size = new Size(220, 22), Text = username };
                // In edit mode the username cannot be changed, and the edit handler does not write
                // it.
                if (!isNew) txtUsername.Properties.ReadOnly = true;
                Controls.Add(txtUsername);
                rowY += 34;

                Controls.Add(MkLabel(LanguageManager.T("Form.UserManagement.FullNameLabel"), 14, rowY + 3, 110));
                txtFullName = new TextEdit { Location = new Point(128, rowY), Size = new Size(220, 22), Text = fullName };
                Controls.Add(txtFullName);
                rowY += 34;

                Controls.Add(MkLabel(isNew ? LanguageManager.T("Form.UserManagement.PasswordLabel") : LanguageManager.T("Form.UserManagement.NewPasswordLabel"), 14, rowY + 3, 110));
                txtPassword = new TextEdit { Location = new Point(128, rowY), Size = new Size(220, 22) };
                txtPassword.Properties.PasswordChar = '●';
                Controls.Add(txtPassword);
                rowY += 34;

                Controls.Add(MkLabel(isNew ? LanguageManager.T("Form.UserManagement.PasswordConfirmNew") : LanguageManager.T("Form.UserManagement.PasswordConfirmEdit"), 14, rowY + 3, 110));
                txtPasswordConfirm = new TextEdit { Location = new Point(128, rowY), Size = new Size(220, 22) };
                txtPasswordConfirm.Properties.PasswordChar = '●';
                Controls.Add(txtPasswordConfirm);
                rowY += 34;

                chkIsActive = new CheckEdit { Text = LanguageManager.T("Form.UserManagement.ColActive"), Location = new Point(128, rowY), Size = new Size(100, 22), Checked = isActive };
                Controls.Add(chkIsActive);
                rowY += 38;

                var btnOk = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.SaveBtn"), Size = new Size(90, 30), Location = new Point(128, rowY) };
                btnOk.Click += BtnOk_Click;
                // Cancel closes through its DialogResult; OK closes only through BtnOk_Click,
                // after validation.
                var btnCancel = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.CancelBtn"), Size = new Size(90, 30), Location = new Point(226, rowY), DialogResult = DialogResult.Cancel };
                Controls.Add(btnOk); Controls.Add(btnCancel);
                ClientSize = new Size(360, rowY + 50);
                // Enter triggers the validating OK handler and Escape cancels.
                AcceptButton = btnOk; CancelButton = btnCancel;
                (isNew ? (Control)txtUsername : txtFullName).Focus();
            }

            /// <summary>
            /// Fixed-size label, 18 pixels high, so the text boxes line up at x 128 regardless of
            /// text length.
            /// </summary>
            private static LabelControl MkLabel(string text, int x, int y, int w)
            { var lbl = new LabelControl { Text = text, Location = new Point(x, y), AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(w, 18) }; return lbl; }

            /// <summary>
            /// Validation order: a username is required for a new user, then a password is required
            /// for a new user, and any typed password must equal the confirmation. An empty
            /// password in edit mode skips the match check, so the confirmation box is then
            /// ignored.
            /// </summary>
            private void BtnOk_Click(object? sender, EventArgs e)
            {
                string un = txtUsername.Text.Trim();
                string pw = txtPassword.Text;
                string pwc = txtPasswordConfirm.Text;
                if (_isNew && string.IsNullOrWhiteSpace(un))
                { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.UsernameRequired")); txtUsername.Focus(); return; }
                if (_isNew && string.IsNullOrWhiteSpace(pw))
                { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.PasswordRequired")); txtPassword.Focus(); return; }
                if (!string.IsNullOrEmpty(pw) && pw != pwc)
                { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.PasswordMismatch")); txtPasswordConfirm.Focus(); return; }
                ResultUsername = un;
                // A blank full name becomes null, which the callers store as NULL; otherwise the
                // trimmed text is kept. The password is not trimmed.
                ResultFullName = string.IsNullOrWhiteSpace(txtFullName.Text) ? null : txtFullName.Text.Trim();
                ResultPassword = pw;
                ResultIsActive = chkIsActive.Checked;
                // The caller checks DialogResult OK; Close then ends ShowDialog.
                DialogResult   = DialogResult.OK;
                Close();
            }
        }

        // ══ Şube veri sınıfı ══════════════════════════════════════════════
        private class BranchItem
        {
            /// <summary>
            /// A branch as shown in the branch check list. After LoadBranches, Code and Name are
            /// never null.
            /// </summary>
            public int    ID   { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            /// <summary>
            /// Shows Code - Name, for example A1 - Main, or only the name when the code is blank.
            /// </summary>
            public override string ToString()
                => string.IsNullOrWhiteSpace(Code) ? Name : Code + " - " + Name;
        }

        // ══ İç sınıf: Parola sıfırlama ════════════════════════════════════
        private class PasswordResetDialog : XtraForm
        {
            private TextEdit txtPassword = null!;
            private TextEdit txtPasswordConfirm = null!;
            /// <summary>
            /// Set only after validation; the caller hashes it before writing it to the database.
            /// </summary>
            public string? NewPassword { get; private set; }

            /// <summary>
            /// Fixed-size dialog with the username formatted into the translated title; controls
            /// sit at absolute positions in a 340 by 140 client area.
            /// </summary>
            public PasswordResetDialog(string username)
            {
                Text  = string.Format(LanguageManager.T("Form.UserManagement.ResetPasswordTitle"), username);
                Size  = new Size(360, 190);
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition   = FormStartPosition.CenterParent;
                MaximizeBox = false; MinimizeBox = false;

                Controls.Add(new LabelControl { Text = LanguageManager.T("Form.UserManagement.NewPasswordReqLabel"), Location = new Point(14, 19), AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(100, 18) });
                txtPassword = new TextEdit { Location = new Point(120, 16), Size = new Size(200, 22) };
                txtPassword.Properties.PasswordChar = '●';
                Controls.Add(txtPassword);

                Controls.Add(new LabelControl { Text = LanguageManager.T("Form.UserManagement.PasswordConfirmReqLabel"), Location = new Point(14, 53), AutoSizeMode = LabelAutoSizeMode.None, Size = new Size(100, 18) });
                txtPasswordConfirm = new TextEdit { Location = new Point(120, 50), Size = new Size(200, 22) };
                txtPasswordConfirm.Properties.PasswordChar = '●';
                Controls.Add(txtPasswordConfirm);

                var btnOk  = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.SaveBtn"), Size = new Size(90, 30), Location = new Point(120, 90) };
                btnOk.Click += BtnOk_Click;
                var btnCan = new SimpleButton { Text = LanguageManager.T("Form.UserManagement.CancelBtn"), Size = new Size(90, 30), Location = new Point(218, 90), DialogResult = DialogResult.Cancel };
                Controls.Add(btnOk); Controls.Add(btnCan);
                ClientSize = new Size(340, 140);
                AcceptButton = btnOk; CancelButton = btnCan;
                txtPassword.Focus();
            }

            /// <summary>
            /// Rejects an empty or whitespace-only password and a mismatched confirmation, focusing
            /// the box to correct. Otherwise it stores the text untrimmed and closes with OK.
            /// </summary>
            private void BtnOk_Click(object? sender, EventArgs e)
            {
                string pw = txtPassword.Text;
                if (string.IsNullOrWhiteSpace(pw)) { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.PasswordEmpty")); txtPassword.Focus(); return; }
                if (pw != txtPasswordConfirm.Text) { BravatixMessageBox.ShowWarning(LanguageManager.T("Form.UserManagement.PasswordMismatch")); txtPasswordConfirm.Focus(); return; }
                NewPassword  = pw;
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
