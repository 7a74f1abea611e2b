/*
 * Turns accordion menu clicks into opened windows, and keeps the main window's status bar,
 * database schema and update notice current. HandleElementAction compares the clicked element by
 * reference against each menu field in a single if/else chain. The first match calls OpenMdiForm
 * with a form type, calls ShowDialogOnActive with a new form instance, or calls a dedicated opener
 * for cases that need arguments or a single-instance check; an element that matches no field does
 * nothing. The dedicated openers scan Application.OpenForms and activate an existing window
 * instead of creating a second one. The status-bar helpers share lblStatusCompany, so its text
 * comes from whichever of UpdateStatusBar (period) or UpdateCompanyStatusBar ran last.
 * ApplyDbMigrations and CheckForUpdateSilent log their failures instead of throwing, and Dispose
 * releases the approval notification service and the designer components.
 */
#pragma warning disable IDE0044
using System;
using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Helpers;
using WelroRex.Localization;
using WelroRex.Licensing;
using WelroRex.Security;
using WelroRex.Services;

namespace WelroRex
{
    /// <summary>
    /// Ana form - Menü navigasyonu ve MDI container
    /// </summary>
    public partial class MainForm : XtraForm
    {
        #region Accordion Element Routing

        /// <summary>
        /// Routes accordion element clicks to the appropriate form open handler.
        /// </summary>
        private void HandleElementAction(DevExpress.XtraBars.Navigation.AccordionControlElement element)
        {
            // Dashboard
            if (element == _aceDashboard)               { OpenMdiForm<Forms.Dashboard.DashboardForm>(); }
            // Ürün Yönetimi
            else if (element == aceUrunler)              { OpenMdiForm<MalListForm>(); }
            else if (element == aceHizmetler)            { OpenMdiForm<ServiceListForm>(); }
            else if (element == aceSayimFisi)            { OpenSayimFisi(); }
            // Depo
            else if (element == aceDepoListesi)          { OpenMdiForm<WarehouseListForm>(); }
            else if (element == _aceDepoLokasyonlari)     { OpenMdiForm<WarehouseLocationListForm>(); }
            else if (element == _aceTransferEmirleri)     { OpenMdiForm<TransferOrderListForm>(); }
            else if (element == _aceToplamaEmirleri)      { OpenMdiForm<PickingOrderListForm>(); }
            else if (element == _aceYerlestirmeEmirleri)  { OpenMdiForm<PutAwayOrderListForm>(); }
            else if (element == _aceDepoAyarlari)          { ShowDialogOnActive(new WarehouseSettingsForm()); }
            // Stok Ayarları
            else if (element == _aceBirimListesi)        { OpenMdiForm<UnitListForm>(); }
            else if (element == _aceKategoriListesi)     { OpenMdiForm<CategoryListForm>(); }
            // Stok Fişleri
            else if (element == aceStokSayimEksigi)      { OpenStokFisListForm(WelroRex.Core.Entities.StockVoucherType.SayimEksigi); }
            else if (element == aceStokSayimFazlasi)     { OpenStokFisListForm(WelroRex.Core.Entities.StockVoucherType.SayimFazlasi); }
            else if (element == aceStokFire)             { OpenStokFisListForm(WelroRex.Core.Entities.StockVoucherType.FireFisi); }
            else if (element == aceStokUretimGiris)      { OpenStokFisListForm(WelroRex.Core.Entities.StockVoucherType.UretimdenGiris); }
            else if (element == aceStokDepoAktarim)      { OpenStokFisListForm(WelroRex.Core.Entities.StockVoucherType.DepoAktarim); }
            // Cari Hesaplar
            else if (element == aceCariHesapListesi)     { OpenMdiForm<CariHesapListForm>(); }
            else if (element == _aceCariFisListesi)       { OpenMdiForm<AccountSlipListForm>(); }
            // Cari Fişleri
            else if (element == aceBorcDekontu)          { OpenAccountSlipProcessForm(WelroRex.Core.Entities.AccountSlipType.DebitNote); }
            else if (element == aceAlacakDekontu)        { OpenAccountSlipProcessForm(WelroRex.Core.Entities.AccountSlipType.CreditNote); }
            else if (element == aceVirmanFisi)           { OpenAccountSlipProcessForm(WelroRex.Core.Entities.AccountSlipType.Transfer); }
            else if (element == aceGiderMakbuzu)         { OpenAccountSlipProcessForm(WelroRex.Core.Entities.AccountSlipType.GiderMakbuzu); }
            else if (element == aceGelirMakbuzu)         { OpenAccountSlipProcessForm(WelroRex.Core.Entities.AccountSlipType.GelirMakbuzu); }
            // Kasa Satış (POS)
            else if (element == aceKasaSatis)            { OpenPOSCashierForm(); }
            // Cariye Özel Fiyat Tarifeleri
            else if (element == _aceFiyatListeleri)      { OpenMdiForm<WelroRex.Forms.PriceList.PriceListListForm>(); }
            // Faturalar
            else if (element == aceTeklifListesi)        { OpenMdiForm<WelroRex.Forms.QuoteListForm>(); }
            else if (element == aceSiparisListesi)       { OpenMdiForm<WelroRex.Forms.OrderListForm>(); }
            else if (element == aceIrsaliyeListesi)      { OpenMdiForm<WelroRex.Forms.WaybillListForm>(); }
            else if (element == aceSatisFaturalariListesi) { OpenInvoiceListFiltered("satis", WelroRex.Core.Entities.InvoiceType.Satis, WelroRex.Core.Entities.InvoiceType.SatisIade); }
            else if (element == aceAlisFaturalariListesi)  { OpenInvoiceListFiltered("alis", WelroRex.Core.Entities.InvoiceType.Alis, WelroRex.Core.Entities.InvoiceType.AlisIade); }
            // Bankalar & Kasalar
            else if (element == aceCekListesi)           { OpenMdiForm<ChequeListForm>(); }
            else if (element == aceBankaListesi)         { OpenMdiForm<BankListForm>(); }
            else if (element == aceKasaListesi)          { OpenMdiForm<KasaListForm>(); }
            else if (element == aceHesaplarArasiAktarim) { ShowDialogOnActive(new AccountTransferForm()); }
            else if (element == _aceDovizKurlari)         { OpenMdiForm<WelroRex.Forms.Settings.ExchangeRateListForm>(); }
            else if (element == _aceBankaFisListesi)      { OpenMdiForm<BankaFisListForm>(); }
            else if (element == _aceKasaFisListesi)       { OpenMdiForm<KasaFisListForm>(); }
            else if (element == aceEvrakIzleme)          { OpenMdiForm<EDocumentMonitorForm>(); }
            // Muhasebe
            else if (element == _aceHesapPlani)           { OpenMdiForm<WelroRex.Forms.Accounting.ChartOfAccountListForm>(); }
            else if (element == _aceMuhasebeFisListesi)   { OpenMdiForm<WelroRex.Forms.Accounting.JournalEntryListForm>(); }
            else if (element == _aceYeniMuhasebeFisi)     { ShowDialogOnActive(new WelroRex.Forms.Accounting.JournalEntryProcessForm()); }
            else if (element == _aceMizan)                { ShowDialogOnActive(new WelroRex.Forms.Accounting.MizanReportForm()); }
            else if (element == _aceHesapEkstre)           { ShowDialogOnActive(new WelroRex.Forms.Accounting.AccountLedgerForm()); }
            else if (element == _aceBilanco)              { ShowDialogOnActive(new WelroRex.Forms.Accounting.BalanceSheetReportForm()); }
            else if (element == _aceGelirTablosu)         { ShowDialogOnActive(new WelroRex.Forms.Accounting.IncomeStatementReportForm()); }
            else if (element == _aceMaliYilListesi)       { OpenMdiForm<WelroRex.Forms.Accounting.FiscalYearListForm>(); }
            else if (element == _aceYilSonuKapanis)       { ShowDialogOnActive(new WelroRex.Forms.Accounting.YearEndClosingForm()); }
            // Firmalar
            else if (element == aceFirmaListesi)         { OpenMdiForm<FirmListForm>(); }
            // Fiyat Listesi
            else if (element == aceGenelFiyatListesi)    { OpenMdiForm<ProductListForm>(); }
            else if (element == aceUrunFiyatListesi)     { OpenMdiForm<ProductPriceListForm>(); }
            // Teklifler
            else if (element == aceManuelTeklif)         { OpenMdiForm<ManuelOfferListForm>(); }
            // Ayarlar
            else if (element == aceVeritabaniAyarlari)   { ShowDialogOnActive(new DBAyarForm()); }
            else if (element == aceEmailAyarlari)        { ShowDialogOnActive(new MailAyarForm()); }
            else if (element == aceWhatsAppAyarlari)     { ShowDialogOnActive(new WhatsAppAyarForm()); }
            else if (element == aceNumaratorAyarlari)    { ShowDialogOnActive(new NumaratorAyarForm()); }
            else if (element == aceRafEtiketleri)        { OpenMdiForm<WelroRex.Forms.RetailLabelForm>(); }
            else if (element == aceFormTasarimi)         { ShowDialogOnActive(new WelroRex.Forms.ReportDesignerForm()); }
            else if (element == aceSablonYoneticisi)     { OpenTemplateManager(); }
            else if (element == aceSirketDegistir)       { SwitchActiveCompany(); }
            else if (element == _aceKullaniciYonetimi)    { ShowDialogOnActive(new WelroRex.Forms.Security.UserManagementForm()); }
            else if (element == _aceSirketKartlari)       { OpenMdiForm<CompanyListForm>(); }
            else if (element == _aceSubeListesi)          { OpenMdiForm<BranchListForm>(); }
            else if (element == _aceIslemGecmisi)         { OpenMdiForm<WelroRex.Forms.Security.AuditLogListForm>(); }
            else if (element == _aceLisansBilgileri)      { ShowDialogOnActive(new WelroRex.Forms.License.LicenseInfoForm()); }
            // Envanter Alarmı & Devir Hızı
            else if (element == _aceStokUyarilari)        { ShowDialogOnActive(new StockAlertListForm()); }
            else if (element == _aceStokDevirHizi)        { ShowDialogOnActive(new StockTurnoverForm()); }
            else if (element == _aceStokMaliyetlendirme)  { ShowDialogOnActive(new StockCostingForm()); }
            else if (element == _aceVaryantSablonlari)    { OpenMdiForm<VariantTemplateListForm>(); }
            // E-Belge Ayarları
            else if (element == _aceEBelgeAyarlari)       { ShowDialogOnActive(new WelroRex.Forms.EDocument.EDocumentProviderSettingsForm()); }
            // Vergi Yönetimi
            else if (element == _aceVergiYonetimi)        { ShowDialogOnActive(new WelroRex.Forms.Tax.TaxManagementForm()); }
            // Onay Motoru
            else if (element == _aceOnayKurallari)        { OpenMdiForm<WelroRex.Forms.Approval.ApprovalRuleListForm>(); }
            else if (element == _aceOnayBekleyenler)      { OpenMdiForm<WelroRex.Forms.Approval.ApprovalRequestListForm>(); }
            // Bildirim
            else if (element == _aceBildirimKurallari)    { OpenMdiForm<WelroRex.Forms.Notification.NotificationRuleListForm>(); }
            else if (element == _aceBildirimMerkezi)      { OpenNotificationCenter(); }
            // Entegrasyonlar
            else if (element == _aceApiServisi)           { ShowDialogOnActive(new WelroRex.Forms.Settings.ApiServiceForm()); }
            else if (element == _aceVeritabaniYedekleme)  { ShowDialogOnActive(new WelroRex.Forms.Settings.DatabaseBackupForm()); }
            else if (element == _aceGuncellemeKontrol)    { ShowDialogOnActive(new WelroRex.Forms.Update.UpdateCheckForm(true)); }
            else if (element == _aceGeriBildirim)         { ShowDialogOnActive(new WelroRex.Forms.Feedback.FeedbackForm()); }
            // Emanet & Numune
            else if (element == _aceEmanetListesi)        { OpenMdiForm<WelroRex.Forms.EmanetListForm>(); }
            // Temsilci Yönetimi
            else if (element == _aceTemsilciListesi)      { OpenMdiForm<WelroRex.Forms.CRM.RepresentativeListForm>(); }
            // Pazaryeri Entegrasyonu
            else if (element == _acePazaryeriMagazalari)   { OpenMdiForm<WelroRex.Forms.Marketplace.MarketplaceStoreListForm>(); }
            else if (element == _acePazaryeriSiparisler)   { OpenMdiForm<WelroRex.Forms.Marketplace.MarketplaceOrderListForm>(); }
            else if (element == _acePazaryeriUrunEslestirme) { OpenMdiForm<WelroRex.Forms.Marketplace.MarketplaceProductMappingForm>(); }
            else if (element == _acePazaryeriSyncLog)      { OpenMdiForm<WelroRex.Forms.Marketplace.MarketplaceSyncLogForm>(); }
            // Raporlar
            else if (element == _aceCariEkstre)           { ShowDialogOnActive(new WelroRex.Forms.Reports.ReportWizardForm("CariEkstre")); }
            else if (element == _aceBakiyeYaslandirma)    { ShowDialogOnActive(new WelroRex.Forms.Reports.ReportWizardForm("BakiyeYaslandirma")); }
            else if (element == _aceStokDurum)           { ShowDialogOnActive(new WelroRex.Forms.Reports.StokDurumRaporForm()); }
            else if (element == _aceLokasyonStok)        { ShowDialogOnActive(new WelroRex.Forms.Reports.LocationStockBalanceForm()); }
            else if (element == _aceSatisAnalizi)         { ShowDialogOnActive(new WelroRex.Forms.Reports.ReportWizardForm("SatisAnalizi")); }
            else if (element == _aceKdvRaporu)            { ShowDialogOnActive(new WelroRex.Forms.Reports.ReportWizardForm("KdvRaporu")); }
            else if (element == _aceKasaRaporu)           { ShowDialogOnActive(new WelroRex.Forms.Reports.KasaRaporForm()); }
            else if (element == _aceBankaRaporu)          { ShowDialogOnActive(new WelroRex.Forms.Reports.BankaRaporForm()); }
            else if (element == _aceCekVade)              { ShowDialogOnActive(new WelroRex.Forms.Reports.CekVadeRaporForm()); }
            else if (element == _aceAlacakBorc)           { ShowDialogOnActive(new WelroRex.Forms.Reports.AlacakBorcRaporForm()); }
            else if (element == _aceStokHareket)          { ShowDialogOnActive(new WelroRex.Forms.Reports.StokHareketRaporForm()); }
            else if (element == _aceAlisAnalizi)          { ShowDialogOnActive(new WelroRex.Forms.Reports.AlisAnaliziRaporForm()); }
            else if (element == _aceKarZarar)             { ShowDialogOnActive(new WelroRex.Forms.Reports.KarZararRaporForm()); }
            else if (element == _aceKarlilikAnalizi)      { ShowDialogOnActive(new WelroRex.Forms.Reports.KarlilikAnaliziRaporForm()); }
            else if (element == _aceRaporTanimlari)       { OpenMdiForm<WelroRex.Forms.Reports.ReportDefinitionListForm>(); }
        }

