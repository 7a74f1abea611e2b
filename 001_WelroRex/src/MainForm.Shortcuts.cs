/*
 * Controls which entries in the main navigation accordion are shown, and keeps a per-user bar of
 * shortcut buttons to accordion items. AddDynamicPermissions fills _menuPermissionMap with
 * element-to-permission pairs. ApplyAuthorization then shows each mapped element only when both
 * the authorization profile and the license module check allow it, and hides any group left empty.
 * Shortcuts are kept as a list of element names in a JSON file next to the executable.
 * LoadShortcuts reads that file, and each add or remove writes the list back and rebuilds the
 * button panel. Buttons reach their target through the element stored in their Tag and pass it to
 * HandleElementAction, as ordinary accordion clicks do.
 */
using DevExpress.XtraBars;
using DevExpress.XtraBars.Navigation;
using DevExpress.XtraEditors;
using WelroRex.Licensing;
using WelroRex.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WelroRex
{
    public partial class MainForm : XtraForm
    {
        /// <summary>
        /// Registers permission requirements for menu elements. Each null check skips an element
        /// that is absent, so it never becomes a key. The indexer overwrites an earlier entry for
        /// the same element instead of throwing. Several elements share one permission (every
        /// report screen maps to Reports), so one right shows or hides them all together.
        /// </summary>
        private void AddDynamicPermissions()
        {
            if (_aceCariFisListesi != null) _menuPermissionMap[_aceCariFisListesi] = AppPermission.CurrentAccountSlips;
            if (_aceBankaFisListesi != null) _menuPermissionMap[_aceBankaFisListesi] = AppPermission.BankSlips;
            if (_aceKasaFisListesi != null) _menuPermissionMap[_aceKasaFisListesi] = AppPermission.KasaSlips;
            if (_aceKullaniciYonetimi != null) _menuPermissionMap[_aceKullaniciYonetimi] = AppPermission.UserManagement;
            if (_aceSubeListesi != null) _menuPermissionMap[_aceSubeListesi] = AppPermission.Branches;
            if (_aceIslemGecmisi != null) _menuPermissionMap[_aceIslemGecmisi] = AppPermission.AuditLog;
            if (_aceStokUyarilari != null) _menuPermissionMap[_aceStokUyarilari] = AppPermission.Products;
            if (_aceStokDevirHizi != null) _menuPermissionMap[_aceStokDevirHizi] = AppPermission.Products;
            if (_aceVaryantSablonlari != null) _menuPermissionMap[_aceVaryantSablonlari] = AppPermission.Products;
            if (_aceCariEkstre != null) _menuPermissionMap[_aceCariEkstre] = AppPermission.Reports;
            if (_aceBakiyeYaslandirma != null) _menuPermissionMap[_aceBakiyeYaslandirma] = AppPermission.Reports;
            if (_aceStokDurum != null) _menuPermissionMap[_aceStokDurum] = AppPermission.Reports;
            if (_aceSatisAnalizi != null) _menuPermissionMap[_aceSatisAnalizi] = AppPermission.Reports;
            if (_aceKdvRaporu != null) _menuPermissionMap[_aceKdvRaporu] = AppPermission.Reports;
            if (_aceRaporTanimlari != null) _menuPermissionMap[_aceRaporTanimlari] = AppPermission.Reports;
            if (_aceKasaRaporu != null) _menuPermissionMap[_aceKasaRaporu] = AppPermission.Reports;
            if (_aceBankaRaporu != null) _menuPermissionMap[_aceBankaRaporu] = AppPermission.Reports;
            if (_aceCekVade != null) _menuPermissionMap[_aceCekVade] = AppPermission.Reports;
            if (_aceAlacakBorc != null) _menuPermissionMap[_aceAlacakBorc] = AppPermission.Reports;
            if (_aceStokHareket != null) _menuPermissionMap[_aceStokHareket] = AppPermission.Reports;
            if (_aceLokasyonStok != null) _menuPermissionMap[_aceLokasyonStok] = AppPermission.Reports;
            if (_aceAlisAnalizi != null) _menuPermissionMap[_aceAlisAnalizi] = AppPermission.Reports;
            if (_aceKarZarar != null) _menuPermissionMap[_aceKarZarar] = AppPermission.Reports;
            if (_aceKarlilikAnalizi != null) _menuPermissionMap[_aceKarlilikAnalizi] = AppPermission.Reports;
            if (_aceOnayKurallari != null) _menuPermissionMap[_aceOnayKurallari] = AppPermission.ApprovalWorkflow;
            if (_aceOnayBekleyenler != null) _menuPermissionMap[_aceOnayBekleyenler] = AppPermission.ApprovalWorkflow;
            if (_aceBildirimKurallari != null) _menuPermissionMap[_aceBildirimKurallari] = AppPermission.Notifications;
            if (_aceBildirimMerkezi != null) _menuPermissionMap[_aceBildirimMerkezi] = AppPermission.Notifications;
            if (_aceEmanetListesi != null) _menuPermissionMap[_aceEmanetListesi] = AppPermission.Emanet;
            if (_aceDepoLokasyonlari != null) _menuPermissionMap[_aceDepoLokasyonlari] = AppPermission.WarehouseLocations;
            if (_aceTransferEmirleri != null) _menuPermissionMap[_aceTransferEmirleri] = AppPermission.TransferOrders;
            if (_aceToplamaEmirleri != null) _menuPermissionMap[_aceToplamaEmirleri] = AppPermission.PickingOrders;
            if (_aceYerlestirmeEmirleri != null) _menuPermissionMap[_aceYerlestirmeEmirleri] = AppPermission.PutAwayOrders;
            if (_aceDepoAyarlari != null) _menuPermissionMap[_aceDepoAyarlari] = AppPermission.Warehouses;
            if (_aceTemsilciListesi != null) _menuPermissionMap[_aceTemsilciListesi] = AppPermission.Representatives;
            if (_aceFiyatListeleri != null) _menuPermissionMap[_aceFiyatListeleri] = AppPermission.PriceLists;
            if (_aceBirimListesi != null) _menuPermissionMap[_aceBirimListesi] = AppPermission.Units;
            if (_aceKategoriListesi != null) _menuPermissionMap[_aceKategoriListesi] = AppPermission.Categories;
            if (_aceHesapPlani != null) _menuPermissionMap[_aceHesapPlani] = AppPermission.ChartOfAccounts;
            if (_aceMuhasebeFisListesi != null) _menuPermissionMap[_aceMuhasebeFisListesi] = AppPermission.JournalEntries;
            if (_aceYeniMuhasebeFisi != null) _menuPermissionMap[_aceYeniMuhasebeFisi] = AppPermission.JournalEntries;
            if (_aceMizan != null) _menuPermissionMap[_aceMizan] = AppPermission.AccountingReports;
            if (_aceHesapEkstre != null) _menuPermissionMap[_aceHesapEkstre] = AppPermission.AccountingReports;
            if (_aceBilanco != null) _menuPermissionMap[_aceBilanco] = AppPermission.AccountingReports;
            if (_aceGelirTablosu != null) _menuPermissionMap[_aceGelirTablosu] = AppPermission.AccountingReports;
        }

        /// <summary>
        /// If either the profile or the map is null, nothing changes and every element keeps its
        /// current visibility. Elements that are not in the map are never touched here.
        /// </summary>
        private void ApplyAuthorization()
        {
            if (_authorizationProfile == null || _menuPermissionMap == null) return;

            foreach (var kvp in _menuPermissionMap)
            {
                bool hasPerm = _authorizationProfile.HasPermission(kvp.Value);
                bool moduleAllowed = LicenseModuleMap.IsModuleAllowed(kvp.Value);
                // Visibility is the AND of both checks, so having the permission is not enough
                // when the license module is not allowed. It is also set back to true when
                // allowed, so running this again after a rights change shows the new state.
                kvp.Key.Visible = hasPerm && moduleAllowed;
            }
            // This runs after every mapped item is set, because group visibility is computed from
            // the final visibility of its children.
            HideEmptyGroups(accordionControl1.Elements);
        }

        /// <summary>
        /// Recursing before evaluating a group resolves nested groups first. A group whose only
        /// child is a hidden subgroup is therefore hidden too. A group with no children becomes
        /// hidden, because Any on an empty collection is false. Non-group items are left as they
        /// are.
        /// </summary>
        private void HideEmptyGroups(AccordionControlElementCollection elements)
        {
            foreach (AccordionControlElement element in elements)
            {
                if (element.Style == ElementStyle.Group)
                {
                    HideEmptyGroups(element.Elements);
                    element.Visible = element.Elements.Cast<AccordionControlElement>().Any(e => e.Visible);
                }
            }
        }

        private string GetShortcutsFilePath()
        {
            string dir = Path.GetDirectoryName(Application.ExecutablePath);
            // Invalid file-name characters are removed by splitting on them and joining the
            // pieces, so "a/b" becomes "ab". A null or empty login uses "default". Two logins that
            // differ only in invalid characters share one file.
            string safeUser = string.IsNullOrEmpty(ActiveUserLogin) ? "default" : string.Concat(ActiveUserLogin.Split(Path.GetInvalidFileNameChars()));
            return Path.Combine(dir, "shortcuts_" + safeUser + ".json");
        }

        /// <summary>
        /// If the file does not exist, _shortcutElementNames keeps its previous value. A JSON
        /// literal null gives an empty list. Any read or parse failure also resets the list to
        /// empty. The panel is rebuilt in every case.
        /// </summary>
        private void LoadShortcuts()
        {
            try
            {
                string path = GetShortcutsFilePath();
                if (File.Exists(path))
                {
                    string json = File.ReadAllText(path);
                    _shortcutElementNames = JsonConvert.DeserializeObject<List<string>>(json) ?? new List<string>();
                }
            }
            catch
            {
                _shortcutElementNames = new List<string>();
            }
            RebuildShortcutPanel();
        }

        /// <summary>
        /// Writes the whole list, replacing the file. A failure, such as an unwritable executable
        /// directory, is swallowed, so the change lasts only for the current session.
        /// </summary>
        private void SaveShortcuts()
        {
            try
            {
                string path = GetShortcutsFilePath();
                string json = JsonConvert.SerializeObject(_shortcutElementNames);
                File.WriteAllText(path, json);
            }
            catch
            {
                // Ignore save errors
            }
        }

        /// <summary>
        /// Rebuilds all buttons from scratch, in list order. A stored name with no matching
        /// accordion element gets no button but stays in the list, so it is written back on the
        /// next save.
        /// </summary>
        private void RebuildShortcutPanel()
        {
            pnlShortcuts.Controls.Clear();
            if (_shortcutElementNames == null || _shortcutElementNames.Count == 0) return;

            foreach (var name in _shortcutElementNames)
            {
                var element = FindElementByName(accordionControl1.Elements, name);
                if (element != null)
                {
                    SimpleButton btn = new SimpleButton();
                    btn.Text = element.Text;
                    // The Tag holds the element so the click and right-click handlers can act on
                    // it without searching the tree again.
                    btn.Tag = element;
                    btn.Height = 28;
                    // The width is an estimate of 8 px per character plus 30 px of padding, with a
                    // minimum of 80. A 5-character caption gives 70, which is raised to 80, and a
                    // 12-character caption gives 126.
                    btn.Width = Math.Max(btn.Text.Length * 8 + 30, 80);
                    btn.ImageOptions.SvgImage = element.ImageOptions.SvgImage;
                    btn.ImageOptions.SvgImageSize = new Size(16, 16);
                    btn.Click += ShortcutButton_Click;
                    btn.MouseUp += ShortcutButton_MouseUp;
                    pnlShortcuts.Controls.Add(btn);
                }
            }
        }

        /// <summary>
        /// Depth-first search by Name that returns the first match in tree order, so a duplicated
        /// name resolves to the earlier element. A group can itself match, because it is tested
        /// before its children. Returns null when nothing matches.
        /// </summary>
        private AccordionControlElement FindElementByName(AccordionControlElementCollection elements, string name)
        {
            foreach (AccordionControlElement e in elements)
            {
                if (e.Name == name) return e;
                if (e.Style == ElementStyle.Group && e.Elements.Count > 0)
                {
                    var found = FindElementByName(e.Elements, name);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private void ShortcutButton_Click(object sender, EventArgs e)
        {
            var btn = sender as SimpleButton;
            if (btn?.Tag is AccordionControlElement element)
            {
                HandleElementAction(element);
            }
        }

        private void ShortcutButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Only a right-button release opens the menu; left clicks are handled by
            // ShortcutButton_Click.
            if (e.Button != MouseButtons.Right) return;

            var btnSender = sender as SimpleButton;
            if (btnSender?.Tag is AccordionControlElement element2)
            {
                // A new single-item context menu is built on each right-click, bound to this
                // button's element.
                ToolStripMenuItem removeItem = new ToolStripMenuItem("Kısayoldan Kaldır");
                removeItem.Click += (s2, e2) =>
                {
                    // Remove returns false if the name is already gone, for example after removal
                    // through another path, and then the file is not rewritten.
                    if (_shortcutElementNames.Remove(element2.Name))
                    {
                        SaveShortcuts();
                        RebuildShortcutPanel();
                    }
                };
                
                var cms = new ContextMenuStrip();
                cms.Items.Add(removeItem);
                cms.Show(btnSender, e.Location);
            }
        }

        /// <summary>
        /// Resolves which accordion element lies under the point. ItemInfo is read by reflection by
        /// name; if it is absent or null, no element is found and no menu appears.
        /// </summary>
        private void OnAccordionRightClick(Point pt)
        {
            AccordionControlHitInfo hitInfo = accordionControl1.CalcHitInfo(pt);
            if (hitInfo == null) return;

            AccordionControlElement element = null;
            object info = hitInfo.GetType().GetProperty("ItemInfo")?.GetValue(hitInfo);
            if (info != null)
            {
                // The element's holder is found by scanning every instance property, public and
                // non-public, and taking the first value that is an AccordionControlElement.
                // Getters that throw are skipped.
                var props = info.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (var pInfo in props)
                {
                    try
                    {
                        var val = pInfo.GetValue(info);
                        if (val is AccordionControlElement aceVal) { element = aceVal; break; }
                    }
                    catch { }
                }
                if (element == null)
                {
                    // Fields are scanned in the same way only when no property yielded an element.
                    var fields = info.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    foreach (var fInfo in fields)
                    {
                        try
                        {
                            var val = fInfo.GetValue(info);
                            if (val is AccordionControlElement aceVal) { element = aceVal; break; }
                        }
                        catch { }
                    }
                }
            }

            // Only Item-style elements get the menu; groups and empty hits are ignored.
            if (element == null || element.Style != ElementStyle.Item) return;

            // Stored because the menu item handlers run later and need to know which element was
            // right-clicked.
            _rightClickedElement = element;

            bool isShortcut = _shortcutElementNames.Contains(_rightClickedElement.Name);
            // Only the action that applies is shown: add when the item is not a shortcut, remove
            // when it already is.
            tsmiAddShortcut.Visible = !isShortcut;
            tsmiRemoveShortcut.Visible = isShortcut;

            ctxMenuAccordion.Show(accordionControl1, pt);
        }

        private void TsmiAddShortcut_Click(object sender, EventArgs e)
        {
            if (_rightClickedElement == null) return;
            // The Contains check keeps duplicate names out of the list even if the menu state is
            // stale.
            if (!_shortcutElementNames.Contains(_rightClickedElement.Name))
            {
                _shortcutElementNames.Add(_rightClickedElement.Name);
                SaveShortcuts();
                RebuildShortcutPanel();
            }
        }

        private void TsmiRemoveShortcut_Click(object sender, EventArgs e)
        {
            if (_rightClickedElement == null) return;
            if (_shortcutElementNames.Remove(_rightClickedElement.Name))
            {
                SaveShortcuts();
                RebuildShortcutPanel();
            }
        }

        private void AccordionControl1_ElementClick(object sender, DevExpress.XtraBars.Navigation.ElementClickEventArgs e)
        {
            // The flag swallows exactly one click and then clears itself. It is set elsewhere in
            // the form.
            if (_suppressNextClick)
            {
                _suppressNextClick = false;
                return;
            }

            // Clicks on groups only expand or collapse them; only Item-style elements trigger an
            // action.
            if (e.Element == null || e.Element.Style != DevExpress.XtraBars.Navigation.ElementStyle.Item)
                return;

            HandleElementAction(e.Element);
        }
    }
}
