/*
 * Filters the main form's accordion menu by search text, hides entries that the current
 * authorization profile or license does not allow, and assigns SVG icons to menu groups and items.
 * ApplyMenuFilter first runs FilterGroup over every top-level element to set visibility from the
 * text match. Only when both _authorizationProfile and _menuPermissionMap are set does it then
 * hide mapped elements whose key fails either check, and pass the tree to HideEmptyGroups.
 * AssignMenuIcons calls MenuIcons.EnsureLoaded before any icon lookup, then sends each group
 * through SetGroupIcon and each leaf through SetItemIcon, which differ only in colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraBars.Navigation;
using WelroRex.Helpers;
using WelroRex.Licensing;
using WelroRex.Security;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        // ── Helpers ──

        /// <summary>Apply filter text to the accordion menu tree. Empty string restores all items.</summary>
        private void ApplyMenuFilter(string filterText)
        {
            // Null and empty text both count as "no filter", so FilterGroup makes every leaf
            // visible again; any non-empty text, even a single space, is matched as a substring.
            bool hasFilter = !string.IsNullOrEmpty(filterText);

            // FilterGroup's return value is ignored here because it already sets each group's own
            // Visible flag.
            foreach (AccordionControlElement group in accordionControl1.Elements)
            {
                FilterGroup(group, filterText, hasFilter);
            }

            // Permission + license filtering
            if (_authorizationProfile != null && _menuPermissionMap != null)
            {
                // The permission pass always runs after the text pass, because FilterGroup
                // rebuilds visibility from scratch on every call. Without this pass, clearing the
                // search box would reveal items the user may not open.
                foreach (var kvp in _menuPermissionMap)
                {
                    var element = kvp.Key;
                    // Elements hidden by the text filter are skipped. This loop only ever sets
                    // Visible to false, so it cannot undo a search result.
                    if (!element.Visible) continue; // already hidden by search filter

                    // The same key is checked for both permission and license. For example,
                    // permitted but not licensed gives hidden, and licensed but not permitted also
                    // gives hidden.
                    bool permitted = _authorizationProfile.HasPermission(kvp.Value);
                    bool licenseAllowed = LicenseModuleMap.IsModuleAllowed(kvp.Value);
                    if (!permitted || !licenseAllowed)
                        element.Visible = false;
                }

                // Hide group headers that have no visible children
                HideEmptyGroups(accordionControl1.Elements);
            }
        }

        /// <summary>Recursively filter a group element. Returns true if any child is visible.</summary>
        private bool FilterGroup(AccordionControlElement group, string filterText, bool hasFilter)
        {
            // An element styled as Item is treated as a leaf. Its visibility depends only on its
            // own text, and any children under it are not visited.
            if (group.Style == ElementStyle.Item)
            {
                // With no filter every leaf is shown, which is how an empty search restores the
                // full menu before the permission pass trims it again.
                if (!hasFilter)
                {
                    group.Visible = true;
                    return true;
                }
                // This is a case-insensitive ordinal substring test, so "fat" matches "Faturalar".
                // A leaf with null Text is hidden whenever a filter is active.
                bool match = group.Text != null && group.Text.IndexOf(filterText, StringComparison.OrdinalIgnoreCase) >= 0;
                group.Visible = match;
                return match;
            }

            // The loop has no early break, so every child is updated even after a visible one has
            // been found. A group becomes visible if at least one descendant leaf is visible.
            bool anyVisible = false;
            foreach (AccordionControlElement child in group.Elements)
            {
                if (FilterGroup(child, filterText, hasFilter))
                    anyVisible = true;
            }
            // A group with no children ends up hidden even when no filter is active.
            group.Visible = anyVisible;
            // Groups are auto-expanded only while filtering, so the matches are shown. Clearing
            // the filter leaves their expanded state as it was.
            if (hasFilter && anyVisible)
                group.Expanded = true;
            return anyVisible;
        }

        /// <summary>AccordionControl'a DevExpress SVG ikonları ata.</summary>
        private void AssignMenuIcons()
        {
            // The icon set must be loaded before the GetColored calls in SetGroupIcon and
            // SetItemIcon below.
            MenuIcons.EnsureLoaded();

            // ── Root ──
            SetItemIcon(_aceDashboard, "Home");

            // ── Gruplar ──
            SetGroupIcon(grpUrunHizmet, "Package");
            // Several icon names are shared, for example "FileText" for two groups. Icons are
            // looked up by name only, so duplicates are allowed.
            SetGroupIcon(grpCariYonetimi, "Users");
            SetGroupIcon(grpSatisFatura, "ShoppingCart");
            SetGroupIcon(grpFaturaYonetimi, "FileText");
            SetGroupIcon(grpFinans, "Landmark");
            SetGroupIcon(grpMuhasebeEntegrasyon, "BookOpen");
            SetGroupIcon(grpTanimlar, "List");
            SetGroupIcon(grpAyarlar, "Settings");
            SetGroupIcon(_grpPerakende, "Store");
            SetGroupIcon(grpStokIslemleri, "ArrowDownUp");
            SetGroupIcon(grpCariFisler, "FileText");
            SetGroupIcon(_grpSatisRaporlari, "BarChart");
            SetGroupIcon(_grpFaturaRaporlari, "BarChart3");
            SetGroupIcon(_grpYonetim, "ShieldCheck");
            SetGroupIcon(_grpBildirimler, "Bell");
            SetGroupIcon(_grpWelroRex, "Layers");

            // ── Ürünler & Hizmetler ──
            SetItemIcon(aceUrunler, "Box");
            SetItemIcon(aceHizmetler, "Wrench");

            // ── Stok İşlemleri ──
            SetItemIcon(aceSayimFisi, "ClipboardCheck");
            SetItemIcon(aceDepoListesi, "Warehouse");
            SetItemIcon(_aceDepoLokasyonlari, "MapPin");
            SetItemIcon(aceStokSayimEksigi, "TrendingDown");
            SetItemIcon(aceStokSayimFazlasi, "TrendingUp");
            SetItemIcon(aceStokFire, "Flame");
            SetItemIcon(aceStokUretimGiris, "Factory");
            SetItemIcon(aceStokDepoAktarim, "Truck");
            SetItemIcon(_aceStokUyarilari, "AlertTriangle");
            SetItemIcon(_aceStokDevirHizi, "Gauge");
            SetItemIcon(_aceStokMaliyetlendirme, "Layers");
            SetItemIcon(_aceVaryantSablonlari, "LayoutTemplate");

            // ── Cari Fişler ──
            SetItemIcon(_aceCariFisListesi, "FileText");
            SetItemIcon(aceCariHesapListesi, "Users");
            SetItemIcon(aceBorcDekontu, "ArrowDownToLine");
            SetItemIcon(aceAlacakDekontu, "ArrowUpFromLine");
            SetItemIcon(aceVirmanFisi, "ArrowLeftRight");
            SetItemIcon(aceGiderMakbuzu, "CircleMinus");
            SetItemIcon(aceGelirMakbuzu, "CirclePlus");

            // ── Satış & Fatura ──
            SetItemIcon(aceKasaSatis, "Monitor");
            SetItemIcon(aceRafEtiketleri, "Tag");

            // ── Fatura Yönetimi ──
            SetItemIcon(aceTeklifListesi, "FileSearch");
            SetItemIcon(aceSiparisListesi, "ClipboardList");
            SetItemIcon(aceIrsaliyeListesi, "Truck");
            SetItemIcon(aceSatisFaturalariListesi, "Tag");
            SetItemIcon(aceAlisFaturalariListesi, "ShoppingBag");

            // ── Finans ──
            SetItemIcon(aceCekListesi, "BadgeDollarSign");
            SetItemIcon(aceBankaListesi, "Landmark");
            SetItemIcon(_aceBankaFisListesi, "Receipt");
            SetItemIcon(aceKasaListesi, "Wallet");
            SetItemIcon(_aceKasaFisListesi, "Receipt");
            SetItemIcon(aceHesaplarArasiAktarim, "ArrowLeftRight");
            SetItemIcon(_aceDovizKurlari, "TrendingUp");
            SetItemIcon(aceEvrakIzleme, "Eye");

            // ── Muhasebe & Entegrasyon ──
            SetItemIcon(_aceHesapPlani, "ListTree");
            SetItemIcon(_aceMuhasebeFisListesi, "Table");
            SetItemIcon(_aceYeniMuhasebeFisi, "FilePlus");
            SetItemIcon(_aceMizan, "Scale");
            SetItemIcon(_aceHesapEkstre, "FileBarChart");
            SetItemIcon(_aceBilanco, "PieChart");
            SetItemIcon(_aceGelirTablosu, "TrendingUp");
            SetItemIcon(_aceMaliYilListesi, "CalendarDays");
            SetItemIcon(_aceYilSonuKapanis, "Lock");

            // ── Tanımlar ──
            SetItemIcon(aceFirmaListesi, "Building2");
            SetItemIcon(aceGenelFiyatListesi, "DollarSign");
            SetItemIcon(aceUrunFiyatListesi, "Tags");
            SetItemIcon(aceManuelTeklif, "FileEdit");
            SetItemIcon(_aceFiyatListeleri, "ListOrdered");
            SetItemIcon(_aceBirimListesi, "Ruler");
            SetItemIcon(_aceKategoriListesi, "FolderTree");

            // ── Ayarlar ──
            SetItemIcon(aceVeritabaniAyarlari, "Database");
            SetItemIcon(aceEmailAyarlari, "Mail");
            SetItemIcon(aceWhatsAppAyarlari, "MessageCircle");
            SetItemIcon(aceNumaratorAyarlari, "Hash");
            SetItemIcon(aceFormTasarimi, "LayoutTemplate");
            SetItemIcon(aceSablonYoneticisi, "FolderOpen");
            SetItemIcon(_aceSirketKartlari, "Settings");
            SetItemIcon(_aceSubeListesi, "MapPin");
            SetItemIcon(_aceIslemGecmisi, "History");
            SetItemIcon(_aceEBelgeAyarlari, "FileCheck");
            SetItemIcon(aceSirketDegistir, "RefreshCw");

            // ── Yönetim & Bildirimler ──
            SetItemIcon(_aceKullaniciYonetimi, "ShieldCheck");
            SetItemIcon(_aceOnayKurallari, "ListChecks");
            SetItemIcon(_aceOnayBekleyenler, "ClipboardCheck");
            SetItemIcon(_aceBildirimKurallari, "BellRing");
            SetItemIcon(_aceBildirimMerkezi, "Bell");
            SetItemIcon(_aceVeritabaniYedekleme, "HardDriveDownload");

            // ── WelroRex ──
            SetItemIcon(_aceApiServisi, "Activity");
            SetItemIcon(_aceLisansBilgileri, "KeyRound");
            SetItemIcon(_aceGuncellemeKontrol, "Download");
            SetItemIcon(_aceGeriBildirim, "MessageCircle");
            SetItemIcon(_aceEmanetListesi, "PackageCheck");

            // ── CRM ──
            SetGroupIcon(_grpCRM, "UserCheck");
            SetItemIcon(_aceTemsilciListesi, "Users");

            // ── Raporlar ──
            SetGroupIcon(_grpRaporlar, "BarChart3");
            SetItemIcon(_aceCariEkstre, "FileSpreadsheet");
            SetItemIcon(_aceBakiyeYaslandirma, "Calendar");
            SetItemIcon(_aceStokDurum, "Package");
            SetItemIcon(_aceLokasyonStok, "MapPin");
            SetItemIcon(_aceSatisAnalizi, "BarChart");
            SetItemIcon(_aceKdvRaporu, "Percent");
            SetItemIcon(_aceKasaRaporu, "Wallet");
            SetItemIcon(_aceBankaRaporu, "Landmark");
            SetItemIcon(_aceCekVade, "Clock");
            SetItemIcon(_aceAlacakBorc, "Scale");
            SetItemIcon(_aceStokHareket, "Activity");
            SetItemIcon(_aceAlisAnalizi, "PieChart");
            SetItemIcon(_aceKarZarar, "Calculator");
            SetItemIcon(_aceKarlilikAnalizi, "TrendingUp");
            SetItemIcon(_aceRaporTanimlari, "FileEdit");
        }

        /// <summary>Ana grup element'ine SVG ikon ata (font-independent çizgi ikon).</summary>
        private void SetGroupIcon(AccordionControlElement element, string iconName)
        {
            // A null element is skipped without error. If GetColored returns null, the element
            // keeps whatever image it already had.
            if (element == null) return;
            // Group headers are drawn in dark grey (#333333), while items use blue in SetItemIcon.
            // This colour is the only difference between the two methods.
            var svgImage = MenuIcons.GetColored(iconName, "#333333");
            if (svgImage == null) return;
            element.ImageOptions.SvgImage = svgImage;
            // Both group and item icons are forced to 20×20, whatever the source SVG's own size.
            element.ImageOptions.SvgImageSize = new Size(20, 20);
        }

        /// <summary>Alt menü item element'ine SVG ikon ata (font-independent çizgi ikon).</summary>
        private void SetItemIcon(AccordionControlElement element, string iconName)
        {
            // This has the same null guards as SetGroupIcon, so an item the form did not create,
            // or an unknown icon name, leaves the menu unchanged.
            if (element == null) return;
            // Leaf items are tinted #1976D2 blue to tell them apart from the grey group headers.
            var svgImage = MenuIcons.GetColored(iconName, "#1976D2");
            if (svgImage == null) return;
            element.ImageOptions.SvgImage = svgImage;
            element.ImageOptions.SvgImageSize = new Size(20, 20);
        }
    }
}