        /// <summary>Fatura listesini belirli tipi filtreyle açar</summary>
        private void OpenInvoiceListFiltered(string tag, params WelroRex.Core.Entities.InvoiceType[] types)
        {
            // Scans every open form in the application, not only this form's MDI children, so a
            // matching list window is found wherever it was opened.
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                // The Tag string ("satis" or "alis" from HandleElementAction) tells apart the
                // sales and purchase instances of the same form type. Each kind of list is kept to
                // one window, while both kinds can be open at once. The first match is brought to
                // the front and no new form is built.
                if (f is WelroRex.Forms.InvoiceListForm form && (string)form.Tag == tag) { f.Activate(); return; }
            }
            // A new list receives the invoice types to show, for example Satis and SatisIade for
            // sales. It gets the same tag, which is what the scan above matches on the next click.
            // It opens maximized as an MDI child of this form.
            var frm = new WelroRex.Forms.InvoiceListForm(types) { Tag = tag, MdiParent = this, WindowState = FormWindowState.Maximized };
            frm.Show();
        }

        /// <summary>POS Kasa Satış formunu açar</summary>
        private void OpenPOSCashierForm()
        {
            // Looks for any already open cashier form, so that repeated menu clicks reuse one POS
            // window instead of stacking several.
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                // The "is" test also matches forms derived from POSCashierForm, and the first one
                // found is activated.
                if (f is WelroRex.Forms.POSCashierForm)
                {
                    f.Activate();
                    return;
                }
            }

