using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using DevExpress.XtraTabbedMdi;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            pnlSideBar = new Panel();
            pnlShortcuts = new FlowLayoutPanel();
            accordionControl1 = new AccordionControl();
            grpUrunHizmet = new AccordionControlElement();
            aceUrunler = new AccordionControlElement();
            aceHizmetler = new AccordionControlElement();
            aceSayimFisi = new AccordionControlElement();
            grpStokIslemleri = new AccordionControlElement();
            aceStokSayimEksigi = new AccordionControlElement();
            aceStokSayimFazlasi = new AccordionControlElement();
            aceStokFire = new AccordionControlElement();
            aceStokUretimGiris = new AccordionControlElement();
            aceStokDepoAktarim = new AccordionControlElement();
            aceDepoListesi = new AccordionControlElement();
            grpCariYonetimi = new AccordionControlElement();
            aceCariHesapListesi = new AccordionControlElement();
            grpCariFisler = new AccordionControlElement();
            aceBorcDekontu = new AccordionControlElement();
            aceAlacakDekontu = new AccordionControlElement();
            aceVirmanFisi = new AccordionControlElement();
            aceGiderMakbuzu = new AccordionControlElement();
            aceGelirMakbuzu = new AccordionControlElement();
            grpSatisFatura = new AccordionControlElement();
            aceKasaSatis = new AccordionControlElement();
            aceTeklifListesi = new AccordionControlElement();
            aceSiparisListesi = new AccordionControlElement();
            aceIrsaliyeListesi = new AccordionControlElement();
            grpFaturaYonetimi = new AccordionControlElement();
            aceSatisFaturalariListesi = new AccordionControlElement();
            aceAlisFaturalariListesi = new AccordionControlElement();
            grpFinans = new AccordionControlElement();
            aceCekListesi = new AccordionControlElement();
            aceBankaListesi = new AccordionControlElement();
            aceKasaListesi = new AccordionControlElement();
            aceHesaplarArasiAktarim = new AccordionControlElement();
            grpMuhasebeEntegrasyon = new AccordionControlElement();
            aceEvrakIzleme = new AccordionControlElement();
            grpTanimlar = new AccordionControlElement();
            aceFirmaListesi = new AccordionControlElement();
            aceGenelFiyatListesi = new AccordionControlElement();
            aceUrunFiyatListesi = new AccordionControlElement(); 
            aceManuelTeklif = new AccordionControlElement();     
            grpAyarlar = new AccordionControlElement();
            aceVeritabaniAyarlari = new AccordionControlElement();
            aceEmailAyarlari = new AccordionControlElement();
            aceWhatsAppAyarlari = new AccordionControlElement();
            aceNumaratorAyarlari = new AccordionControlElement();
            aceFormTasarimi = new AccordionControlElement(); 
            aceRafEtiketleri = new AccordionControlElement();
            aceSablonYoneticisi = new AccordionControlElement();
            aceSirketDegistir = new AccordionControlElement();
            txtMenuSearch = new DevExpress.XtraEditors.SearchControl();
            ctxMenuAccordion = new ContextMenuStrip(this.components);
            tsmiAddShortcut = new ToolStripMenuItem();
            tsmiRemoveShortcut = new ToolStripMenuItem();
            panelStatusBar = new PanelControl();
            lblStatusCompany = new LabelControl();
            lblStatusUser = new LabelControl();
            lblStatusDatabase = new LabelControl();
            lnkWebsite = new DevExpress.XtraEditors.HyperlinkLabelControl();
            xtraTabbedMdiManager1 = new XtraTabbedMdiManager(this.components);
            pnlSideBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)accordionControl1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtMenuSearch.Properties).BeginInit();
            ctxMenuAccordion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)panelStatusBar).BeginInit();
            panelStatusBar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)xtraTabbedMdiManager1).BeginInit();
            this.SuspendLayout();
            // 
            // pnlSideBar
            // 
            pnlSideBar.Controls.Add(accordionControl1);
            pnlSideBar.Controls.Add(txtMenuSearch);
            pnlSideBar.Dock = DockStyle.Left;
            pnlSideBar.Location = new Point(0, 0);
            pnlSideBar.Name = "pnlSideBar";
            pnlSideBar.Size = new Size(240, 672);
            pnlSideBar.TabIndex = 3;
            // 
            // accordionControl1
            // 
            accordionControl1.Dock = DockStyle.Fill;
            accordionControl1.Elements.AddRange(new AccordionControlElement[] {
            this.grpUrunHizmet,
            this.grpCariYonetimi,
            this.grpSatisFatura,
            this.grpFaturaYonetimi,
            this.grpFinans,
            this.grpMuhasebeEntegrasyon,
            this.grpTanimlar,
            this.grpAyarlar});
            accordionControl1.Location = new Point(0, 20);
            accordionControl1.Name = "accordionControl1";
            accordionControl1.ScrollBarMode = DevExpress.XtraBars.Navigation.ScrollBarMode.Auto;
            accordionControl1.Size = new Size(240, 652);
            accordionControl1.TabIndex = 0;
            // 
            // grpUrunHizmet
            // 
            this.grpUrunHizmet.Elements.AddRange(new AccordionControlElement[] {
            this.aceUrunler,
            this.aceHizmetler});
            this.grpUrunHizmet.Name = "grpUrunHizmet";
            this.grpUrunHizmet.Text = "Ürün & Hizmet";
             
            this.aceUrunler.Name = "aceUrunler";
            this.aceUrunler.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceUrunler.Text = "Malzeme Kartı";

            this.aceHizmetler.Name = "aceHizmetler";
            this.aceHizmetler.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceHizmetler.Text = "Hizmetler";

            this.aceSayimFisi.Name = "aceSayimFisi";
            this.aceSayimFisi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceSayimFisi.Text = "Sayım Fişi";
            // 
            // grpStokIslemleri
            //                  
            this.grpStokIslemleri.Elements.AddRange(new AccordionControlElement[] {
            this.aceStokSayimEksigi,
            this.aceStokSayimFazlasi,
            this.aceStokFire,
            this.aceStokUretimGiris,
            this.aceStokDepoAktarim});
            this.grpStokIslemleri.Name = "grpStokIslemleri";
            this.grpStokIslemleri.Text = "Stok İşlemleri";
             
            this.aceStokSayimEksigi.Name = "aceStokSayimEksigi";
            this.aceStokSayimEksigi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceStokSayimEksigi.Text = "Sayım Eksiği";
             
            this.aceStokSayimFazlasi.Name = "aceStokSayimFazlasi";
            this.aceStokSayimFazlasi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceStokSayimFazlasi.Text = "Sayım Fazlası";
             
            this.aceStokFire.Name = "aceStokFire";
            this.aceStokFire.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceStokFire.Text = "Fire Fişi";
             
            this.aceStokUretimGiris.Name = "aceStokUretimGiris";
            this.aceStokUretimGiris.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceStokUretimGiris.Text = "Üretimden Giriş";

            this.aceStokDepoAktarim.Name = "aceStokDepoAktarim";
            this.aceStokDepoAktarim.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceStokDepoAktarim.Text = "Depolar Arası Aktarım";

            this.aceDepoListesi.Name = "aceDepoListesi";
            this.aceDepoListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceDepoListesi.Text = "Depo Listesi";
             
            // grpCariYonetimi
            // 
            this.grpCariYonetimi.Elements.AddRange(new AccordionControlElement[] {
            this.aceCariHesapListesi,
            this.grpCariFisler});
            this.grpCariYonetimi.Name = "grpCariYonetimi";
            this.grpCariYonetimi.Text = "Cari Yönetimi";
             
            this.aceCariHesapListesi.Name = "aceCariHesapListesi";
            this.aceCariHesapListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceCariHesapListesi.Text = "Cari Hesap Listesi";

            // grpCariFisler
            // 
            this.grpCariFisler.Elements.AddRange(new AccordionControlElement[] {
            this.aceBorcDekontu,
            this.aceAlacakDekontu,
            this.aceVirmanFisi,
            this.aceGiderMakbuzu,
            this.aceGelirMakbuzu});
            this.grpCariFisler.Name = "grpCariFisler";
            this.grpCariFisler.Text = "Cari Hesap Fişleri";
             
            this.aceBorcDekontu.Name = "aceBorcDekontu";
            this.aceBorcDekontu.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceBorcDekontu.Text = "Borç Dekontu";
             
            this.aceAlacakDekontu.Name = "aceAlacakDekontu";
            this.aceAlacakDekontu.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceAlacakDekontu.Text = "Alacak Dekontu";
             
            this.aceVirmanFisi.Name = "aceVirmanFisi";
            this.aceVirmanFisi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceVirmanFisi.Text = "Virman Fişi";
             
            this.aceGiderMakbuzu.Name = "aceGiderMakbuzu";
            this.aceGiderMakbuzu.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceGiderMakbuzu.Text = "Gider Makbuzu";
             
            this.aceGelirMakbuzu.Name = "aceGelirMakbuzu";
            this.aceGelirMakbuzu.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceGelirMakbuzu.Text = "Gelir Makbuzu";

            // grpSatisFatura
            // 
            this.grpSatisFatura.Elements.AddRange(new AccordionControlElement[] {
            this.aceTeklifListesi,
            this.aceSiparisListesi,
            this.aceIrsaliyeListesi});
            this.grpSatisFatura.Name = "grpSatisFatura";
            this.grpSatisFatura.Text = "Satış Yönetimi";

            this.aceKasaSatis.Name = "aceKasaSatis";
            this.aceKasaSatis.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceKasaSatis.Text = "Kasa Satış (POS)";

            this.aceTeklifListesi.Name = "aceTeklifListesi";
            this.aceTeklifListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceTeklifListesi.Text = "Teklif Listesi";

            this.aceSiparisListesi.Name = "aceSiparisListesi";
            this.aceSiparisListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceSiparisListesi.Text = "Sipariş Listesi";
             
            this.aceIrsaliyeListesi.Name = "aceIrsaliyeListesi";
            this.aceIrsaliyeListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceIrsaliyeListesi.Text = "İrsaliye Listesi";

            // grpFaturaYonetimi
            // 
            this.grpFaturaYonetimi.Elements.AddRange(new AccordionControlElement[] {
            this.aceSatisFaturalariListesi,
            this.aceAlisFaturalariListesi});
            this.grpFaturaYonetimi.Name = "grpFaturaYonetimi";
            this.grpFaturaYonetimi.Text = "Fatura Yönetimi";
             
            this.aceSatisFaturalariListesi.Name = "aceSatisFaturalariListesi";
            this.aceSatisFaturalariListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceSatisFaturalariListesi.Text = "Satış Faturaları";
             
            this.aceAlisFaturalariListesi.Name = "aceAlisFaturalariListesi";
            this.aceAlisFaturalariListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceAlisFaturalariListesi.Text = "Alış Faturaları";

            // grpFinans
            // 
            this.grpFinans.Elements.AddRange(new AccordionControlElement[] {
            this.aceCekListesi,
            this.aceBankaListesi,
            this.aceKasaListesi,
            this.aceHesaplarArasiAktarim});
            this.grpFinans.Name = "grpFinans";
            this.grpFinans.Text = "Finans";
             
            this.aceCekListesi.Name = "aceCekListesi";
            this.aceCekListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceCekListesi.Text = "Çek Listesi";
             
            this.aceBankaListesi.Name = "aceBankaListesi";
            this.aceBankaListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceBankaListesi.Text = "Banka Listesi";
             
            this.aceKasaListesi.Name = "aceKasaListesi";
            this.aceKasaListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceKasaListesi.Text = "Kasa Listesi";
             
            this.aceHesaplarArasiAktarim.Name = "aceHesaplarArasiAktarim";
            this.aceHesaplarArasiAktarim.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceHesaplarArasiAktarim.Text = "Hesaplar Arası Aktarım";

            // grpMuhasebeEntegrasyon
            // 
            this.grpMuhasebeEntegrasyon.Elements.AddRange(new AccordionControlElement[] {
            this.aceEvrakIzleme});
            this.grpMuhasebeEntegrasyon.Name = "grpMuhasebeEntegrasyon";
            this.grpMuhasebeEntegrasyon.Text = "Muhasebe & Entegrasyon";
             
            this.aceEvrakIzleme.Name = "aceEvrakIzleme";
            this.aceEvrakIzleme.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceEvrakIzleme.Text = "Evrak İzleme";
             
            // grpTanimlar
            // 
            this.grpTanimlar.Elements.AddRange(new AccordionControlElement[] {
            this.aceFirmaListesi,
            this.aceGenelFiyatListesi,
            this.aceUrunFiyatListesi,
            this.aceManuelTeklif});
            this.grpTanimlar.Name = "grpTanimlar";
            this.grpTanimlar.Text = "Kasap İşlemleri";
             
            this.aceFirmaListesi.Name = "aceFirmaListesi";
            this.aceFirmaListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceFirmaListesi.Text = "Firma Listesi";
             
            this.aceGenelFiyatListesi.Name = "aceGenelFiyatListesi";
            this.aceGenelFiyatListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceGenelFiyatListesi.Text = "Genel Fiyat Listesi";
             
            this.aceUrunFiyatListesi.Name = "aceUrunFiyatListesi";
            this.aceUrunFiyatListesi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceUrunFiyatListesi.Text = "Ürün Fiyat Listesi";
             
            this.aceManuelTeklif.Name = "aceManuelTeklif";
            this.aceManuelTeklif.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceManuelTeklif.Text = "Manuel Teklif";

            // grpAyarlar
            // 
            this.grpAyarlar.Elements.AddRange(new AccordionControlElement[] {
            this.aceVeritabaniAyarlari,
            this.aceEmailAyarlari,
            this.aceWhatsAppAyarlari,
            this.aceNumaratorAyarlari,
            this.aceFormTasarimi,
            this.aceSablonYoneticisi,
            this.aceSirketDegistir});
            this.grpAyarlar.Name = "grpAyarlar";
            this.grpAyarlar.Text = "Ayarlar";
             
            this.aceVeritabaniAyarlari.Name = "aceVeritabaniAyarlari";
            this.aceVeritabaniAyarlari.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceVeritabaniAyarlari.Text = "Veritabanı Ayarları";
             
            this.aceEmailAyarlari.Name = "aceEmailAyarlari";
            this.aceEmailAyarlari.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceEmailAyarlari.Text = "Email Ayarları";
            
            // aceWhatsAppAyarlari
            this.aceWhatsAppAyarlari.Name = "aceWhatsAppAyarlari";
            this.aceWhatsAppAyarlari.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceWhatsAppAyarlari.Text = "WhatsApp Ayarları";
             
            this.aceNumaratorAyarlari.Name = "aceNumaratorAyarlari";
            this.aceNumaratorAyarlari.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceNumaratorAyarlari.Text = "Numaratör Ayarları";

            this.aceFormTasarimi.Name = "aceFormTasarimi";
            this.aceFormTasarimi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceFormTasarimi.Text = "Form Tasarımı";
            
            this.aceRafEtiketleri.Name = "aceRafEtiketleri";
            this.aceRafEtiketleri.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceRafEtiketleri.Text = "Raf Etiketleri";

            this.aceSablonYoneticisi.Name = "aceSablonYoneticisi";
            this.aceSablonYoneticisi.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceSablonYoneticisi.Text = "Şablon Yöneticisi";

            this.aceSirketDegistir.Name = "aceSirketDegistir";
            this.aceSirketDegistir.Style = DevExpress.XtraBars.Navigation.ElementStyle.Item;
            this.aceSirketDegistir.Text = "Şirket Değiştir";

            // 
            // txtMenuSearch
            // 
            this.txtMenuSearch.Dock = DockStyle.Top;
            this.txtMenuSearch.Location = new Point(0, 0);
            this.txtMenuSearch.Name = "txtMenuSearch";
            this.txtMenuSearch.Properties.NullValuePrompt = "Menüde ara...";
            this.txtMenuSearch.Properties.ShowClearButton = false;
            this.txtMenuSearch.Size = new Size(240, 20);
            this.txtMenuSearch.TabIndex = 1;
            // 
            // pnlShortcuts
            // 
            this.pnlShortcuts.AutoSize = true;
            this.pnlShortcuts.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pnlShortcuts.BackColor = Color.FromArgb(224, 224, 224);
            this.pnlShortcuts.Dock = DockStyle.Top; 
            this.pnlShortcuts.Location = new Point(240, 0); 
            this.pnlShortcuts.MinimumSize = new Size(0, 36);
            this.pnlShortcuts.Name = "pnlShortcuts";
            this.pnlShortcuts.Padding = new Padding(4);
            this.pnlShortcuts.Size = new Size(1181, 36);
            this.pnlShortcuts.TabIndex = 2;
            // 
            // ctxMenuAccordion
            // 
            this.ctxMenuAccordion.Items.AddRange(new ToolStripItem[] {
            this.tsmiAddShortcut,
            this.tsmiRemoveShortcut});
            this.ctxMenuAccordion.Name = "ctxMenuAccordion";
            this.ctxMenuAccordion.Size = new Size(165, 48);
            // 
            // tsmiAddShortcut
            // 
            this.tsmiAddShortcut.Name = "tsmiAddShortcut";
            this.tsmiAddShortcut.Size = new Size(164, 22);
            this.tsmiAddShortcut.Text = "Kısayola Ekle";
            // 
            // tsmiRemoveShortcut
            // 
            this.tsmiRemoveShortcut.Name = "tsmiRemoveShortcut";
            this.tsmiRemoveShortcut.Size = new Size(164, 22);
            this.tsmiRemoveShortcut.Text = "Kısayoldan Kaldır";
            // 
            // panelStatusBar
            // 
            this.panelStatusBar.Controls.Add(this.lnkWebsite);
            this.panelStatusBar.Controls.Add(this.lblStatusCompany);
            this.panelStatusBar.Controls.Add(this.lblStatusUser);
            this.panelStatusBar.Controls.Add(this.lblStatusDatabase);
            this.panelStatusBar.Dock = DockStyle.Bottom;
            this.panelStatusBar.Location = new Point(0, 672);
            this.panelStatusBar.Name = "panelStatusBar";
            this.panelStatusBar.Size = new Size(1421, 27);
            this.panelStatusBar.TabIndex = 4;
            // 
            // lblStatusCompany
            // 
            this.lblStatusCompany.Appearance.Font = new Font("Tahoma", 9F);
            this.lblStatusCompany.Appearance.Options.UseFont = true;
            this.lblStatusCompany.AutoSizeMode = LabelAutoSizeMode.None;
            this.lblStatusCompany.Dock = DockStyle.Left;
            this.lblStatusCompany.Location = new Point(652, 2);
            this.lblStatusCompany.Name = "lblStatusCompany";
            this.lblStatusCompany.Padding = new Padding(5, 0, 10, 0);
            this.lblStatusCompany.Size = new Size(300, 23);
            this.lblStatusCompany.TabIndex = 0;
            this.lblStatusCompany.Text = "Şirket: -";
            this.lblStatusCompany.Visible = false;
            // 
            // lblStatusUser
            // 
            this.lblStatusUser.Appearance.Font = new Font("Tahoma", 9F);
            this.lblStatusUser.Appearance.Options.UseFont = true;
            this.lblStatusUser.AutoSizeMode = LabelAutoSizeMode.None;
            this.lblStatusUser.Dock = DockStyle.Left;
            this.lblStatusUser.Location = new Point(402, 2);
            this.lblStatusUser.Name = "lblStatusUser";
            this.lblStatusUser.Padding = new Padding(5, 0, 10, 0);
            this.lblStatusUser.Size = new Size(250, 23);
            this.lblStatusUser.TabIndex = 1;
            this.lblStatusUser.Text = "Kullanıcı: -";
            this.lblStatusUser.Visible = false;
            // 
            // lblStatusDatabase
            // 
            this.lblStatusDatabase.Appearance.Font = new Font("Tahoma", 9F, FontStyle.Bold);
            this.lblStatusDatabase.Appearance.Options.UseFont = true;
            this.lblStatusDatabase.AutoSizeMode = LabelAutoSizeMode.None;
            this.lblStatusDatabase.Dock = DockStyle.Left;
            this.lblStatusDatabase.Location = new Point(2, 2);
            this.lblStatusDatabase.Name = "lblStatusDatabase";
            this.lblStatusDatabase.Padding = new Padding(5, 0, 10, 0);
            this.lblStatusDatabase.Size = new Size(400, 23);
            this.lblStatusDatabase.TabIndex = 2;
            this.lblStatusDatabase.Text = "Veritabanı: -";
            // 
            // lnkWebsite
            // 
            this.lnkWebsite.Appearance.Font = new Font("Tahoma", 9F);
            this.lnkWebsite.Appearance.Options.UseFont = true;
            this.lnkWebsite.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.lnkWebsite.Dock = DockStyle.Right;
            this.lnkWebsite.Name = "lnkWebsite";
            this.lnkWebsite.Padding = new Padding(0, 0, 10, 0);
            this.lnkWebsite.Size = new Size(120, 23);
            this.lnkWebsite.TabIndex = 3;
            this.lnkWebsite.Text = "v" + Application.ProductVersion + "  |  www.erp-vendor.example";
            this.lnkWebsite.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.lnkWebsite_HyperlinkClick);
            // 
            // xtraTabbedMdiManager1
            // 
            this.xtraTabbedMdiManager1.AppearancePage.Header.BackColor = System.Drawing.SystemColors.Control;
            this.xtraTabbedMdiManager1.AppearancePage.Header.Font = new Font("Tahoma", 10F);
            this.xtraTabbedMdiManager1.AppearancePage.Header.Options.UseBackColor = true;
            this.xtraTabbedMdiManager1.AppearancePage.Header.Options.UseFont = true;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.ForeColor = System.Drawing.Color.White;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.Options.UseBackColor = true;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.Options.UseBorderColor = true;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.Options.UseFont = true;
            this.xtraTabbedMdiManager1.AppearancePage.HeaderActive.Options.UseForeColor = true;
            this.xtraTabbedMdiManager1.ClosePageButtonShowMode = DevExpress.XtraTab.ClosePageButtonShowMode.InActiveTabPageHeader;
            this.xtraTabbedMdiManager1.MdiParent = this;
            this.xtraTabbedMdiManager1.TabPageWidth = 200;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1421, 699);
            this.Controls.Add(this.pnlShortcuts); 
            this.Controls.Add(this.pnlSideBar); 
            this.Controls.Add(this.panelStatusBar);
            this.Icon = Properties.Resources.AppIcon;
            this.IsMdiContainer = true;
            this.Name = "MainForm";
            this.Text = "WelroRex";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.MainForm_Load);
            this.pnlSideBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.accordionControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtMenuSearch.Properties)).EndInit();
            this.ctxMenuAccordion.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelStatusBar)).EndInit();
            this.panelStatusBar.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabbedMdiManager1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
