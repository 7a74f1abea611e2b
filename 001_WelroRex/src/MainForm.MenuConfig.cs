/*
 * Builds the main form's left navigation tree in code. It creates accordion items and groups,
 * keeps each one in a form field, and places them either inside groups made in the designer or in
 * the top-level list. Most positions are found by looking up a neighbouring element when the
 * insert runs, and several depend on elements placed earlier in this same method, so moving a
 * block changes the final layout. Once the tree is complete, it calls the icon setup, connects the
 * search box to the menu filter, and registers a right-click message filter and the shortcut menu
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraBars.Navigation;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        /// <summary>
        /// Must run only once per form. A second call would attach the click handler again and
        /// insert a second set of newly created elements beside the first.
        /// </summary>
        private void ConfigureSideMenu()
        {
            // The event is handled on the control as a whole, so the one handler also receives
            // clicks on every element created further down in this method.
            accordionControl1.ElementClick += AccordionControl1_ElementClick;

            // Ana Sayfa
            _aceDashboard = new AccordionControlElement { Name = "aceDashboard", Text = "Ana Sayfa", Style = ElementStyle.Item };
            // Index 0 puts Ana Sayfa first at top level. Every later top-level insert is placed
            // next to another group, or appended at the end, so it stays first.
            accordionControl1.Elements.Insert(0, _aceDashboard);

            // Created here but not placed yet. It is inserted into the Depo Yönetimi group only
            // after that group has been filled.
            _aceEmanetListesi = new AccordionControlElement { Name = "aceEmanetListesi", Text = "Emanet Takip", Style = ElementStyle.Item };

            // Perakende grubu
            _grpPerakende = new AccordionControlElement { Name = "grpPerakende", Text = "Perakende", Style = ElementStyle.Group };
            // Two elements created in the designer become the children of the new Perakende group.
            _grpPerakende.Elements.Add(aceKasaSatis);
            _grpPerakende.Elements.Add(aceRafEtiketleri);
            // IndexOf returns -1 when grpSatisFatura is not at top level, and the group is then
            // appended at the end. For example, if grpSatisFatura is at index 2, Perakende goes to
            // 3 and pushes the following groups down.
            int satisFaturaIdx = accordionControl1.Elements.IndexOf(grpSatisFatura);
            if (satisFaturaIdx >= 0) accordionControl1.Elements.Insert(satisFaturaIdx + 1, _grpPerakende);
            else accordionControl1.Elements.Add(_grpPerakende);

            _aceEBelgeAyarlari = new AccordionControlElement { Name = "aceEBelgeAyarlari", Text = "E-Belge Ayarları", Style = ElementStyle.Item };
            // Items appended to grpAyarlar show in the order of these calls: E-Belge Ayarları,
            // Yönetim, Bildirimler, Vergi Yönetimi, then Veritabanı Yedekleme.
            grpAyarlar.Elements.Add(_aceEBelgeAyarlari);

            // Yönetim grubu - Ayarlar içinde
            _grpYonetim = new AccordionControlElement { Name = "grpYonetim", Text = "Yönetim", Style = ElementStyle.Group };
            _aceKullaniciYonetimi = new AccordionControlElement { Name = "aceKullaniciYonetimi", Text = "Kullanıcı Yönetimi", Style = ElementStyle.Item };
            _aceSirketKartlari = new AccordionControlElement { Name = "aceSirketKartlari", Text = "Şirket Kartları", Style = ElementStyle.Item };
            _aceSubeListesi = new AccordionControlElement { Name = "aceSubeListesi", Text = "Şube Listesi", Style = ElementStyle.Item };
            _aceIslemGecmisi = new AccordionControlElement { Name = "aceIslemGecmisi", Text = "İşlem Geçmişi", Style = ElementStyle.Item };
            _aceOnayKurallari = new AccordionControlElement { Name = "aceOnayKurallari", Text = "Onay Kuralları", Style = ElementStyle.Item };
            _aceOnayBekleyenler = new AccordionControlElement { Name = "aceOnayBekleyenler", Text = "Onay Bekleyenler", Style = ElementStyle.Item };
            // The display order follows this array, not the creation order above, so İşlem Geçmişi
            // appears last, after the two approval items.
            _grpYonetim.Elements.AddRange(new[] { _aceKullaniciYonetimi, _aceSirketKartlari, _aceSubeListesi, _aceOnayKurallari, _aceOnayBekleyenler, _aceIslemGecmisi });
            grpAyarlar.Elements.Add(_grpYonetim);

            // Bildirimler - Ayarlar içinde
            _grpBildirimler = new AccordionControlElement { Name = "grpBildirimler", Text = "Bildirimler", Style = ElementStyle.Group };
            _aceBildirimKurallari = new AccordionControlElement { Name = "aceBildirimKurallari", Text = "Bildirim Kuralları", Style = ElementStyle.Item };
            _aceBildirimMerkezi = new AccordionControlElement { Name = "aceBildirimMerkezi", Text = "Bildirim Merkezi", Style = ElementStyle.Item };
            _grpBildirimler.Elements.AddRange(new[] { _aceBildirimKurallari, _aceBildirimMerkezi });
            grpAyarlar.Elements.Add(_grpBildirimler);

            _aceVergiYonetimi = new AccordionControlElement { Name = "aceVergiYonetimi", Text = "Vergi Yönetimi", Style = ElementStyle.Item };
            grpAyarlar.Elements.Add(_aceVergiYonetimi);

            // Veritabanı Yedekleme - Ayarlar içinde
            _aceVeritabaniYedekleme = new AccordionControlElement { Name = "aceVeritabaniYedekleme", Text = "Veritabanı Yedekleme", Style = ElementStyle.Item };
            grpAyarlar.Elements.Add(_aceVeritabaniYedekleme);

            // WelroRex grubu
            _grpWelroRex = new AccordionControlElement { Name = "grpWelroRex", Text = "WelroRex", Style = ElementStyle.Group };
            _aceApiServisi = new AccordionControlElement { Name = "aceApiServisi", Text = "REST API Servisi", Style = ElementStyle.Item };
            _aceLisansBilgileri = new AccordionControlElement { Name = "aceLisansBilgileri", Text = "Lisans Bilgileri", Style = ElementStyle.Item };
            _aceGuncellemeKontrol = new AccordionControlElement { Name = "aceGuncellemeKontrol", Text = "Güncelleme Kontrol Et", Style = ElementStyle.Item };
            _aceGeriBildirim = new AccordionControlElement { Name = "aceGeriBildirim", Text = "Geri Bildirim", Style = ElementStyle.Item };
            _grpWelroRex.Elements.AddRange(new[] { _aceApiServisi, _aceLisansBilgileri, _aceGuncellemeKontrol, _aceGeriBildirim });
            // Appended after every top-level element that exists at this point. The groups
            // inserted later relative to other groups may end up before or after it.
            accordionControl1.Elements.Add(_grpWelroRex);

            // 1. Cari Fiş Listesi - Cari Hesap Fişleri grubu başına
            _aceCariFisListesi = new AccordionControlElement { Name = "aceCariFisListesi", Text = "Cari Fiş Listesi", Style = ElementStyle.Item };
            // Index 0 places the list ahead of the items that grpCariFisler already holds from the
            // designer.
            grpCariFisler.Elements.Insert(0, _aceCariFisListesi);

            // 2, 4, 6. Banka/Kasa Fiş Listesi - Finans grubuna
            _aceBankaFisListesi = new AccordionControlElement { Name = "aceBankaFisListesi", Text = "Banka Fiş Listesi", Style = ElementStyle.Item };
            // IndexOf looks only at the direct children of grpFinans. A -1 result sends the code
            // to the fixed fallback position 2.
            int bankaListesiIdx = grpFinans.Elements.IndexOf(aceBankaListesi);
            // The new item goes right after the bank list. For example, if aceBankaListesi is at
            // 1, Banka Fiş Listesi takes index 2 and the items after it shift down by one.
            grpFinans.Elements.Insert(bankaListesiIdx >= 0 ? bankaListesiIdx + 1 : 2, _aceBankaFisListesi);

            _aceKasaFisListesi = new AccordionControlElement { Name = "aceKasaFisListesi", Text = "Kasa Fiş Listesi", Style = ElementStyle.Item };
            // This index is read after the bank fiş item has been inserted, so it already counts
            // that item whenever the cash list comes after it.
            int kasaListesiIdx = grpFinans.Elements.IndexOf(aceKasaListesi);
            // The fallback position 4 is also counted after the bank insert, which means it points
            // one slot further into the original designer order.
            grpFinans.Elements.Insert(kasaListesiIdx >= 0 ? kasaListesiIdx + 1 : 4, _aceKasaFisListesi);

            // 3. Döviz Kurları - Finans grubu sonuna
            _aceDovizKurlari = new AccordionControlElement { Name = "aceDovizKurlari", Text = "Döviz Kurları", Style = ElementStyle.Item };
            // Döviz Kurları is appended last, after both new list items.
            grpFinans.Elements.Add(_aceDovizKurlari);

            // 11, 12, 13, 14. StokIslemleri grubuna ek itemler
            _aceDepoLokasyonlari = new AccordionControlElement { Name = "aceDepoLokasyonlari", Text = "Depo Lokasyonları", Style = ElementStyle.Item };
            // Of these four, Depo Lokasyonları goes into the Depo Yönetimi group. The other three
            // are appended to grpStokIslemleri further down.
            _aceStokUyarilari = new AccordionControlElement { Name = "aceStokUyarilari", Text = "Stok Uyarıları", Style = ElementStyle.Item };
            _aceStokDevirHizi = new AccordionControlElement { Name = "aceStokDevirHizi", Text = "Stok Devir Hızı", Style = ElementStyle.Item };
            _aceStokMaliyetlendirme = new AccordionControlElement { Name = "aceStokMaliyetlendirme", Text = "Stok Maliyetlendirme", Style = ElementStyle.Item };

            // Varyant şablonları - ürün işlemlerine ek
            _aceVaryantSablonlari = new AccordionControlElement { Name = "aceVaryantSablonlari", Text = "Varyant Şablonları", Style = ElementStyle.Item };
            // Varyant Şablonları is the first of this method's additions to grpUrunHizmet. The
            // Fiyat, Birim and Kategori list items appended later come after it.
            grpUrunHizmet.Elements.Add(_aceVaryantSablonlari);

            // 15. Depo Yönetimi grubu
            _grpDepoYonetimi = new AccordionControlElement { Name = "grpDepoYonetimi", Text = "Depo Yönetimi", Style = ElementStyle.Group };

            // These three are appended to grpStokIslemleri before that whole group is placed under
            // Depo Yönetimi, so they appear at the end of the nested group.
            grpStokIslemleri.Elements.Add(_aceStokUyarilari);
            grpStokIslemleri.Elements.Add(_aceStokDevirHizi);
            grpStokIslemleri.Elements.Add(_aceStokMaliyetlendirme);

            // The group starts empty and is placed under Depo Yönetimi before it gets its items.
            // They are added to this same object later, so they appear where the group sits.
            _grpDepoRaporlari = new AccordionControlElement { Name = "grpDepoRaporlari", Text = "Depo Raporları", Style = ElementStyle.Group };
            _aceTransferEmirleri = new AccordionControlElement { Name = "aceTransferEmirleri", Text = "Transfer Emirleri", Style = ElementStyle.Item };
            _aceToplamaEmirleri = new AccordionControlElement { Name = "aceToplamaEmirleri", Text = "Toplama Emirleri", Style = ElementStyle.Item };
            _aceYerlestirmeEmirleri = new AccordionControlElement { Name = "aceYerlestirmeEmirleri", Text = "Yerleştirme Emirleri", Style = ElementStyle.Item };
            _aceDepoAyarlari = new AccordionControlElement { Name = "aceDepoAyarlari", Text = "Depo Ayarları", Style = ElementStyle.Item };

            // Designer elements (aceDepoListesi, aceSayimFisi, grpStokIslemleri) are mixed with
            // new ones here, and grpStokIslemleri becomes a subgroup. The item positions in this
            // array are what the Emanet Takip insert relies on below.
            _grpDepoYonetimi.Elements.AddRange(new[]
            {
                aceDepoListesi, _aceDepoLokasyonlari, aceSayimFisi, _aceTransferEmirleri,
                _aceToplamaEmirleri, _aceYerlestirmeEmirleri, grpStokIslemleri,
                _grpDepoRaporlari, _aceDepoAyarlari
            });

            // Depo Yönetimi goes directly after grpUrunHizmet, or to the end when that group is
            // not at top level.
            int urunHizmetIdx = accordionControl1.Elements.IndexOf(grpUrunHizmet);
            if (urunHizmetIdx >= 0) accordionControl1.Elements.Insert(urunHizmetIdx + 1, _grpDepoYonetimi);
            else accordionControl1.Elements.Add(_grpDepoYonetimi);

            // 16-27. Muhasebe Entegrasyon grubu
            _aceHesapPlani = new AccordionControlElement { Name = "aceHesapPlani", Text = "Hesap Planı", Style = ElementStyle.Item };
            _aceMuhasebeFisListesi = new AccordionControlElement { Name = "aceMuhasebeFisListesi", Text = "Muhasebe Fişleri", Style = ElementStyle.Item };
            _aceYeniMuhasebeFisi = new AccordionControlElement { Name = "aceYeniMuhasebeFisi", Text = "Yeni Muhasebe Fişi", Style = ElementStyle.Item };
            _aceMizan = new AccordionControlElement { Name = "aceMizan", Text = "Mizan", Style = ElementStyle.Item };
            _aceHesapEkstre = new AccordionControlElement { Name = "aceHesapEkstre", Text = "Hesap Ekstre", Style = ElementStyle.Item };
            _aceBilanco = new AccordionControlElement { Name = "aceBilanco", Text = "Bilanço", Style = ElementStyle.Item };
            _aceGelirTablosu = new AccordionControlElement { Name = "aceGelirTablosu", Text = "Gelir Tablosu", Style = ElementStyle.Item };
            _aceMaliYilListesi = new AccordionControlElement { Name = "aceMaliYilListesi", Text = "Mali Yıl Yönetimi", Style = ElementStyle.Item };
            _aceYilSonuKapanis = new AccordionControlElement { Name = "aceYilSonuKapanis", Text = "Yıl Sonu Kapanış", Style = ElementStyle.Item };
            // The nine accounting items are appended in this order after whatever
            // grpMuhasebeEntegrasyon already contains.
            grpMuhasebeEntegrasyon.Elements.Add(_aceHesapPlani);
            grpMuhasebeEntegrasyon.Elements.Add(_aceMuhasebeFisListesi);
            grpMuhasebeEntegrasyon.Elements.Add(_aceYeniMuhasebeFisi);
            grpMuhasebeEntegrasyon.Elements.Add(_aceMizan);
            grpMuhasebeEntegrasyon.Elements.Add(_aceHesapEkstre);
            grpMuhasebeEntegrasyon.Elements.Add(_aceBilanco);
            grpMuhasebeEntegrasyon.Elements.Add(_aceGelirTablosu);
            grpMuhasebeEntegrasyon.Elements.Add(_aceMaliYilListesi);
            grpMuhasebeEntegrasyon.Elements.Add(_aceYilSonuKapanis);

            // 28-35. Raporlar grubu
            _grpRaporlar = new AccordionControlElement { Name = "grpRaporlar", Text = "Raporlar", Style = ElementStyle.Group };
            // Fifteen report items are created. Only seven go into the top-level Raporlar group,
            // and the rest are spread over the sales, invoice and warehouse report subgroups.
            _aceCariEkstre = new AccordionControlElement { Name = "aceCariEkstre", Text = "Cari Hesap Ekstre", Style = ElementStyle.Item };
            _aceBakiyeYaslandirma = new AccordionControlElement { Name = "aceBakiyeYaslandirma", Text = "Bakiye Yaşlandırma", Style = ElementStyle.Item };
            _aceStokDurum = new AccordionControlElement { Name = "aceStokDurum", Text = "Stok Durum Raporu", Style = ElementStyle.Item };
            _aceLokasyonStok = new AccordionControlElement { Name = "aceLokasyonStok", Text = "Lokasyon Stok Raporu", Style = ElementStyle.Item };
            _aceSatisAnalizi = new AccordionControlElement { Name = "aceSatisAnalizi", Text = "Satış Analizi", Style = ElementStyle.Item };
            _aceKdvRaporu = new AccordionControlElement { Name = "aceKdvRaporu", Text = "KDV Raporu", Style = ElementStyle.Item };
            _aceRaporTanimlari = new AccordionControlElement { Name = "aceRaporTanimlari", Text = "Rapor Tanımları", Style = ElementStyle.Item };
            _aceKasaRaporu = new AccordionControlElement { Name = "aceKasaRaporu", Text = "Kasa Raporu", Style = ElementStyle.Item };
            _aceBankaRaporu = new AccordionControlElement { Name = "aceBankaRaporu", Text = "Banka Raporu", Style = ElementStyle.Item };
            _aceCekVade = new AccordionControlElement { Name = "aceCekVade", Text = "Çek Vade Tablosu", Style = ElementStyle.Item };
            _aceAlacakBorc = new AccordionControlElement { Name = "aceAlacakBorc", Text = "Alacak/Borç Takip", Style = ElementStyle.Item };
            _aceStokHareket = new AccordionControlElement { Name = "aceStokHareket", Text = "Stok Hareket Raporu", Style = ElementStyle.Item };
            _aceAlisAnalizi = new AccordionControlElement { Name = "aceAlisAnalizi", Text = "Alış Analizi", Style = ElementStyle.Item };
            _aceKarZarar = new AccordionControlElement { Name = "aceKarZarar", Text = "Kâr/Zarar Raporu", Style = ElementStyle.Item };
            _aceKarlilikAnalizi = new AccordionControlElement { Name = "aceKarlilikAnalizi", Text = "Kârlılık Analizi", Style = ElementStyle.Item };

            _grpSatisRaporlari = new AccordionControlElement { Name = "grpSatisRaporlari", Text = "Satış Raporları", Style = ElementStyle.Group };
            // Satış Raporları is nested inside grpSatisFatura rather than placed under Raporlar.
            _grpSatisRaporlari.Elements.AddRange(new[] { _aceSatisAnalizi, _aceKarlilikAnalizi });
            grpSatisFatura.Elements.Add(_grpSatisRaporlari);

            _grpFaturaRaporlari = new AccordionControlElement { Name = "grpFaturaRaporlari", Text = "Fatura Raporları", Style = ElementStyle.Group };
            // Fatura Raporları is nested under grpFaturaYonetimi in the same way.
            _grpFaturaRaporlari.Elements.AddRange(new[] { _aceKdvRaporu, _aceAlisAnalizi, _aceKarZarar });
            grpFaturaYonetimi.Elements.Add(_grpFaturaRaporlari);

            // These items fill the warehouse report subgroup that was already placed under Depo
            // Yönetimi.
            _grpDepoRaporlari.Elements.AddRange(new[] { _aceStokDurum, _aceLokasyonStok, _aceStokHareket });
            // Index 3 lands after aceDepoListesi, Depo Lokasyonları and aceSayimFisi, so Emanet
            // Takip sits just before Transfer Emirleri. Changing the AddRange order above moves
            // it.
            _grpDepoYonetimi.Elements.Insert(3, _aceEmanetListesi);

            _grpRaporlar.Elements.AddRange(new[]
            {
                _aceCariEkstre, _aceBakiyeYaslandirma, _aceKasaRaporu, _aceBankaRaporu,
                _aceCekVade, _aceAlacakBorc, _aceRaporTanimlari
            });
            // The insert uses the Ayarlar index without adding one, so Raporlar takes Ayarlar's
            // slot and Ayarlar moves down. If grpAyarlar is missing, Raporlar is appended at the
            // end.
            int ayarlarIdx2 = accordionControl1.Elements.IndexOf(grpAyarlar);
            if (ayarlarIdx2 >= 0) accordionControl1.Elements.Insert(ayarlarIdx2, _grpRaporlar);
            else accordionControl1.Elements.Add(_grpRaporlar);

            // Fiyat Listesi, Birim Listesi, Kategori Listesi - Ürün grubu sonuna
            _aceFiyatListeleri = new AccordionControlElement { Name = "aceFiyatListeleri", Text = "Fiyat Listeleri", Style = ElementStyle.Item };
            // The three product-group lists are appended after Varyant Şablonları, in the order of
            // these calls.
            grpUrunHizmet.Elements.Add(_aceFiyatListeleri);

            _aceBirimListesi = new AccordionControlElement { Name = "aceBirimListesi", Text = "Birim Listesi", Style = ElementStyle.Item };
            grpUrunHizmet.Elements.Add(_aceBirimListesi);

            _aceKategoriListesi = new AccordionControlElement { Name = "aceKategoriListesi", Text = "Kategori Listesi", Style = ElementStyle.Item };
            grpUrunHizmet.Elements.Add(_aceKategoriListesi);

            // Temsilci Listesi - Raporlar grubundan önce yeni CRM grubu
            _grpCRM = new AccordionControlElement { Name = "grpCRM", Text = "CRM", Style = ElementStyle.Group };
            _aceTemsilciListesi = new AccordionControlElement { Name = "aceTemsilciListesi", Text = "Temsilci Listesi", Style = ElementStyle.Item };
            _grpCRM.Elements.Add(_aceTemsilciListesi);
            // The Raporlar index is read after Raporlar has been inserted. Inserting CRM at that
            // index places it directly before Raporlar.
            int raporlarIdx = accordionControl1.Elements.IndexOf(_grpRaporlar);
            if (raporlarIdx >= 0) accordionControl1.Elements.Insert(raporlarIdx, _grpCRM);
            else accordionControl1.Elements.Add(_grpCRM);

            // Pazaryeri Entegrasyonu grubu
            _grpPazaryeri = new AccordionControlElement { Name = "grpPazaryeri", Text = "Pazaryeri", Style = ElementStyle.Group };
            _acePazaryeriMagazalari = new AccordionControlElement { Name = "acePazaryeriMagazalari", Text = "Mağazalar", Style = ElementStyle.Item };
            _acePazaryeriSiparisler = new AccordionControlElement { Name = "acePazaryeriSiparisler", Text = "Siparişler", Style = ElementStyle.Item };
            _acePazaryeriUrunEslestirme = new AccordionControlElement { Name = "acePazaryeriUrunEslestirme", Text = "Ürün Eşleştirme", Style = ElementStyle.Item };
            _acePazaryeriSyncLog = new AccordionControlElement { Name = "acePazaryeriSyncLog", Text = "Sync Geçmişi", Style = ElementStyle.Item };
            _grpPazaryeri.Elements.AddRange(new[] { _acePazaryeriMagazalari, _acePazaryeriSiparisler, _acePazaryeriUrunEslestirme, _acePazaryeriSyncLog });
            // CRM grubundan sonra ekle
            int crmIdx = accordionControl1.Elements.IndexOf(_grpCRM);
            // Worked example: Ayarlar at 8 becomes Raporlar 8 and Ayarlar 9, then CRM 8, Raporlar
            // 9, Ayarlar 10. Pazaryeri at crmIdx + 1 = 9 gives CRM, Pazaryeri, Raporlar, Ayarlar.
            if (crmIdx >= 0) accordionControl1.Elements.Insert(crmIdx + 1, _grpPazaryeri);
            else accordionControl1.Elements.Add(_grpPazaryeri);

            // İkonları ata
            AssignMenuIcons();

            // Sol menü arama filtresi
            txtMenuSearch.EditValueChanged += (s, ev) =>
            {
                // This runs on every edit of the search box. The null-conditional Trim means the
                // filter can receive null when Text is null, as well as an empty string after
                // trimming spaces.
                string arama = txtMenuSearch.Text?.Trim();
                ApplyMenuFilter(arama);
            };

            // Sol menü favori sistemi
            Application.AddMessageFilter(new AccordionRightClickFilter(accordionControl1, OnAccordionRightClick));
            // These are the add and remove handlers of the shortcut menu items. The message filter
            // registered above is application-wide and gets the accordion control and the
            // right-click callback.
            tsmiAddShortcut.Click += TsmiAddShortcut_Click;
            tsmiRemoveShortcut.Click += TsmiRemoveShortcut_Click;
        }
    }
}
