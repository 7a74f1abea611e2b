/*
 * Refreshes the main window's menu captions from the active language, and prepares the window for
 * the login screen and for per-element permission checks. ApplyMenuLocalization goes through the
 * accordion groups and elements, the two shortcut context-menu items and the window caption. It
 * looks each text up with LanguageManager.T by a fixed key, or with LanguageManager.GetEnumText
 * for slip types, and running it again only overwrites the same Text values. SetShellAuthenticated
 * shows or hides the side bar, status bar and shortcut panel together. BuildPermissionMap replaces
 * _menuPermissionMap with a new dictionary from accordion elements to AppPermission values, so it
 * must run after those elements exist.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using WelroRex.Core;
using WelroRex.Core.Entities;
using WelroRex.Localization;
using WelroRex.Data;
using System.Data.Entity;
using WelroRex.Forms;
using WelroRex.Security;


namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        // ╔══════════════════════════════════════════════════════════════╗
        // ║  LOKALİZASYON: Menü elemanlarını aktif dile göre güncelle   ║
        // ╚══════════════════════════════════════════════════════════════╝
        private void ApplyMenuLocalization()
        {
            // Everything below shares one try block, so the first exception from a lookup or
            // setter ends the pass. Captions already assigned keep the new language, and the rest,
            // including the window title set at the end, keep whatever they showed before. Nothing
            // is logged or reported.
            try
            {
                // ── Accordion elemanları ──
                if (_aceDashboard != null) _aceDashboard.Text = LanguageManager.T("Menu.Dashboard");

                // Ana gruplar (Ribbon-style accordion elements)
                if (grpUrunHizmet != null) grpUrunHizmet.Text = LanguageManager.T("Menu.RibbonProductService");
                // Each element is checked for null on its own. A field that is not set at call
                // time is skipped instead of raising NullReferenceException, which the catch would
                // turn into silently abandoning every assignment after it.
                if (grpCariYonetimi != null) grpCariYonetimi.Text = LanguageManager.T("Menu.RibbonCariManagement");
                if (grpSatisFatura != null) grpSatisFatura.Text = LanguageManager.T("Menu.RibbonSalesManagement");
                if (grpFaturaYonetimi != null) grpFaturaYonetimi.Text = LanguageManager.T("Menu.RibbonInvoiceManagement");
                if (grpFinans != null) grpFinans.Text = LanguageManager.T("Menu.RibbonFinance");
                if (grpMuhasebeEntegrasyon != null) grpMuhasebeEntegrasyon.Text = LanguageManager.T("Menu.RibbonAccounting");
                if (grpTanimlar != null) grpTanimlar.Text = LanguageManager.T("Menu.RibbonDefinitions");
                if (grpAyarlar != null) grpAyarlar.Text = LanguageManager.T("Menu.RibbonSettings");
                if (_grpPerakende != null) _grpPerakende.Text = LanguageManager.T("Menu.RibbonRetail");
                // From here the group keys drop the Ribbon prefix used above. The key string is
                // passed to T exactly as written and no alternative key is tried, so it must match
                // the translation entry letter for letter.
                if (_grpYonetim != null) _grpYonetim.Text = LanguageManager.T("Menu.Management");
                if (_grpBildirimler != null) _grpBildirimler.Text = LanguageManager.T("Menu.Notifications");
                // The brand caption is a literal, so it reads the same in every language and never
                // goes through LanguageManager.
                if (_grpWelroRex != null) _grpWelroRex.Text = "WelroRex"; // Brand name — no translation needed

                // Ürün & Hizmet
                if (grpStokIslemleri != null) grpStokIslemleri.Text = LanguageManager.T("Menu.StokFisler");

                // Cari Yönetimi
                if (grpCariFisler != null) grpCariFisler.Text = LanguageManager.T("Menu.AccountSlips");

                // Satış ve Fatura
                if (_grpSatisRaporlari != null) _grpSatisRaporlari.Text = LanguageManager.T("Menu.SalesReports");
                if (_grpFaturaRaporlari != null) _grpFaturaRaporlari.Text = LanguageManager.T("Menu.InvoiceReports");

                // Alt elemanlar
                if (aceUrunler != null) aceUrunler.Text = LanguageManager.T("Menu.MaterialList");
                // Products and services get separate captions, even though BuildPermissionMap puts
                // both under AppPermission.Products.
                if (aceHizmetler != null) aceHizmetler.Text = LanguageManager.T("Menu.ServiceList");
                if (aceSayimFisi != null) aceSayimFisi.Text = LanguageManager.T("Menu.SayimFisi");
                if (aceDepoListesi != null) aceDepoListesi.Text = LanguageManager.T("Menu.WarehouseList");
                // Underscore-prefixed fields are localized here like the others, but none of them
                // is a key in the dictionary built by BuildPermissionMap.
                if (_aceDepoLokasyonlari != null) _aceDepoLokasyonlari.Text = LanguageManager.T("Menu.WarehouseLocations");
                if (_aceCariFisListesi != null) _aceCariFisListesi.Text = LanguageManager.T("Menu.AccountSlipList");
                if (_aceBankaFisListesi != null) _aceBankaFisListesi.Text = LanguageManager.T("Menu.BankaFisList");
                if (_aceKasaFisListesi != null) _aceKasaFisListesi.Text = LanguageManager.T("Menu.KasaFisList");
                if (aceCariHesapListesi != null) aceCariHesapListesi.Text = LanguageManager.T("Menu.CariHesapList");
                if (aceTeklifListesi != null) aceTeklifListesi.Text = LanguageManager.T("Menu.QuoteList");
                if (aceSiparisListesi != null) aceSiparisListesi.Text = LanguageManager.T("Menu.OrderList");
                if (aceIrsaliyeListesi != null) aceIrsaliyeListesi.Text = LanguageManager.T("Menu.WaybillList");
                if (aceCekListesi != null) aceCekListesi.Text = LanguageManager.T("Menu.ChequeList");
                if (aceBankaListesi != null) aceBankaListesi.Text = LanguageManager.T("Menu.BankList");
                if (aceKasaListesi != null) aceKasaListesi.Text = LanguageManager.T("Menu.KasaList");
                if (aceHesaplarArasiAktarim != null) aceHesaplarArasiAktarim.Text = LanguageManager.T("Menu.AccountTransfer");
                if (aceEvrakIzleme != null) aceEvrakIzleme.Text = LanguageManager.T("Menu.EDocumentMonitor");

                // Muhasebe Entegrasyon
                if (_aceHesapPlani != null) _aceHesapPlani.Text = LanguageManager.T("Menu.ChartOfAccounts");
                // The accounting elements are all underscore fields, so this group gets captions
                // but has no entry in _menuPermissionMap. If a key here is renamed, the matching
                // translation entry must change with it.
                if (_aceMuhasebeFisListesi != null) _aceMuhasebeFisListesi.Text = LanguageManager.T("Menu.JournalEntryList");
                if (_aceYeniMuhasebeFisi != null) _aceYeniMuhasebeFisi.Text = LanguageManager.T("Menu.NewJournalEntry");
                if (_aceMizan != null) _aceMizan.Text = LanguageManager.T("Menu.TrialBalance");
                if (_aceHesapEkstre != null) _aceHesapEkstre.Text = LanguageManager.T("Menu.AccountLedger");
                if (_aceBilanco != null) _aceBilanco.Text = LanguageManager.T("Menu.BalanceSheet");
                if (_aceGelirTablosu != null) _aceGelirTablosu.Text = LanguageManager.T("Menu.IncomeStatement");
                if (_aceMaliYilListesi != null) _aceMaliYilListesi.Text = LanguageManager.T("Menu.FiscalYearList");
                if (_aceYilSonuKapanis != null) _aceYilSonuKapanis.Text = LanguageManager.T("Menu.YearEndClosing");

                // Tanımlar
                if (aceFirmaListesi != null) aceFirmaListesi.Text = LanguageManager.T("Menu.FirmList");
                // Together with aceFirmaListesi, these three price and offer elements are the four
                // that BuildPermissionMap maps to AppPermission.KasapDefinitions.
                if (aceGenelFiyatListesi != null) aceGenelFiyatListesi.Text = LanguageManager.T("Menu.PriceList");
                if (aceUrunFiyatListesi != null) aceUrunFiyatListesi.Text = LanguageManager.T("Menu.ProductPriceList");
                if (aceManuelTeklif != null) aceManuelTeklif.Text = LanguageManager.T("Menu.ManuelOffer");
                if (_aceFiyatListeleri != null) _aceFiyatListeleri.Text = LanguageManager.T("Menu.PriceLists");
                if (_aceBirimListesi != null) _aceBirimListesi.Text = LanguageManager.T("Menu.UnitList");
                if (_aceKategoriListesi != null) _aceKategoriListesi.Text = LanguageManager.T("Menu.CategoryList");

                // Ayarlar
                if (aceVeritabaniAyarlari != null) aceVeritabaniAyarlari.Text = LanguageManager.T("Menu.DatabaseSetting");
                // Each of the first six settings elements, from database settings down to the
                // template manager, has a map entry with its own settings permission. The
                // exception is the template manager, which shares FormWizard with the form
                // designer; the underscore settings elements after it have none.
                if (aceEmailAyarlari != null) aceEmailAyarlari.Text = LanguageManager.T("Menu.MailSetting");
                if (aceWhatsAppAyarlari != null) aceWhatsAppAyarlari.Text = LanguageManager.T("Menu.WhatsAppSetting");
                if (aceNumaratorAyarlari != null) aceNumaratorAyarlari.Text = LanguageManager.T("Menu.NumberatorSetting");
                if (aceFormTasarimi != null) aceFormTasarimi.Text = LanguageManager.T("Menu.FormWizard");
                if (aceSablonYoneticisi != null) aceSablonYoneticisi.Text = LanguageManager.T("Menu.TemplateManager");
                if (_aceSirketKartlari != null) _aceSirketKartlari.Text = LanguageManager.T("Menu.CompanyList");
                if (_aceSubeListesi != null) _aceSubeListesi.Text = LanguageManager.T("Menu.BranchList");
                if (_aceIslemGecmisi != null) _aceIslemGecmisi.Text = LanguageManager.T("Menu.AuditLogList");
                if (_aceEBelgeAyarlari != null) _aceEBelgeAyarlari.Text = LanguageManager.T("Menu.EDocumentSettings");
                if (_aceStokUyarilari != null) _aceStokUyarilari.Text = LanguageManager.T("Menu.StockAlerts");
                if (_aceStokDevirHizi != null) _aceStokDevirHizi.Text = LanguageManager.T("Menu.StockTurnover");
                if (_aceStokMaliyetlendirme != null) _aceStokMaliyetlendirme.Text = LanguageManager.T("Menu.StockCosting");
                if (_aceLisansBilgileri != null) _aceLisansBilgileri.Text = LanguageManager.T("Menu.LicenseInfo");
                // Company switching is mapped to its own AppPermission.CompanySwitch, separate
                // from the settings permissions above.
                if (aceSirketDegistir != null) aceSirketDegistir.Text = LanguageManager.T("Menu.ChangeCompany");

                // Raporlar
                if (_grpRaporlar != null) _grpRaporlar.Text = LanguageManager.T("Menu.Reports");
                // All fifteen report elements are underscore fields with keys under the
                // Menu.Report prefix, so none of them has an entry in _menuPermissionMap.
                if (_aceCariEkstre != null) _aceCariEkstre.Text = LanguageManager.T("Menu.ReportCariEkstre");
                if (_aceBakiyeYaslandirma != null) _aceBakiyeYaslandirma.Text = LanguageManager.T("Menu.ReportAgingBalance");
                if (_aceStokDurum != null) _aceStokDurum.Text = LanguageManager.T("Menu.ReportStockStatus");
                if (_aceLokasyonStok != null) _aceLokasyonStok.Text = LanguageManager.T("Menu.ReportLocationStock");
                if (_aceSatisAnalizi != null) _aceSatisAnalizi.Text = LanguageManager.T("Menu.ReportSalesAnalysis");
                if (_aceKdvRaporu != null) _aceKdvRaporu.Text = LanguageManager.T("Menu.ReportVatReport");
                if (_aceRaporTanimlari != null) _aceRaporTanimlari.Text = LanguageManager.T("Menu.ReportDefinitions");
                if (_aceKasaRaporu != null) _aceKasaRaporu.Text = LanguageManager.T("Menu.ReportCashReport");
                if (_aceBankaRaporu != null) _aceBankaRaporu.Text = LanguageManager.T("Menu.ReportBankReport");
                if (_aceCekVade != null) _aceCekVade.Text = LanguageManager.T("Menu.ReportChequeMaturity");
                if (_aceAlacakBorc != null) _aceAlacakBorc.Text = LanguageManager.T("Menu.ReportReceivablePayable");
                if (_aceStokHareket != null) _aceStokHareket.Text = LanguageManager.T("Menu.ReportStockMovement");
                if (_aceAlisAnalizi != null) _aceAlisAnalizi.Text = LanguageManager.T("Menu.ReportPurchaseAnalysis");
                if (_aceKarZarar != null) _aceKarZarar.Text = LanguageManager.T("Menu.ReportProfitLoss");
                if (_aceKarlilikAnalizi != null) _aceKarlilikAnalizi.Text = LanguageManager.T("Menu.ReportProfitAnalysis");

                // These stock slip kinds are assigned apart from the stock group captioned near
                // the top. All five share AppPermission.StockSlips in the permission map, while
                // the count slip above has its own StockCounting entry.
                if (aceStokSayimEksigi != null) aceStokSayimEksigi.Text = LanguageManager.T("Menu.StockDeficit");
                if (aceStokSayimFazlasi != null) aceStokSayimFazlasi.Text = LanguageManager.T("Menu.StockSurplus");
                if (aceStokFire != null) aceStokFire.Text = LanguageManager.T("Menu.StockWaste");
                if (aceStokUretimGiris != null) aceStokUretimGiris.Text = LanguageManager.T("Menu.StockProductionEntry");
                if (aceStokDepoAktarim != null) aceStokDepoAktarim.Text = LanguageManager.T("Menu.StockWarehouseTransfer");
                // POS sales is the only element mapped to AppPermission.POSCashier.
                if (aceKasaSatis != null) aceKasaSatis.Text = LanguageManager.T("Menu.POSSales");
                if (aceRafEtiketleri != null) aceRafEtiketleri.Text = LanguageManager.T("Menu.RetailLabels");
                // Sales and purchase invoice lists get separate captions, but both map to
                // AppPermission.Invoices, as does aceEvrakIzleme.
                if (aceSatisFaturalariListesi != null) aceSatisFaturalariListesi.Text = LanguageManager.T("Menu.SatisFaturalari");
                if (aceAlisFaturalariListesi != null) aceAlisFaturalariListesi.Text = LanguageManager.T("Menu.AlisFaturalari");

                // Yönetim
                if (_aceKullaniciYonetimi != null) _aceKullaniciYonetimi.Text = LanguageManager.T("Menu.UserManagement");
                // The management, approval and notification elements are underscore fields and
                // have no permission entry in this file.
                if (_aceOnayKurallari != null) _aceOnayKurallari.Text = LanguageManager.T("Menu.ApprovalRules");
                if (_aceOnayBekleyenler != null) _aceOnayBekleyenler.Text = LanguageManager.T("Menu.ApprovalRequests");
                if (_aceBildirimKurallari != null) _aceBildirimKurallari.Text = LanguageManager.T("Menu.NotificationRules");
                if (_aceBildirimMerkezi != null) _aceBildirimMerkezi.Text = LanguageManager.T("Menu.NotificationCenter");

                // Yonetim alt elemanlari
                if (_aceVeritabaniYedekleme != null) _aceVeritabaniYedekleme.Text = LanguageManager.T("Menu.DatabaseBackup");
                // This caption is read from the Update. key space instead of Menu., so its
                // translation sits with the update texts and not with the other menu keys.
                if (_aceGuncellemeKontrol != null) _aceGuncellemeKontrol.Text = LanguageManager.T("Update.MenuCheckUpdate");
                if (_aceGeriBildirim != null) _aceGeriBildirim.Text = LanguageManager.T("Menu.Feedback");
                if (_aceEmanetListesi != null) _aceEmanetListesi.Text = LanguageManager.T("Menu.EmanetList");

                // CRM grubu
                if (_grpCRM != null) _grpCRM.Text = LanguageManager.T("Menu.CRM");
                if (_aceTemsilciListesi != null) _aceTemsilciListesi.Text = LanguageManager.T("Menu.RepresentativeList");

                // ── ContextMenu elemanlari ──
                if (tsmiAddShortcut != null) tsmiAddShortcut.Text = LanguageManager.T("Menu.AddShortcut");
                // The shortcut context-menu items are translated in the same pass, so their text
                // changes language together with the accordion.
                if (tsmiRemoveShortcut != null) tsmiRemoveShortcut.Text = LanguageManager.T("Menu.RemoveShortcut");

                // ── Cari Fisler alt-menu: AccountSlipType enum degerleri ──
                if (aceBorcDekontu != null) aceBorcDekontu.Text = LanguageManager.GetEnumText(AccountSlipType.DebitNote);
                // These captions come from the localized names of AccountSlipType members instead
                // of Menu keys, so they follow the enum's translations. The same five elements all
                // map to CurrentAccountSlips in BuildPermissionMap.
                if (aceAlacakDekontu != null) aceAlacakDekontu.Text = LanguageManager.GetEnumText(AccountSlipType.CreditNote);
                if (aceVirmanFisi != null) aceVirmanFisi.Text = LanguageManager.GetEnumText(AccountSlipType.Transfer);
                if (aceGiderMakbuzu != null) aceGiderMakbuzu.Text = LanguageManager.GetEnumText(AccountSlipType.GiderMakbuzu);
                if (aceGelirMakbuzu != null) aceGelirMakbuzu.Text = LanguageManager.GetEnumText(AccountSlipType.GelirMakbuzu);

                // The form's own caption is set last, so an exception anywhere earlier in the
                // block leaves the title in the previous language.
                Text = LanguageManager.T("Menu.AppTitle");
            }
            catch (System.Exception)
            {
                // Lokalizasyon hatası sessizce göz ardı edilir — uygulama ana menüde çalışmaya devam eder
            }
        }

        // ════════════════ AUTH YARDIMCILAR ════════════════

        /// <summary>Login ekranını gösterirken/gizlerken ana pencere kroma alanlarını toggle eder.</summary>
        private void SetShellAuthenticated(bool authenticated)
        {
            // The three chrome panels always switch together. Passing false hides them while the
            // login screen is shown, and true shows them again. Menu captions and permissions are
            // not touched here.
            pnlSideBar.Visible = authenticated;
            panelStatusBar.Visible = authenticated;
            pnlShortcuts.Visible = authenticated;
        }

        /// <summary>Her menü ögesini ilgili yetkiye bağlar (UI katmanı yetkisi).</summary>
        private void BuildPermissionMap()
        {
            // A new dictionary replaces any previous map; nothing is merged. The collection
            // initializer calls Add for each entry, so a null field throws ArgumentNullException
            // and a repeated key throws ArgumentException. Unlike ApplyMenuLocalization there is
            // no null check or catch here, so every listed element must already exist. Values may
            // repeat: KasapDefinitions covers four elements, Invoices three, Products two,
            // FormWizard two, CurrentAccountSlips five and StockSlips five.
            _menuPermissionMap = new System.Collections.Generic.Dictionary<DevExpress.XtraBars.Navigation.AccordionControlElement, AppPermission>
            {
                // Kartlar ve temel tanimlar
                { aceFirmaListesi, AppPermission.KasapDefinitions },
                { aceCariHesapListesi, AppPermission.CurrentAccounts },
                { aceGenelFiyatListesi, AppPermission.KasapDefinitions },
                { aceUrunFiyatListesi, AppPermission.KasapDefinitions },
                { aceManuelTeklif, AppPermission.KasapDefinitions },

                // Belge
                { aceTeklifListesi, AppPermission.Quotes },
                { aceSiparisListesi, AppPermission.Orders },
                { aceIrsaliyeListesi, AppPermission.Waybills },
                { aceSatisFaturalariListesi, AppPermission.Invoices },
                { aceAlisFaturalariListesi, AppPermission.Invoices },

                // Izleme + tahsilat
                { aceEvrakIzleme, AppPermission.Invoices },
                { aceCekListesi, AppPermission.Cheques },
                { aceBankaListesi, AppPermission.Banks },
                { aceKasaListesi, AppPermission.Cash },

                // Depo + retail
                { aceDepoListesi, AppPermission.Warehouses },
                { aceRafEtiketleri, AppPermission.RetailLabels },

                // Ayarlar
                { aceVeritabaniAyarlari, AppPermission.DatabaseSettings },
                { aceEmailAyarlari, AppPermission.MailSettings },
                { aceWhatsAppAyarlari, AppPermission.WhatsAppSettings },
                { aceNumaratorAyarlari, AppPermission.NumberatorSettings },
                { aceFormTasarimi, AppPermission.FormWizard },

                // Diğer
                { aceSirketDegistir, AppPermission.CompanySwitch },

                // ── Cari Fisler alt-liste (BorcDekontu, AlacakDekontu, Virman, Gider, Gelir) ──
                { aceBorcDekontu, AppPermission.CurrentAccountSlips },
                { aceAlacakDekontu, AppPermission.CurrentAccountSlips },
                { aceVirmanFisi, AppPermission.CurrentAccountSlips },
                { aceGiderMakbuzu, AppPermission.CurrentAccountSlips },
                { aceGelirMakbuzu, AppPermission.CurrentAccountSlips },

                // ── Stok Işlemleri: Sayım Fişi ──
                { aceSayimFisi, AppPermission.StockCounting },

                // ── Stok Işlemleri: Stok fişleri (Eksik, Fazlalik, Fire, Uretim Girisi, Depo Aktarim) ──
                // Mevcut StockSlips yetkisi altina gruplanir
                { aceStokSayimEksigi, AppPermission.StockSlips },
                { aceStokSayimFazlasi, AppPermission.StockSlips },
                { aceStokFire, AppPermission.StockSlips },
                { aceStokUretimGiris, AppPermission.StockSlips },
                { aceStokDepoAktarim, AppPermission.StockSlips },

                // ── Banka Fişleri (Hesaplar Arası Aktarım) ──
                { aceHesaplarArasiAktarim, AppPermission.BankSlips },

                // ── Urun + Hizmet Listeleri ──
                { aceUrunler, AppPermission.Products },
                { aceHizmetler, AppPermission.Products },

                // ── Perakende / Kasa Satış (POS Cashier) ──
                { aceKasaSatis, AppPermission.POSCashier },

                // ── Tasarim sablonlari (ayni FormWizard permission'i) ──
                { aceSablonYoneticisi, AppPermission.FormWizard }
            };
        }
    }
}
