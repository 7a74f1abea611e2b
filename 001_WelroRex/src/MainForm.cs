/*
 * Main MDI shell and process-wide session holder for the application. Static properties carry the
 * logged-in user, active company, authorization profile, data scope and company settings.
 * SetAuthenticatedSession fills them and points SuiteDbContext at them through delegates. The
 * constructor builds the side menu locked. OnLoad places the window on the mouse's monitor. The
 * load handler checks the session, applies schema updates and authorization, and unlocks the
 * shell. It then starts background services, opens the dashboard and registers the lookup
 * create/edit dialogs. SwitchActiveCompany changes the company at runtime, clears company-bound
 * caches, reopens MDI children and raises ActiveCompanyChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using WelroRex.Forms;

using WelroRex.Data;

using WelroRex.Core.Entities;
using WelroRex.Helpers;
using WelroRex.Security;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        /// <summary>
        /// Built for the logged-in user in MainForm_Load and stays null before that.
        /// SwitchActiveCompany treats a null profile as having no permission.
        /// </summary>
        private AuthorizationProfile _authorizationProfile;
        /// <summary>
        /// Keyed by menu element, valued by the permission tied to it; filled in the constructor
        /// through BuildPermissionMap.
        /// </summary>
        private Dictionary<AccordionControlElement, AppPermission> _menuPermissionMap;
        private AccordionControlElement _rightClickedElement;
        private AccordionControlElement _aceDashboard;
        private AccordionControlElement _aceKullaniciYonetimi;
        private AccordionControlElement _aceSubeListesi;
        private AccordionControlElement _aceSirketKartlari;
        private AccordionControlElement _aceIslemGecmisi;
        private AccordionControlElement _aceStokUyarilari;
        private AccordionControlElement _aceStokDevirHizi;
        private AccordionControlElement _aceStokMaliyetlendirme;
        private AccordionControlElement _aceVaryantSablonlari;
        private AccordionControlElement _aceEBelgeAyarlari;
        private AccordionControlElement _aceLisansBilgileri;
        private AccordionControlElement _grpRaporlar;
        private AccordionControlElement _aceCariEkstre;
        private AccordionControlElement _aceBakiyeYaslandirma;
        private AccordionControlElement _aceStokDurum;
        private AccordionControlElement _aceSatisAnalizi;
        private AccordionControlElement _aceKdvRaporu;
        private AccordionControlElement _aceRaporTanimlari;
        private AccordionControlElement _aceKasaRaporu;
        private AccordionControlElement _aceBankaRaporu;
        private AccordionControlElement _aceCekVade;
        private AccordionControlElement _aceAlacakBorc;
        private AccordionControlElement _aceStokHareket;
        private AccordionControlElement _aceAlisAnalizi;
        private AccordionControlElement _aceKarZarar;
        private AccordionControlElement _aceKarlilikAnalizi;
        private AccordionControlElement _aceHesapPlani;
        private AccordionControlElement _aceMuhasebeFisListesi;
        private AccordionControlElement _aceYeniMuhasebeFisi;
        private AccordionControlElement _aceMizan;
        private AccordionControlElement _aceHesapEkstre;
        private AccordionControlElement _aceBilanco;
        private AccordionControlElement _aceGelirTablosu;
        private AccordionControlElement _aceCariFisListesi;
        private AccordionControlElement _aceBankaFisListesi;
        private AccordionControlElement _aceKasaFisListesi;
        private AccordionControlElement _aceOnayKurallari;
        private AccordionControlElement _aceOnayBekleyenler;
        private AccordionControlElement _aceBildirimKurallari;
        private AccordionControlElement _aceBildirimMerkezi;
        private AccordionControlElement _aceMaliYilListesi;
        private AccordionControlElement _aceYilSonuKapanis;
        private AccordionControlElement _grpSatisRaporlari;
        private AccordionControlElement _grpFaturaRaporlari;
        private AccordionControlElement _grpCRM;
        private AccordionControlElement _aceTemsilciListesi;
        private AccordionControlElement _aceApiServisi;
        private AccordionControlElement _aceFiyatListeleri;
        private AccordionControlElement _aceGeriBildirim;
        private AccordionControlElement _aceGuncellemeKontrol;
        private AccordionControlElement _aceVeritabaniYedekleme;
        private AccordionControlElement _aceBirimListesi;
        private AccordionControlElement _aceKategoriListesi;
        private AccordionControlElement _aceEmanetListesi;
        private AccordionControlElement _grpPerakende;
        private AccordionControlElement _grpYonetim;
        private AccordionControlElement _aceVergiYonetimi;
        private AccordionControlElement _grpBildirimler;
        private AccordionControlElement _grpWelroRex;
        private AccordionControlElement _grpPazaryeri;
        private AccordionControlElement _acePazaryeriMagazalari;
        private AccordionControlElement _acePazaryeriSiparisler;
        private AccordionControlElement _acePazaryeriUrunEslestirme;
        private AccordionControlElement _acePazaryeriSyncLog;
        private AccordionControlElement _aceDovizKurlari;
        private AccordionControlElement _aceDepoLokasyonlari;
        private AccordionControlElement _aceLokasyonStok;
        private AccordionControlElement _grpDepoYonetimi;
        private AccordionControlElement _grpDepoRaporlari;
        private AccordionControlElement _aceTransferEmirleri;
        private AccordionControlElement _aceDepoAyarlari;
        private AccordionControlElement _aceToplamaEmirleri;
        private AccordionControlElement _aceYerlestirmeEmirleri;
        private bool _suppressNextClick = false;
        /// <summary>
        /// Set only after positioning succeeds, so placement runs once per form, and an exception
        /// leaves it false so a later OnLoad would try again.
        /// </summary>
        private bool _positionedOnMouseScreen = false;
        private WelroRex.Services.ApprovalNotificationService _approvalNotificationService;
        private WelroRex.Services.NotificationService _notificationService;
        /// <summary>
        /// A System.Threading.Timer, so its callbacks run on thread-pool threads rather than the UI
        /// thread.
        /// </summary>
        private System.Threading.Timer _heartbeatTimer;
        private LabelControl _lblTrialStatus;
        private bool _companyClickBound;
        private System.ComponentModel.IContainer components;
        private Panel pnlSideBar;
        private SearchControl txtMenuSearch;
        private AccordionControl accordionControl1;
        private FlowLayoutPanel pnlShortcuts;
        private ContextMenuStrip ctxMenuAccordion;
        private ToolStripMenuItem tsmiAddShortcut;
        private ToolStripMenuItem tsmiRemoveShortcut;
        private DevExpress.XtraTabbedMdi.XtraTabbedMdiManager xtraTabbedMdiManager1;
        private PanelControl panelStatusBar;
        private LabelControl lblStatusDatabase;
        private LabelControl lblStatusUser;
        private LabelControl lblStatusCompany;
        private HyperlinkLabelControl lnkWebsite;
        private AccordionControlElement grpUrunHizmet;
        private AccordionControlElement grpCariYonetimi;
        private AccordionControlElement grpSatisFatura;
        private AccordionControlElement grpFinans;
        private AccordionControlElement grpMuhasebeEntegrasyon;
        private AccordionControlElement grpTanimlar;
        private AccordionControlElement grpAyarlar;
        private AccordionControlElement grpStokIslemleri;
        private AccordionControlElement grpCariFisler;
        private AccordionControlElement grpFaturaYonetimi;
        private AccordionControlElement aceUrunler;
        private AccordionControlElement aceHizmetler;
        private AccordionControlElement aceSayimFisi;
        private AccordionControlElement aceDepoListesi;
        private AccordionControlElement aceStokSayimEksigi;
        private AccordionControlElement aceStokSayimFazlasi;
        private AccordionControlElement aceStokFire;
        private AccordionControlElement aceStokUretimGiris;
        private AccordionControlElement aceStokDepoAktarim;
        private AccordionControlElement aceCariHesapListesi;
        private AccordionControlElement aceBorcDekontu;
        private AccordionControlElement aceAlacakDekontu;
        private AccordionControlElement aceVirmanFisi;
        private AccordionControlElement aceGiderMakbuzu;
        private AccordionControlElement aceGelirMakbuzu;
        private AccordionControlElement aceTeklifListesi;
        private AccordionControlElement aceSiparisListesi;
        private AccordionControlElement aceIrsaliyeListesi;
        private AccordionControlElement aceSatisFaturalariListesi;
        private AccordionControlElement aceAlisFaturalariListesi;
        private AccordionControlElement aceKasaSatis;
        private AccordionControlElement aceCekListesi;
        private AccordionControlElement aceBankaListesi;
        private AccordionControlElement aceKasaListesi;
        private AccordionControlElement aceHesaplarArasiAktarim;
        private AccordionControlElement aceEvrakIzleme;
        private AccordionControlElement aceFirmaListesi;
        private AccordionControlElement aceGenelFiyatListesi;
        private AccordionControlElement aceUrunFiyatListesi;
        private AccordionControlElement aceManuelTeklif;
        private AccordionControlElement aceVeritabaniAyarlari;
        private AccordionControlElement aceEmailAyarlari;
        private AccordionControlElement aceWhatsAppAyarlari;
        private AccordionControlElement aceNumaratorAyarlari;
        private AccordionControlElement aceFormTasarimi;
        private AccordionControlElement aceRafEtiketleri;
        private AccordionControlElement aceSablonYoneticisi;
        private AccordionControlElement aceSirketDegistir;

        /// <summary>
        /// Session state shared by the whole process; these setters are private, so the values
        /// change only through the static methods here and through company selection in this form.
        /// </summary>
        public static string ActiveUserName { get; private set; }
        public static string ActiveUserLogin { get; private set; }
        public static int? ActiveCompanyId { get; private set; }
        public static string ActiveCompanyName { get; private set; }
        public static AuthorizationProfile ActiveProfile { get; private set; }
        public static DataScope ActiveDataScope { get; private set; }
        public static WelroRex.Core.Entities.CompanySettings ActiveCompanySettings { get; private set; }

        /// <summary>
        /// Static event, raised at the end of a company switch after settings, caches and MDI
        /// children are already updated. Because it is static, it keeps every subscriber referenced
        /// until that subscriber unsubscribes.
        /// </summary>
        public static event EventHandler ActiveCompanyChanged;

        /// <summary>
        /// Must be called after login and before the form loads: MainForm_Load closes the form if
        /// the user name or company id is missing. The delegates read the properties on each call,
        /// so a later company switch reaches SuiteDbContext without reassigning them. Settings are
        /// loaded last, which needs ConnectionString to be set already.
        /// </summary>
        public static void SetAuthenticatedSession(string userLogin, string userName, int companyId, string companyName)
        {
            ActiveUserLogin = userLogin;
            ActiveUserName = userName;
            ActiveCompanyId = companyId;
            ActiveCompanyName = companyName;
            SuiteDbContext.GetActiveUserLogin = () => ActiveUserLogin;
            SuiteDbContext.GetActiveCompanyId = () => ActiveCompanyId;
            LoadCompanySettings();
        }

        public static void LoadCompanySettings()
        {
            // With no company or no connection string, an empty default settings object is used,
            // so ActiveCompanySettings is not left null by this method.
            if (!ActiveCompanyId.HasValue || string.IsNullOrEmpty(ConnectionString))
            {
                ActiveCompanySettings = new WelroRex.Core.Entities.CompanySettings();
                return;
            }

            try
            {
                using (var db = new SuiteDbContext(ConnectionString))
                {
                    // Only the first matching row is used; any further rows for the same company
                    // are ignored.
                    var settings = db.companySettings.FirstOrDefault(s => s.CompanyId == ActiveCompanyId.Value);
                    // The first load for a company creates and saves a settings row stamped with
                    // the current login, so later loads find it.
                    if (settings == null)
                    {
                        settings = new WelroRex.Core.Entities.CompanySettings
                        {
                            CompanyId = ActiveCompanyId.Value,
                            CreatedBy = ActiveUserLogin
                        };
                        db.companySettings.Add(settings);
                        db.SaveChanges();
                    }
                    ActiveCompanySettings = settings;
                }
            }
            catch
            {
                // Any failure, including a failed query or SaveChanges, is swallowed and replaced
                // with unsaved defaults, so settings trouble never stops the session from
                // starting.
                ActiveCompanySettings = new WelroRex.Core.Entities.CompanySettings();
            }
        }

        public static WelroRex.Services.NotificationService NotificationServiceInstance { get; private set; }
        public static WelroRex.Services.ApprovalNotificationService ApprovalNotificationServiceInstance { get; private set; }

        private List<string> _shortcutElementNames = new List<string>();

        /// <summary>
        /// Errors while configuring the side menu are swallowed so the form can still be built. The
        /// shell starts locked through SetShellAuthenticated(false) and is unlocked only near the
        /// end of a successful MainForm_Load.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            try
            {
                ConfigureSideMenu();
            }
            catch (Exception)
            {
            }
            // The form becomes an MDI container here, before any child form such as the dashboard
            // is opened against it.
            IsMdiContainer = true;
            Shown += MainForm_Shown;
            SetShellAuthenticated(false);
            BuildPermissionMap();
            ApplyMenuLocalization();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Without a connection string, user name and company id, the session is unusable.
                // BeginInvoke posts the close to the message queue so it runs after the Load
                // handler returns rather than inside it.
                if (string.IsNullOrWhiteSpace(ConnectionString) || string.IsNullOrWhiteSpace(ActiveUserName) || !ActiveCompanyId.HasValue)
                {
                    BeginInvoke(new Action(Close));
                    return;
                }

                // The connection string is parsed only to show server and database names in the
                // status bar; a malformed string throws and ends in the catch below.
                var builder = new System.Data.SqlClient.SqlConnectionStringBuilder(ConnectionString);
                var server = builder.DataSource;
                var database = builder.InitialCatalog;
                
                // Ana formun Text'i sabit kalir.
                Text = "WelroRex";

                // Schema updates are the first database work, ahead of the authorization and
                // data-scope queries below.
                SuiteDbContext.EnsureSchemaUpdates(ConnectionString);
                
                // Both services are keyed by the login name, falling back to the display name when
                // the login is null.
                _authorizationProfile = AuthorizationService.BuildForUser(ActiveUserLogin ?? ActiveUserName);
                ActiveProfile = _authorizationProfile;
                ActiveDataScope = DataScopeService.BuildForUser(ActiveUserLogin ?? ActiveUserName, ConnectionString);
                
                // Dynamic permissions are added before ApplyAuthorization runs. The shell is
                // unlocked only after authorization and shortcuts are in place.
                AddDynamicPermissions();
                
                ApplyAuthorization();
                LoadShortcuts();
                SetShellAuthenticated(true);
                UpdateStatusBar(server, database, ActiveUserName, null);
                UpdateCompanyStatusBar();
                UpdateTrialStatusBar();
                StartApprovalNotifications();
                StartNotificationService();
                // The dashboard opens before migrations, the heartbeat timer and the silent update
                // check start.
                OpenMdiForm<WelroRex.Forms.Dashboard.DashboardForm>();

                // SQL migration'lari calistir
                ApplyDbMigrations();

                // Lisans heartbeat
                StartHeartbeatTimer();

                // Guncelleme kontrolu (sessiz)
                CheckForUpdateSilent();
                // This is the last step inside the try, so an exception in any earlier step leaves
                // lookup editors without registered create/edit dialogs.
                RegisterLookupCrudHandlers();
            }
            catch (Exception ex)
            {
                // One error box covers every step above. The form stays open in whatever partial
                // state was reached, possibly still locked.
                WelroRex.Helpers.BravatixMessageBox.Show(
                    $"{WelroRex.Localization.LanguageManager.T("MsgTitle.Error")}:{Environment.NewLine}{ex.Message}",
                    WelroRex.Localization.LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        private void MainForm_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lookup editorlerinin "yeni" ve "duzenle" aksiyonlarinda acacagi
        /// formlari global registry'ye kaydet.
        /// </summary>
        private void RegisterLookupCrudHandlers()
        {
            // Cari (Firm)
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.Firm>(
                owner =>
                {
                    using (var form = new CariHesapProcessForm())
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.FirmID : null;
                },
                (owner, id) =>
                {
                    // The firm form takes the id to edit through a property initializer; the other
                    // edit callbacks pass it to the constructor.
                    using (var form = new CariHesapProcessForm { FirmID = id })
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.FirmID : null;
                });

            // Bank
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.Bank>(
                owner =>
                {
                    using (var form = new BankProcessForm())
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.BankID : null;
                },
                (owner, id) =>
                {
                    using (var form = new BankProcessForm(id))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.BankID : null;
                });

            // CashBox (Kasa)
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.CashBox>(
                owner =>
                {
                    using (var form = new KasaProcessForm())
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.KasaID : null;
                },
                (owner, id) =>
                {
                    using (var form = new KasaProcessForm(id))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.KasaID : null;
                });

            // Product (Stok)
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.Product>(
                owner =>
                {
                    // The product form exposes its record id as ID; the others use BankID, KasaID,
                    // FirmID or RecordId.
                    using (var form = new ProductProcessForm())
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.ID : null;
                },
                (owner, id) =>
                {
                    using (var form = new ProductProcessForm(id))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.ID : null;
                });

            // ChartOfAccount (Hesap)
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.ChartOfAccount>(
                owner =>
                {
                    using (var form = new WelroRex.Forms.Accounting.ChartOfAccountProcessForm())
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.RecordId : null;
                },
                (owner, id) =>
                {
                    using (var form = new WelroRex.Forms.Accounting.ChartOfAccountProcessForm(id))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.RecordId : null;
                });
            WelroRex.Controls.Lookup.LookupCrudRegistry.Register<WelroRex.Core.Entities.Representative>(
                owner =>
                {
                    // Create for representatives passes 0 as the id; the other create callbacks
                    // use parameterless constructors.
                    using (var form = new WelroRex.Forms.CRM.RepresentativeProcessForm(0))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.RecordId : null;
                },
                (owner, id) =>
                {
                    using (var form = new WelroRex.Forms.CRM.RepresentativeProcessForm(id))
                        return form.ShowDialog(owner) == DialogResult.OK ? (int?)form.RecordId : null;
                });
        }

        /// <summary>
        /// base.OnLoad raises the Load event, so the window is placed before any Load handler runs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Pencereyi mouse'un bulundugu monitorde maximize olarak ac.
            if (!_positionedOnMouseScreen)
            {
                try
                {
                    // Screen.FromPoint returns the monitor under the cursor, or the nearest one.
                    // WorkingArea excludes that monitor's taskbar.
                    var screen = Screen.FromPoint(Control.MousePosition);
                    // Bounds are applied in Normal state with manual start position, so the
                    // following maximize happens on the chosen monitor rather than the default
                    // one.
                    WindowState = FormWindowState.Normal;
                    StartPosition = FormStartPosition.Manual;
                    Bounds = screen.WorkingArea;
                    WindowState = FormWindowState.Maximized;
                    _positionedOnMouseScreen = true;
                }
                catch { /* coklu ekran ayarı sorun çikarirsa sessizce var olan konumla devam */ }
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// Runs the schema Ensure steps, then picks the active company from the active companies
        /// ordered by code and then name. With exactly one company it is selected automatically.
        /// With several, the user chooses in a dialog. With none, or a cancelled dialog, the
        /// company is cleared and a warning is shown. Unlike SwitchActiveCompany, it does not
        /// reload company settings.
        /// </summary>
        private void EnsureActiveCompanySelected()
        {
            if (string.IsNullOrWhiteSpace(ConnectionString))
                return;

            WelroRex.Helpers.CompanySchema.EnsureBravatixTableNames(ConnectionString);
            WelroRex.Helpers.CompanySchema.EnsureCompanies(ConnectionString);
            WelroRex.Helpers.CompanySchema.EnsureOperationalDimensions(ConnectionString);
            WelroRex.Helpers.CompanySchema.EnsureServiceCards(ConnectionString);
            WelroRex.Helpers.CompanySchema.EnsureFirmCardColumns(ConnectionString);

            using (var db = new SuiteDbContext(ConnectionString))
            {
                var companies = db.companies
                    .Where(x => x.IsActive)
                    .OrderBy(x => x.Code)
                    .ThenBy(x => x.Name)
                    .ToList();

                if (companies.Count == 1)
                {
                    ActiveCompanyId = companies[0].ID;
                    // The display name is "Code - Name" when a code exists; for code "01" and name
                    // "Merkez" it becomes "01 - Merkez", and with an empty code it is just
                    // "Merkez".
                    ActiveCompanyName = string.IsNullOrWhiteSpace(companies[0].Code)
                        ? companies[0].Name
                        : $"{companies[0].Code} - {companies[0].Name}";
                    UpdateCompanyStatusBar();
                    return;
                }

                if (companies.Count > 1)
                {
                    using (var form = new CompanyListForSelect())
                    {
                        form.StartPosition = FormStartPosition.CenterParent;
                        if (form.ShowDialog(this) == DialogResult.OK)
                        {
                            ActiveCompanyId = form.SelectedCompanyId;
                            ActiveCompanyName = form.SelectedCompanyName;
                            UpdateCompanyStatusBar();
                            return;
                        }
                    }
                }
            }

            // Reached when there are no active companies or the selection dialog was not
            // confirmed.
            ActiveCompanyId = null;
            ActiveCompanyName = null;
            UpdateCompanyStatusBar();
            DevExpress.XtraEditors.XtraMessageBox.Show(
                WelroRex.Localization.LanguageManager.T("Menu.NoActiveCompanyWarning"),
                WelroRex.Localization.LanguageManager.T("MsgTitle.Warning"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Without the CompanySwitch permission, or before the profile exists, nothing happens.
        /// After a confirmed choice, the order is: settings are reloaded, the status bar is
        /// updated, caches are cleared, MDI children are reopened, and finally the event is raised,
        /// so subscribers see the new company everywhere. Because SuiteDbContext reads
        /// ActiveCompanyId through a delegate, contexts created afterwards use the new company.
        /// </summary>
        private void SwitchActiveCompany()
        {
            if (!(_authorizationProfile?.HasPermission(AppPermission.CompanySwitch) ?? false))
                return;

            using (var form = new CompanyListForSelect())
            {
                form.StartPosition = FormStartPosition.CenterParent;
                // A cancelled dialog leaves the current company, settings and caches untouched.
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;

                ActiveCompanyId = form.SelectedCompanyId;
                ActiveCompanyName = form.SelectedCompanyName;
                LoadCompanySettings();
                UpdateCompanyStatusBar();

                // Firma/ürün/hesap lookup cache'leri eski firmaya ait — temizle.
                new WelroRex.Controls.Lookup.FirmLookupDataSource(ConnectionString).ClearCache();
                new WelroRex.Controls.Lookup.ProductLookupDataSource(ConnectionString).ClearCache();
                WelroRex.Controls.Lookup.AccountLookupDataSource.ClearSearchCache();
                // KDV modu cache'i eski firmaya ait; temizle.
                WelroRex.Helpers.TaxModeHelper.ClearCache();

                // Açık MDI child form'ları yeni aktif firmaya göre yeniden aç ve event fırlat.
                ReopenMdiChildren();
                ActiveCompanyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
