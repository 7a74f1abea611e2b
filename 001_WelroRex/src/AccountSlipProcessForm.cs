/*
 * Creates and edits a current-account slip: a header with number, date, type, description, status
 * and debit/credit totals sits above a grid of lines, and each line ties a firm to a debit and/or
 * credit amount. The constructor builds all controls, but the grid is configured and data is read
 * only in the Load handler. A slip id of 0 gets a fresh number and an empty list; any other id is
 * read through AccountSlipService. Either way the shared _lines list is bound to the grid and
 * drives totals, validation and saving. Saving maps lines to DTOs and sends them to the service as
 * a draft or as approved; an approved slip reopens read-only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using WelroRex.Business.Services;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;
using WelroRex.Data;
using WelroRex.Forms.Base;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Security;

namespace WelroRex
{
    /// <summary>
    /// Cari Fiş İşleme Formu
    /// </summary>
    public class AccountSlipProcessForm : BaseProcessForm
    {
        /// <summary>
        /// Zero means a new slip. Any other value makes Load call LoadData and is sent back as the
        /// slip ID on save.
        /// </summary>
        private readonly int _slipId;
        /// <summary>
        /// Set only by LoadData from the stored slip. While true, the Delete key, the row context
        /// menu and the delete button all refuse to remove lines.
        /// </summary>
        private bool _isApproved = false;
        /// <summary>
        /// Serves as the grid data source and is the single list used for totals, validation and
        /// save. It stays null until the Load handler assigns it, so code that reads it must run
        /// after Load.
        /// </summary>
        private BindingList<AccountSlipLineRow> _lines;
        private readonly AccountSlipService _service;

        // Controls
        private TextEdit txtSlipNumber;
        private DateEdit dateSlipDate;
        private ComboBoxEdit comboSlipType;
        private TextEdit txtDescription;
        /// <summary>
        /// Shows Draft in orange or Approved in green; it is set either for a new slip or by
        /// LoadData.
        /// </summary>
        private Label lblStatus;
        /// <summary>
        /// Both total labels are rewritten by CalculateTotals with N2 sums over all lines.
        /// </summary>
        private Label lblTotalDebit;
        private Label lblTotalCredit;

        // Grid
        private GridControl gridControl;
        private GridView gridView;
        private SimpleButton btnApprove;
        private SimpleButton btnAddLine;
        private SimpleButton btnDeleteLine;
        /// <summary>
        /// Optional type to preselect for a new slip only; when editing, LoadData selects the
        /// stored type instead.
        /// </summary>
        private AccountSlipType? _initialType;
        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // Module ve Help Key
        protected override AppPermission? FormModule => AppPermission.CurrentAccountSlips;
        protected override string FormHelpKey => "AccountSlipProcess";

        /// <summary>
        /// Constructor - Yeni kayıt vs Mevcut kayıt
        /// </summary>
        public AccountSlipProcessForm(int slipId = 0, AccountSlipType? initialType = null) : base(slipId)
        {
            // Order matters here. InitializeComponent creates the container, BuildUI creates every
            // control, and only then is the Load handler attached, so grid configuration and data
            // loading wait until the form loads.
            _slipId = slipId;
            _initialType = initialType;
            // One service instance per form, bound to the main connection string, is used for both
            // loading and saving.
            _service = new AccountSlipService(MainForm.ConnectionString);
            InitializeComponent();
            BuildUI();
            this.Load += AccountSlipProcessForm_Load;
        }

        /// <summary>
        /// Form UI'ını oluştur
        /// </summary>
        private void BuildUI()
        {
            // Form tanımla
            FormTitle = LanguageManager.T("Form.AccountSlip.ProcessTitle");
            // The window text starts as the bare title; UpdateWindowTitle later appends the type
            // and number when both are present.
            this.Text = FormTitle;
            this.Size = new Size(1000, 700);
            this.StartPosition = FormStartPosition.CenterParent;

            // Header Panel (Üst Alan)
            var headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                Padding = new Padding(10)
            };

            // Slip Number
            var lblSlipNumber = new Label
            {
                Text = LanguageManager.T("Entity.AccountSlip.SlipNumber") + ":",
                Left = 10,
                Top = 15,
                Width = 60,
                TextAlign = ContentAlignment.MiddleRight
            };
            // Read-only because the number comes either from GenerateSlipNumber or from the stored
            // slip.
            txtSlipNumber = new TextEdit
            {
                Left = 75,
                Top = 12,
                Width = 150,
                Properties = { ReadOnly = true }
            };

            // Slip Date
            var lblDate = new Label
            {
                Text = LanguageManager.T("Common.Date") + ":",
                Left = 240,
                Top = 15,
                Width = 50,
                TextAlign = ContentAlignment.MiddleRight
            };
            // The mask also acts as the display format, so the date shows day, month and year
            // separated by dots.
            dateSlipDate = new DateEdit
            {
                Left = 295,
                Top = 12,
                Width = 120,
                Properties =
                {
                    Mask = { EditMask = "dd.MM.yyyy", UseMaskAsDisplayFormat = true }
                }
            };

            // Slip Type
            var lblType = new Label
            {
                Text = LanguageManager.T("Common.Type") + ":",
                Left = 430,
                Top = 15,
                Width = 60,
                TextAlign = ContentAlignment.MiddleRight
            };
            comboSlipType = new ComboBoxEdit
            {
                Left = 495,
                Top = 12,
                Width = 150
            };
            // Each enum value becomes an item showing its Description attribute, or its plain name
            // when it has none. The item's Value holds the enum itself, which later code casts
            // back to AccountSlipType.
            foreach (AccountSlipType type in Enum.GetValues(typeof(AccountSlipType)))
            {
                // Enum description'ını al
                var field = type.GetType().GetField(type.ToString());
                var desc = (System.ComponentModel.DescriptionAttribute)
                    Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
                
                comboSlipType.Properties.Items.Add(new ComboBoxItem(desc?.Description ?? type.ToString(), type));
            }
            // Selected before the SelectedIndexChanged handler is attached, so no title or column
            // update runs here. ConfigureGrid applies the column layout for this type later.
            comboSlipType.SelectedIndex = 0;
            
            // Fiş Tipi düzenlemeyi engelle
            try
            {
                // Locks the type so the user cannot change it. Only code (the initial type or the
                // stored slip) selects it. The empty catch lets construction continue if any of
                // these editor settings throws.
                comboSlipType.Properties.ReadOnly = true;
                comboSlipType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                if (comboSlipType.Properties.Buttons.Count > 0)
                    comboSlipType.Properties.Buttons[0].Enabled = false;
            }
            catch { }

            // Update window title when number or type changes
            txtSlipNumber.EditValueChanged += (s, e) => UpdateWindowTitle();
            // Fires when code selects the initial or stored type. Load runs ConfigureGrid first,
            // so the debit and credit columns already exist when UpdateColumnsBySlipType is
            // reached. The empty catch ignores a failed cast or column update.
            comboSlipType.SelectedIndexChanged += (s, e) =>
            {
                UpdateWindowTitle();
                // Fiş tipi değiştiğinde grid kolonlarını güncelle
                try
                {
                    if (comboSlipType.SelectedItem != null)
                    {
                        var slipType = (AccountSlipType)((ComboBoxItem)comboSlipType.SelectedItem).Value;
                        UpdateColumnsBySlipType(slipType);
                    }
                }
                catch { }
            };

            // Status
            lblStatus = new Label
            {
                Left = 660,
                Top = 15,
                Width = 120,
                Font = new Font(this.Font, FontStyle.Bold)
            };

            // Description
            var lblDescription = new Label
            {
                Text = LanguageManager.T("Common.Description") + ":",
                Left = 10,
                Top = 50,
                Width = 60,
                TextAlign = ContentAlignment.MiddleRight
            };
            txtDescription = new TextEdit
            {
                Left = 75,
                Top = 47,
                Width = 570
            };

            // Total labels
            var lblTotalDebitCaption = new Label
            {
                Text = LanguageManager.T("Entity.AccountSlip.TotalDebit") + ":",
                Left = 10,
                Top = 85,
                Width = 60,
                TextAlign = ContentAlignment.MiddleRight
            };
            // Shows the placeholder text until CalculateTotals runs at the end of Load.
            lblTotalDebit = new Label
            {
                Text = "0,00",
                Left = 75,
                Top = 85,
                Width = 100,
                Font = new Font(this.Font, FontStyle.Bold),
                ForeColor = Color.FromArgb(178, 34, 34) // Firebrick
            };

            var lblTotalCreditCaption = new Label
            {
                Text = LanguageManager.T("Entity.AccountSlip.TotalCredit") + ":",
                Left = 180,
                Top = 85,
                Width = 70,
                TextAlign = ContentAlignment.MiddleRight
            };
            lblTotalCredit = new Label
            {
                Text = "0,00",
                Left = 255,
                Top = 85,
                Width = 100,
                Font = new Font(this.Font, FontStyle.Bold),
                ForeColor = Color.FromArgb(46, 139, 87) // SeaGreen
            };

            // All header controls use fixed pixel positions inside the 120-pixel top panel.
            headerPanel.Controls.AddRange(new Control[]
            {
                lblSlipNumber, txtSlipNumber, lblDate, dateSlipDate, lblType, comboSlipType,
                lblStatus, lblDescription, txtDescription,
                lblTotalDebitCaption, lblTotalDebit, lblTotalCreditCaption, lblTotalCredit
            });

            // Grid Panel
            var gridPanel = new Panel
            {
                Dock = DockStyle.Fill
            };

            // Toolbar
            var toolbarPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 35,
                Padding = new Padding(5)
            };

            btnAddLine = new SimpleButton
            {
                Text = LanguageManager.T("Common.New"),
                Left = 5,
                Top = 5,
                Width = 100,
                Visible = false
            };

            btnDeleteLine = new SimpleButton
            {
                Text = LanguageManager.T("Common.Delete"),
                Left = 5,
                Top = 5,
                Width = 100
            };
            btnDeleteLine.Click += BtnDeleteLine_Click;

            // Only the delete button goes on the toolbar.
            toolbarPanel.Controls.AddRange(new Control[] { btnDeleteLine });

            // Grid
            gridControl = new GridControl
            {
                Dock = DockStyle.Fill
            };
            // The view is created on the grid control, made its main view and registered in its
            // view collection.
            gridView = new GridView(gridControl);
            gridControl.MainView = gridView;
            gridControl.ViewCollection.Add(gridView);

            // WinForms docks controls from the last added backwards. The toolbar therefore claims
            // the top strip and the grid fills what remains; adding them in the other order would
            // let the grid cover the toolbar.
            gridPanel.Controls.Add(gridControl);
            gridPanel.Controls.Add(toolbarPanel);

            // Bottom Panel için Approve butonu ekle
            if (panelBottom != null)
            {
                // panelBottom comes from the base form. The approve button exists only when that
                // panel does, so btnApprove can stay null, and SetReadOnlyMode checks for that.
                btnApprove = new SimpleButton
                {
                    Text = LanguageManager.T("Common.Approved"),
                    Width = 100,
                    Name = "btnApprove"
                };
                btnApprove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                btnApprove.Padding = new Padding(6);
                btnApprove.Click += BtnApprove_Click;
                
                // Konumunu manuel ayarla
                btnApprove.Location = new Point(panelBottom.Width - 265, 11);
                panelBottom.Controls.Add(btnApprove);
            }

            // Ana kontrolleri ekle
            this.Controls.Add(gridPanel);
            // The header is added last, so it docks to the top first and the grid panel fills the
            // rest of the form.
            this.Controls.Add(headerPanel);
        }

        /// <summary>
        /// Pencere başlığını hareket numarası ile güncelle
        /// </summary>
        private void UpdateWindowTitle()
        {
            try
            {
                // ComboBoxItem.ToString returns its display text. With type text T and number N
                // the title becomes the form title followed by " (T - N)". A blank type or number
                // leaves the bare title.
                var typeStr = comboSlipType.SelectedItem != null ? comboSlipType.SelectedItem.ToString() : comboSlipType.Text;
                var numStr = txtSlipNumber.Text?.Trim();
                if (!string.IsNullOrWhiteSpace(typeStr) && !string.IsNullOrWhiteSpace(numStr))
                {
                    this.Text = FormTitle + " (" + typeStr + " - " + numStr + ")";
                }
                else
                {
                    this.Text = FormTitle;
                }
            }
            catch { }
        }

        /// <summary>
        /// Form yüklendiğinde
        /// </summary>
        private void AccountSlipProcessForm_Load(object sender, EventArgs e)
        {
            // Must run before any type selection below, because selecting a type calls
            // UpdateColumnsBySlipType, which needs the grid columns to exist.
            ConfigureGrid();

            if (_slipId == 0)
            {
                // Yeni kayıt
                dateSlipDate.EditValue = DateTime.Today;
                // A new slip is numbered for today's date, the same date placed in the date
                // editor.
                txtSlipNumber.Text = GenerateSlipNumber(DateTime.Today);
                _lines = new BindingList<AccountSlipProcessForm.AccountSlipLineRow>();
                lblStatus.Text = LanguageManager.T("Common.Draft");
                lblStatus.ForeColor = Color.Orange;
                
                // The item is matched by enum value. If nothing matches, the first item selected
                // in BuildUI stays selected.
                if (_initialType != null)
                {
                    foreach (ComboBoxItem item in comboSlipType.Properties.Items)
                    {
                        if ((AccountSlipType)item.Value == _initialType.Value)
                        {
                            comboSlipType.SelectedItem = item;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Mevcut kayıt düzenle
                LoadData();
            }

            // Bound after both branches because LoadData replaces _lines with a new list. Binding
            // earlier would leave the grid showing a list that edits, totals and saving never see.
            gridControl.DataSource = _lines;
            CalculateTotals();
            UpdateWindowTitle();
        }

        /// <summary>
        /// Grid konfigürasyonu
        /// </summary>
        private void ConfigureGrid()
        {
            gridView.OptionsView.ShowGroupPanel = false;
            // Existing columns are cleared so the setup below starts from an empty column set.
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            gridView.Columns.Clear();

            // Firm Code
            var colFirmCode = gridView.Columns.AddVisible("FirmCode", LanguageManager.T("Entity.CariHesap.Code"));
            // Firm codes use a button editor. Its button opens the firm picker, and F3, Enter or
            // F4 inside the editor do the same through RepoFirm_KeyDown.
            colFirmCode.Width = 120;
            var repoFirm = new RepositoryItemButtonEdit();
            repoFirm.ButtonClick += RepoFirm_ButtonClick;
            repoFirm.KeyDown += RepoFirm_KeyDown;
            // Registering the repository item with the grid control ties its lifetime to the grid.
            gridControl.RepositoryItems.Add(repoFirm);
            colFirmCode.ColumnEdit = repoFirm;
            // F3 tuşu destekleniyor

            // Firm Name (read-only)
            var colFirmName = gridView.Columns.AddVisible("FirmName", LanguageManager.T("Entity.CariHesap.Definition"));
            colFirmName.Width = 300;
            // Firm names are filled only by the firm picker or by the code lookup in
            // GridView_CellValueChanged, never typed.
            colFirmName.OptionsColumn.AllowEdit = false;

            // Debit Amount
            var colDebit = gridView.Columns.AddVisible("DebitAmount", LanguageManager.T("Entity.AccountSlip.TotalDebit"));
            colDebit.Width = 120;
            // N2 shows two decimals using the current culture's separators.
            colDebit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colDebit.DisplayFormat.FormatString = "N2";

            // Credit Amount
            var colCredit = gridView.Columns.AddVisible("CreditAmount", LanguageManager.T("Entity.AccountSlip.TotalCredit"));
            colCredit.Width = 120;
            colCredit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            colCredit.DisplayFormat.FormatString = "N2";

            // Description
            var colDescription = gridView.Columns.AddVisible("Description", LanguageManager.T("Common.Description"));
            colDescription.Width = 250;

            // Grid ayarları
            gridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;
            // Built-in row adding and deleting are off. New lines come from the firm picker and
            // the F3/Enter/F4 handler, and removals go through the delete handlers, which check
            // the approval state.
            gridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            gridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            // Opens a cell editor on the first mouse press instead of requiring a second click.
            gridView.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.MouseDown;

            gridView.InitNewRow += GridView_InitNewRow;
            gridView.CellValueChanged += GridView_CellValueChanged;
            gridView.KeyDown += GridView_KeyDown; // Delete tuşu ile satır silme
            gridView.PopupMenuShowing += GridView_PopupMenuShowing; // Sağ tık menü

            // BuildUI always selects a first type before any grid columns exist, so the column
            // layout for the current type is applied here. The empty catch ignores a failed cast.
            try
            {
                // İlk açılış anında fiş tipi seçili geliyorsa kolonlar düzgün ayarlanabilsin.
                if (comboSlipType.SelectedItem != null)
                {
                    var slipType = (AccountSlipType)((ComboBoxItem)comboSlipType.SelectedItem).Value;
                    UpdateColumnsBySlipType(slipType);
                }
            }
            catch { }
        }

        /// <summary>
        /// Fiş tipine göre kolon görünürlüğünü ayarlar
        /// </summary>
        private void UpdateColumnsBySlipType(AccountSlipType slipType)
        {
            // Columns are found by field name. If ConfigureGrid has not added them yet, the method
            // returns without changes.
            var colDebit = gridView.Columns["DebitAmount"];
            var colCredit = gridView.Columns["CreditAmount"];

            if (colDebit == null || colCredit == null) return;

            // DebitNote shows and allows only debit, CreditNote only credit, and every other type
            // both. A hidden column keeps its values in the rows, and they still count in the
            // totals and are saved.
            switch (slipType)
            {
                case AccountSlipType.DebitNote: // Borç Dekontu
                    colDebit.Visible = true;
                    colDebit.OptionsColumn.AllowEdit = true;
                    colCredit.Visible = false;
                    colCredit.OptionsColumn.AllowEdit = false;
                    break;

                case AccountSlipType.CreditNote: // Alacak Dekontu
                    colDebit.Visible = false;
                    colDebit.OptionsColumn.AllowEdit = false;
                    colCredit.Visible = true;
                    colCredit.OptionsColumn.AllowEdit = true;
                    break;

                default: // Hem borç hem alacak
                    colDebit.Visible = true;
                    colDebit.OptionsColumn.AllowEdit = true;
                    colCredit.Visible = true;
                    colCredit.OptionsColumn.AllowEdit = true;
                    break;
            }

            try
            {
                // Redraws the grid so the visibility and edit changes take effect; a failure is
                // ignored.
                gridView.RefreshData();
            }
            catch { }
        }

        /// <summary>
        /// Grid sağ tık menüsü oluştur
        /// </summary>
        private void GridView_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            // Adds a Delete entry only to row menus and only while the slip is not approved. The
            // entry reuses BtnDeleteLine_Click, which acts on the focused row.
            if (e.MenuType == GridMenuType.Row && !_isApproved)
            {
                // Satır silme menüsü ekle
                var deleteItem = new DevExpress.Utils.Menu.DXMenuItem(LanguageManager.T("Common.Delete"), (s, ev) =>
                {
                    BtnDeleteLine_Click(null, null);
                });
                e.Menu.Items.Add(deleteItem);
            }
        }

        /// <summary>
        /// Grid klavye tuşu
        /// </summary>
        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // A plain Delete press is swallowed so it never removes a line. Shift+Delete
                // removes the focused line after a confirmation.
                if (e.KeyCode == Keys.Delete)
                {
                    if (!_isApproved)
                    {
                        // Tek Delete: satır silme — istenmediği için engeller.
                        // Shift+Delete: işaretli satırı güvenli olarak siler.
                        if (!e.Shift)
                        {
                            e.Handled = true;
                            e.SuppressKeyPress = true;
                            return;
                        }

                        // The focused row is null when focus is not on a data row, in which case
                        // nothing is removed.
                        var row = gridView.GetFocusedRow() as AccountSlipProcessForm.AccountSlipLineRow;
                        if (row == null) return;

                        if (!BravatixMessageBox.AskDelete(LanguageManager.T("Validation.DeleteRowConfirm"))) return;

                        // Removing the row from the BindingList updates the grid through the
                        // binding.
                        _lines.Remove(row);
                        e.Handled = true;
                    }
                    else
                    {
                        // Approved durumda silme yapılmasın
                        e.Handled = true;
                        // On an approved slip every Delete press is swallowed.
                        e.SuppressKeyPress = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this handler is shown as an error message instead of
                // propagating.
                ShowError(LanguageManager.T("Common.ErrorDuringOperation") + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Yeni satır başlat
        /// </summary>
        private void GridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var row = gridView.GetRow(e.RowHandle) as AccountSlipProcessForm.AccountSlipLineRow;
            if (row == null) return;

            var maxLine = _lines.Where(l => l != row).Select(l => l.LineNumber).DefaultIfEmpty(0).Max();
            row.LineNumber = maxLine + 1;
            
            // Varsayılan değerler
            if (row.DebitAmount == 0 && row.CreditAmount == 0)
            {
                row.DebitAmount = 0;
                row.CreditAmount = 0;
            }
        }

        /// <summary>
        /// Veri yükle
        /// </summary>
        protected override void LoadData()
        {
            // When the service returns no slip, _lines becomes an empty list and every header
            // field keeps its constructor default.
            var slip = _service.LoadAccountSlip(_slipId);
            if (slip == null) { _lines = new BindingList<AccountSlipProcessForm.AccountSlipLineRow>(); return; }

            txtSlipNumber.Text = slip.SlipNumber;
            dateSlipDate.EditValue = slip.SlipDate;
            txtDescription.Text = slip.Description;
            // Must be set before SetReadOnlyMode and before any delete handler can run, since they
            // all read this flag.
            _isApproved = slip.IsApproved;

            // Slip Type
            foreach (ComboBoxItem item in comboSlipType.Properties.Items)
            {
                // Selecting the item fires SelectedIndexChanged, which refreshes the title and the
                // debit/credit column layout for the stored type.
                if ((AccountSlipType)item.Value == slip.SlipType)
                {
                    comboSlipType.SelectedItem = item;
                    break;
                }
            }

            // Status
            if (_isApproved)
            {
                lblStatus.Text = LanguageManager.T("Common.Approved");
                lblStatus.ForeColor = Color.Green;
                // Locks every editor for an approved slip.
                SetReadOnlyMode();
            }
            else
            {
                lblStatus.Text = LanguageManager.T("Common.Draft");
                lblStatus.ForeColor = Color.Orange;
            }

            // Lines
            var lines = (slip.Lines ?? new List<AccountSlipLine>()).OrderBy(x => x.LineNumber)
                .Select(l => new AccountSlipProcessForm.AccountSlipLineRow
                {
                    ID = l.ID,
                    LineNumber = l.LineNumber,
                    FirmId = l.FirmId,
                    FirmCode = l.Firm?.Code,
                    FirmName = l.Firm?.Definition,
                    DebitAmount = l.DebitAmount,
                    CreditAmount = l.CreditAmount,
                    Description = l.Description
                })
                .ToList();

            // Lines are ordered by LineNumber and copied into row objects. Firm code and name come
            // from each line's Firm and stay null when it is absent. This new list replaces
            // _lines, and Load binds it to the grid afterwards.
            _lines = new BindingList<AccountSlipProcessForm.AccountSlipLineRow>(lines);
        }

        /// <summary>
        /// Sadece okunur modu
        /// </summary>
        protected override void SetReadOnlyMode()
        {
            // The type combo is already read-only from BuildUI, so this call only keeps it that
            // way.
            dateSlipDate.Properties.ReadOnly = true;
            comboSlipType.Properties.ReadOnly = true;
            txtDescription.Properties.ReadOnly = true;
            gridView.OptionsBehavior.Editable = false;
            // The null checks cover buttons that may never have been created, such as btnApprove
            // when the base form has no bottom panel.
            if (btnAddLine != null) btnAddLine.Enabled = false;
            if (btnDeleteLine != null) btnDeleteLine.Enabled = false;
            try { if (btnSave != null) btnSave.Enabled = false; } catch { }
            if (btnApprove != null) btnApprove.Enabled = false;
        }

        /// <summary>
        /// Fiş numarası oluştur
        /// </summary>
        private string GenerateSlipNumber(DateTime date)
        {
            try
            {
                // The number comes from the SQL Server numberator for the ACCOUNT_SLIP key of the
                // active company in the GLOBAL scope. The sequence restarts yearly, starts at 1
                // and steps by 1, and the template is passed as the default format.
                var result = new WelroRex.Core.Numbering.SqlServerDocumentNumberator().GetNext(
                    MainForm.ConnectionString,
                    new WelroRex.Core.Numbering.DocumentNumberRequest
                    {
                        DocumentKey = "ACCOUNT_SLIP",
                        CompanyId = MainForm.ActiveCompanyId,
                        ScopeKey = "GLOBAL",
                        DocumentDate = date,
                        ResetPolicy = WelroRex.Core.Numbering.DocumentNumberResetPolicy.Yearly,
                        DefaultTemplate = "FIS-{YYYY}-{SEQ:6}",
                        StartNumber = 1,
                        Step = 1
                    });
                return result.Number;
            }
            catch
            {
                // If numbering fails for any reason, the number is built locally from the given
                // date, so no database sequence value is consumed.
                return $"FIS-{date:yyyy}-{date:HHmmss}";
            }
        }

        /// <summary>
        /// Firma seçim butonu
        /// </summary>
        private void RepoFirm_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // The picker dialog is disposed when this block ends, whatever the result.
            using (var dlg = new FirmListForSelect())
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    Firm firm = null;
                    try
                    {
                        // A short-lived context loads the chosen firm by ID. A lookup failure is
                        // swallowed and treated as no firm, which leaves the grid unchanged.
                        using (var context = new SuiteDbContext(MainForm.ConnectionString))
                        {
                            firm = context.firms.FirstOrDefault(f => f.ID == dlg.SeciliFirmaID);
                        }
                    }
                    catch { }
                    if (firm == null) return;

                    // focused satırı bulundu; eğer gerçek satır değilse, yeni bir satır oluştur ve ekle
                    var handle = gridView.FocusedRowHandle;
                    var row = gridView.GetRow(handle) as AccountSlipProcessForm.AccountSlipLineRow;
                    // A null row means focus is not on a data row, for example the new item row. A
                    // fresh line is then appended for the chosen firm instead of overwriting
                    // anything.
                    if (row == null)
                    {
                        // Create new row entry
                        var newRow = new AccountSlipProcessForm.AccountSlipLineRow
                        {
                            FirmId = firm.ID,
                            FirmCode = firm.Code,
                            FirmName = firm.Definition
                        };
                        var nextLine = _lines.Select(l => l.LineNumber).DefaultIfEmpty(0).Max() + 1;
                        newRow.LineNumber = nextLine;
                        _lines.Add(newRow);
                        gridView.RefreshData();
                        // The row handle is derived from the list index so focus moves onto the
                        // line just added.
                        var newRowHandle = gridView.GetRowHandle(_lines.IndexOf(newRow));
                        try { gridView.FocusedRowHandle = newRowHandle; } catch { }
                    }
                    else
                    {
                        // Only the firm fields are overwritten; the amounts and description on the
                        // focused line are kept.
                        row.FirmId = firm.ID;
                        row.FirmCode = firm.Code;
                        row.FirmName = firm.Definition;
                        gridView.RefreshRow(handle);
                    }
                }
            }
        }

        /// <summary>
        /// Firma düzenleyici tuşu
        /// </summary>
        private void RepoFirm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3 || e.KeyCode == Keys.Return || e.KeyCode == Keys.F4)
            {
                // On the new item row, a blank line is appended and focused first, so the picker
                // opened below fills that line rather than appending another.
                if (gridView.FocusedRowHandle == DevExpress.XtraGrid.GridControl.NewItemRowHandle)
                {
                    // Yeni satır oluştur: LineNumber ata ve ekle
                    var nextLine = _lines.Count > 0 ? _lines.Max(x => x.LineNumber) + 1 : 1;
                    var row = new AccountSlipProcessForm.AccountSlipLineRow { LineNumber = nextLine };
                    _lines.Add(row);
                    gridControl.RefreshDataSource();
                    var handle = gridView.GetRowHandle(_lines.IndexOf(row));
                    try { gridView.FocusedRowHandle = handle; } catch { }
                }
                // Null event args are passed because RepoFirm_ButtonClick does not read them.
                // Marking the key handled stops the grid from also acting on it.
                RepoFirm_ButtonClick(sender, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hücre değeri değişti
        /// </summary>
        private void GridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Totals are recalculated only when an amount cell changes.
            if (e.Column.FieldName == "DebitAmount" || e.Column.FieldName == "CreditAmount")
            {
                CalculateTotals();
            }

            if (e.Column.FieldName == "FirmCode")
            {
                // An empty or whitespace code is ignored and the row stays as it is.
                var code = (e.Value as string ?? "").Trim();
                if (string.IsNullOrEmpty(code)) return;
                var row = gridView.GetRow(e.RowHandle) as AccountSlipProcessForm.AccountSlipLineRow;
                if (row == null) return;
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // Takes the first active firm whose code equals the input or whose definition
                    // contains it. For example, "AB" matches a firm coded AB or one named XABY.
                    // When several match, the database order decides which one is returned.
                    var firm = context.firms.FirstOrDefault(f => f.Status && (f.Code == code || f.Definition.Contains(code)));
                    if (firm != null)
                    {
                        row.FirmId = firm.ID;
                        row.FirmCode = firm.Code;
                        row.FirmName = firm.Definition;
                        gridView.RefreshRow(e.RowHandle);
                    }
                    else if (row.FirmId > 0)
                    {
                        // No match but an earlier firm exists: the code cell is restored to that
                        // firm's stored code. With no match and no earlier firm, the typed text
                        // stays and FirmId stays 0, so save validation rejects the slip.
                        row.FirmCode = context.firms.Where(f => f.ID == row.FirmId).Select(f => f.Code).FirstOrDefault();
                        gridView.RefreshRow(e.RowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Toplamları hesapla
        /// </summary>
        private void CalculateTotals()
        {
            // Sums cover every line whatever the column visibility. For example, debit 100 and
            // credit 40 show as 100 and 40 with two culture-formatted decimals.
            decimal totalDebit = _lines.Sum(x => x.DebitAmount);
            decimal totalCredit = _lines.Sum(x => x.CreditAmount);

            lblTotalDebit.Text = totalDebit.ToString("N2");
            lblTotalCredit.Text = totalCredit.ToString("N2");
        }

        /// <summary>
        /// Satır sil
        /// </summary>
        private void BtnDeleteLine_Click(object sender, EventArgs e)
        {
            // Acts on the focused line and does nothing once the slip is approved; the BindingList
            // removal refreshes the grid.
            var row = gridView.GetFocusedRow() as AccountSlipProcessForm.AccountSlipLineRow;
            if (row != null && !_isApproved)
            {
                _lines.Remove(row);
            }
        }

        /// <summary>
        /// Kaydet
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // On a successful draft save the dialog closes with OK. A failure leaves it open after
            // SaveData's message.
            if (SaveData(approve: false))
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Onayla
        /// </summary>
        private void BtnApprove_Click(object sender, EventArgs e)
        {
            // If the user declines the confirmation, nothing is saved.
            if (!BravatixMessageBox.AskQuestion(LanguageManager.T("Validation.ApproveConfirm"))) return;

            if (SaveData(approve: true))
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Veri kaydet
        /// </summary>
        private bool SaveData(bool approve)
        {
            // Commits any cell still being edited so its value is in _lines before validation
            // reads it.
            gridView.CloseEditor();

            // Validasyonlar
            if (_lines.Count == 0)
            {
                XtraMessageBox.Show(LanguageManager.T("Validation.AtLeastOneRow"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // FirmId 0 marks a line whose firm was never picked or resolved.
            var hasInvalidLines = _lines.Any(x => x.FirmId == 0);
            if (hasInvalidLines)
            {
                XtraMessageBox.Show(LanguageManager.T("Validation.SomeLinesNoAccount"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (comboSlipType.SelectedItem == null)
            {
                XtraMessageBox.Show(LanguageManager.T("Validation.SlipTypeRequired"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            var slipType = (AccountSlipType)((ComboBoxItem)comboSlipType.SelectedItem).Value;

            // Mahsup fişi için debit = credit olmalı
            if (slipType == AccountSlipType.Transfer)
            {
                decimal totalDebit = _lines.Sum(x => x.DebitAmount);
                decimal totalCredit = _lines.Sum(x => x.CreditAmount);

                if (totalDebit != totalCredit)
                {
                    XtraMessageBox.Show(LanguageManager.T("Validation.DebitCreditMustMatch"), LanguageManager.T("MsgTitle.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }

            try
            {
                // ID is 0 for a new slip and the loaded id otherwise. The date is cast straight
                // from the date editor's value.
                var slip = new AccountSlip
                {
                    ID = _slipId,
                    SlipNumber = txtSlipNumber.Text,
                    SlipDate = (DateTime)dateSlipDate.EditValue,
                    SlipType = slipType,
                    Description = txtDescription.Text
                };

                // Only the line number, firm id, amounts and description are sent; the row's ID
                // and its firm code and name are not.
                var lineDtos = _lines.Select(row => new AccountSlipLineDto
                {
                    LineNumber = row.LineNumber,
                    FirmId = row.FirmId,
                    DebitAmount = row.DebitAmount,
                    CreditAmount = row.CreditAmount,
                    Description = row.Description
                }).ToList();

                // The service receives the approval flag with the active user name and company.
                // Any exception it throws is caught below and shown, and the method returns false.
                _service.SaveAccountSlip(slip, lineDtos, approve, MainForm.ActiveUserName, MainForm.ActiveCompanyId);
                return true;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(LanguageManager.T("Common.ErrorDuringOperation") + ": " + ex.Message, LanguageManager.T("MsgTitle.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Form doğrulaması
        /// </summary>
        protected override bool ValidateForm()
        {
            // Runs the same checks as SaveData but reports through ShowWarning and also accepts a
            // null _lines.
            gridView.CloseEditor();

            // Grid'deki satırları kontrol et
            if (_lines == null || _lines.Count == 0)
            {
                ShowWarning(LanguageManager.T("Validation.AtLeastOneRow"));
                return false;
            }

            var hasInvalidLines = _lines.Any(x => x.FirmId == 0);
            if (hasInvalidLines)
            {
                ShowWarning(LanguageManager.T("Validation.SomeLinesNoAccount"));
                return false;
            }

            if (comboSlipType.SelectedItem == null)
            {
                ShowWarning(LanguageManager.T("Validation.SlipTypeRequired"));
                return false;
            }

            var slipType = (AccountSlipType)((ComboBoxItem)comboSlipType.SelectedItem).Value;
            if (slipType == AccountSlipType.Transfer)
            {
                decimal totalDebit = _lines.Sum(x => x.DebitAmount);
                decimal totalCredit = _lines.Sum(x => x.CreditAmount);

                if (totalDebit != totalCredit)
                {
                    ShowWarning(LanguageManager.T("Validation.DebitCreditMustMatch"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Kaydet işlemi
        /// </summary>
        protected override bool SaveRecord()
        {
            // Saves as a draft, running SaveData's own validation again. The base handler is
            // notified only when the save succeeds.
            var result = SaveData(approve: false);
            if (result) NotifySaveHandlerCalled();
            return result;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container before the base form cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates only the container and font-based scaling; every control comes from BuildUI.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        // Helper classes
        private class ComboBoxItem
        {
            public string Text { get; set; }
            public object Value { get; set; }
            public ComboBoxItem(string text, object value)
            {
                Text = text;
                Value = value;
            }
            /// <summary>
            /// The combo list and UpdateWindowTitle both show this text, and Value holds the
            /// AccountSlipType.
            /// </summary>
            public override string ToString() { return Text; }
        }

        // Grid için display row class
        private class AccountSlipLineRow
        {
            /// <summary>
            /// Carries the stored line ID for a loaded line and is 0 for lines added here. Saving
            /// does not send it.
            /// </summary>
            public int ID { get; set; }
            public int LineNumber { get; set; }
            /// <summary>
            /// Stays 0 until a firm is picked or resolved. These properties raise no change
            /// notifications, so the code calls RefreshRow after setting them.
            /// </summary>
            public int FirmId { get; set; }
            public string FirmCode { get; set; }
            public string FirmName { get; set; }
            /// <summary>
            /// Debit and credit are independent; a line may carry either, both or neither, and
            /// CalculateTotals sums each separately.
            /// </summary>
            public decimal DebitAmount { get; set; }
            public decimal CreditAmount { get; set; }
            public string Description { get; set; }
        }
    }
}