            // Unlike the other openers, the cashier form gets no MdiParent and no maximized state.
            // It therefore opens as a separate top-level window outside the main form's MDI area.
            var frm = new WelroRex.Forms.POSCashierForm();
            frm.Show();
        }

        /// <summary>Sayım fişi formunu açar</summary>
        private void OpenSayimFisi()
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                // This is an exact type comparison, so a subclass of SayimFisListForm does not
                // match. An open SayimFisListForm is activated and the method returns.
                if (f.GetType() == typeof(SayimFisListForm)) { f.Activate(); return; }
            }
            // When no such list is open, a SayimFisProcessForm is created as a maximized MDI child
            // of this form and shown.
            var frm = new SayimFisProcessForm { MdiParent = this, WindowState = FormWindowState.Maximized };
            frm.Show();
        }

        /// <summary>Şablon yöneticisi formunu açar</summary>
        private void OpenTemplateManager()
        {
            // Any exception thrown while constructing or showing the template manager is caught
            // and discarded. A failure therefore leaves the user with no window and no message.
            try
            {
                var frm = new WelroRex.Forms.ReportTemplateManagerForm();
                ShowDialogOnActive(frm);
            }
            catch (Exception) { }
        }

        #endregion

        #region Link Click Event Handlers

        /// <summary>
        /// lnkWebsite HyperlinkClick olayı
        /// </summary>
        private void lnkWebsite_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
        {
            // Hands the web address to Process.Start, which relies on the shell to open it with
            // the system's default handler.
            System.Diagnostics.Process.Start("https://www.vendor.example");
        }

        #endregion

        #region StatusBar Helper Methods

        /// <summary>
        /// Durum çubuğundaki bilgileri günceller
        /// </summary>
        private void UpdateStatusBar(string server, string database, string user = null, string period = null)
        {
            // An exception while building the labels is caught and discarded, which leaves
            // whatever text was already displayed.
            try
            {
                // The database label is rewritten on every call. It is formatted as the localized
                // caption, a colon, the database name, " @ " and the server name.
                lblStatusDatabase.Text = LanguageManager.T("Menu.StatusBar.Database") + ": " + database + " @ " + server;

                // The user and period labels are updated and made visible only when a value is
                // passed. A null or empty argument leaves the label's previous text and visibility
                // unchanged; it does not hide the label.
                if (!string.IsNullOrEmpty(user))
                {
                    lblStatusUser.Text = LanguageManager.T("Menu.StatusBar.User") + ": " + user;
                    lblStatusUser.Visible = true;
                }

                if (!string.IsNullOrEmpty(period))
                {
                    // The period is written into lblStatusCompany, the same label
                    // UpdateCompanyStatusBar fills, so each method overwrites the other's text.
                    lblStatusCompany.Text = LanguageManager.T("Menu.StatusBar.Period") + ": " + period;
                    lblStatusCompany.Visible = true;
                }
            }
            catch (Exception) { }
        }

        /// <summary>Durum çubuğundaki aktif şirket label'ını günceller. Yetkisi varsa tıklayınca şirket değiştir.</summary>
        private void UpdateCompanyStatusBar()
        {
            try
            {
                // A null, empty or whitespace-only company name is displayed as "-".
                var name = string.IsNullOrWhiteSpace(ActiveCompanyName) ? "-" : ActiveCompanyName;
                // The null-conditional call yields null when no authorization profile is loaded,
                // and comparing with true turns that into false. A missing profile therefore
                // counts as having no company-switch permission.
                bool hasPerm = _authorizationProfile?.HasPermission(AppPermission.CompanySwitch) == true;
                // With permission, the localized "Change" word is appended in parentheses after
                // the company name; without it, the suffix is empty.
                var suffix = hasPerm ? " (" + LanguageManager.T("Menu.StatusBar.Change") + ")" : string.Empty;
                lblStatusCompany.Text = LanguageManager.T("Menu.StatusBar.Company") + ": " + name + suffix;
                lblStatusCompany.Visible = true;

                // _companyClickBound makes the Click subscription happen only once. Without it,
                // every refresh would add another handler, and one click would run
                // SwitchActiveCompany several times.
                if (hasPerm && !_companyClickBound)
                {
                    _companyClickBound = true;
                    lblStatusCompany.Cursor = System.Windows.Forms.Cursors.Hand;
                    // The lambda calls SwitchActiveCompany, the same routine the accordion's
                    // company-switch element uses.
                    lblStatusCompany.Click += (s, e) => SwitchActiveCompany();
                }
            }
            catch { }
        }

        /// <summary>Deneme süresi bilgisini durum çubuğunda gösterir</summary>
        internal void UpdateTrialStatusBar()
        {
            // Nothing is created or shown for licenses that are not trials.
            if (!LicenseManager.IsTrial) return;
            try
            {
                // When the remaining days cannot be determined (null), 30 is displayed instead.
                var daysLeft = LicenseManager.GetTrialDaysRemaining() ?? 30;

                // The label is built lazily on the first call and kept in _lblTrialStatus. Later
                // calls skip straight to updating its text and visibility.
                if (_lblTrialStatus == null)
                {
                    _lblTrialStatus = new LabelControl
                    {
                        Name = "lblTrialStatus",
                        Dock = DockStyle.Right,
                        AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Horizontal,
                        Size = new Size(420, 23),
                        Padding = new Padding(5, 0, 10, 0)
                    };
                    _lblTrialStatus.Appearance.ForeColor = System.Drawing.Color.White;
                    _lblTrialStatus.Appearance.BackColor = System.Drawing.Color.FromArgb(255, 152, 0);
                    _lblTrialStatus.Appearance.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Bold);
                    _lblTrialStatus.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                    // The DevExpress Use* appearance flags must be set for the font, colors and
                    // alignment above to override the skin's defaults; without them these values
                    // would not take effect.
                    _lblTrialStatus.Appearance.Options.UseFont = true;
                    _lblTrialStatus.Appearance.Options.UseForeColor = true;
                    _lblTrialStatus.Appearance.Options.UseBackColor = true;
                    _lblTrialStatus.Appearance.Options.UseTextOptions = true;
                    // Because the label is docked right inside panelStatusBar, it sits at the
                    // panel's right edge and grows horizontally with its text.
                    panelStatusBar.Controls.Add(_lblTrialStatus);
                }

                // The localized format string receives the remaining days as argument {0} and the
                // fixed value 2000 as argument {1}. A format string that refers to a higher index
                // throws a FormatException, which the catch below discards.
                _lblTrialStatus.Text = string.Format(
                    LanguageManager.T("License.TrialStatusBar"),
                    daysLeft, 2000);
                _lblTrialStatus.Visible = true;
            }
            catch { }
        }


        #endregion

        #region Migration & Auto-Update

        /// <summary>
        /// Passes this form's connection string to the migrator, which applies pending migrations
        /// and returns the applied names, a success flag and a message.
        /// </summary>
        private void ApplyDbMigrations()
        {
            try
            {
                var result = Data.Migrations.DbMigrator.ApplyPendingMigrations(ConnectionString);
                // The applied list and the success flag are checked separately because a run can
                // apply some migrations and still report failure. One call can therefore log both
                // the count with the names and a warning.
                if (result.AppliedMigrations.Count > 0)
                {
                    AppLogger.Info("MainForm.DbMigration",
                        $"{result.AppliedMigrations.Count} migration uygulandı: {string.Join(", ", result.AppliedMigrations)}");
                }
                if (!result.Success)
                {
                    AppLogger.Warning("MainForm.DbMigration", result.Message);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller continues with the schema
                // in whatever state the migrator left it.
                AppLogger.Error("MainForm.DbMigration", ex);
            }
        }

        /// <summary>
        /// Because the method is async void, callers cannot await it or see its errors; the
        /// try/catch below is the only place failures are handled. The check runs while the form
        /// stays usable.
        /// </summary>
        private async void CheckForUpdateSilent()
        {
            try
            {
                var updateService = new UpdateService();
                var checkResult = await updateService.CheckForUpdateWithLicenseAsync();

                // The null-conditional guards against a null result. The menu text changes only
                // for an UpdateAvailable status that also carries non-null UpdateInfo.
                if (checkResult?.Status == UpdateCheckStatus.UpdateAvailable && checkResult.UpdateInfo != null)
                {
                    // Menü öğesini güncelle
                    if (_aceGuncellemeKontrol != null)
                    {
                        // BeginInvoke queues the text change on the form's UI thread, so the
                        // change is applied there whichever thread the await resumed on. It needs
                        // the form's window handle to exist.
                        this.BeginInvoke(new Action(() =>
                        {
                            // The menu caption becomes the localized check-update text followed by
                            // LatestVersion in parentheses.
                            _aceGuncellemeKontrol.Text = LanguageManager.T("Update.MenuCheckUpdate") + " (" + checkResult.UpdateInfo.LatestVersion + ")";
                        }));
                    }

                    // The available version is also logged, whether or not the menu element
                    // exists.
                    AppLogger.Info("MainForm.UpdateCheck", "Yeni versiyon mevcut: " + checkResult.UpdateInfo.LatestVersion);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, as a warning, so a failed check shows
                // nothing to the user.
                AppLogger.Warning("MainForm.UpdateCheck", "Sessiz güncelleme kontrolü başarısız: " + ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Releases the approval notification service and the designer components only on explicit
        /// disposal (disposing true), then lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null-conditional skips disposal when no approval notification service was
                // ever created.
                _approvalNotificationService?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
