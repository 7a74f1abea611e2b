/*
 * Puts a dropdown of active representatives on a form and exposes the chosen representative's ID.
 * Each Initialize overload attaches the editor in a different way: inside a DevExpress layout
 * group, at computed coordinates on a panel, or by adopting an existing editor. Every overload
 * then loads the list, filtered by the active company in MainForm when one is set, and binds it.
 * LoadPrimaryRepresentativeForFirm reads a firm's representative links and pushes the result
 * through SelectedRepresentativeId. Call it only after an Initialize has set up the editor,
 * otherwise nothing is selected.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using WelroRex.Core.Entities;
using WelroRex.Data;

namespace WelroRex.Helpers
{
    public class RepresentativeLookupHelper
    {
        /// <summary>
        /// Whichever Initialize runs first creates or adopts this editor. Later layout or panel
        /// calls reuse it and only rebind the list.
        /// </summary>
        private DevExpress.XtraEditors.LookUpEdit _lookUpRepresentative;
        private DevExpress.XtraLayout.LayoutControlItem _layoutRepresentativeItem;
        private readonly string _connectionString;

        /// <summary>
        /// Returns null when there is no editor yet or when its EditValue is not a boxed int, for
        /// example after the user clears it.
        /// </summary>
        public int? SelectedRepresentativeId
        {
            get
            {
                if (_lookUpRepresentative?.EditValue is int id)
                    return id;
                return null;
            }
            set
            {
                // Before any Initialize call, assignments are silently ignored.
                if (_lookUpRepresentative != null)
                    _lookUpRepresentative.EditValue = value;
            }
        }

        public RepresentativeLookupHelper(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Layout kontrolü üzerinde LookUpEdit oluşturur ve ekler.
        /// </summary>
        public void Initialize(LayoutControl layoutControl, LayoutControlGroup layoutGroup, 
            LayoutControlItem insertAfterItem, InsertType insertType = InsertType.Right)
        {
            // Nothing is loaded or created unless both the layout control and the target group are
            // supplied.
            if (layoutControl == null || layoutGroup == null) return;

            // Veriyi yükle
            List<RepresentativeDisplayItem> repList;
            // Only representatives with a true Status are listed. Without an active company, every
            // company's representatives are included.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.representatives.Where(r => r.Status);
                if (MainForm.ActiveCompanyId.HasValue)
                    query = query.Where(r => r.CompanyId == MainForm.ActiveCompanyId.Value);

                // The query fetches only ID, Code and Name, then builds the display text in
                // memory. For example, Code "R01" with Name "North" gives "R01 - North", and a
                // blank Code gives just "North".
                repList = query.OrderBy(r => r.Name)
                    .Select(r => new { r.ID, r.Code, r.Name })
                    .ToList()
                    .Select(r => new RepresentativeDisplayItem 
                    { 
                        ID = r.ID, 
                        DisplayText = string.IsNullOrWhiteSpace(r.Code) ? r.Name : $"{r.Code} - {r.Name}"
                    }).ToList();
            }

            // LookUpEdit oluştur
            if (_lookUpRepresentative == null)
            {
                // This is created only once per helper instance, so repeated calls do not stack
                // duplicate editors on the layout.
                _lookUpRepresentative = new DevExpress.XtraEditors.LookUpEdit
                {
                    Name = "lookUpRepresentative"
                };
                _lookUpRepresentative.Properties.NullText = WelroRex.Localization.LanguageManager.T("Form.Representative.Representative");
                _lookUpRepresentative.Properties.ShowHeader = false;
                // With the text editor hidden, the user can only pick from the list and cannot
                // type free text.
                _lookUpRepresentative.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
                _lookUpRepresentative.Properties.ShowFooter = false;
                
                // Temizleme butonu ekle
                _lookUpRepresentative.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete));
                // The Delete button is wired to LookUpRepresentative_ButtonClick, which clears the
                // selection back to NullText.
                _lookUpRepresentative.ButtonClick += LookUpRepresentative_ButtonClick;
                
                // The editor must be in the layout control's Controls before the layout item below
                // hosts it.
                layoutControl.Controls.Add(_lookUpRepresentative);
            }

            // Layout Item oluştur
            if (_layoutRepresentativeItem == null)
            {
                // The label area is fixed at 68 by 13. Min and max heights are both 24, which pins
                // the row height, and a 0 max width leaves the width unconstrained from 250
                // upward. The item is added to the group once, placed relative to insertAfterItem
                // according to insertType.
                _layoutRepresentativeItem = new DevExpress.XtraLayout.LayoutControlItem
                {
                    Name = "layoutControlItemRepresentative",
                    Control = _lookUpRepresentative,
                    Text = WelroRex.Localization.LanguageManager.T("Form.Representative.Representative"),
                    TextSize = new Size(68, 13),
                    SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom,
                    MinSize = new Size(250, 24),
                MaxSize = new Size(0, 24)
                };

                // Insert at the specified position
                layoutGroup.AddItem(_layoutRepresentativeItem, insertAfterItem, insertType);
            }

            // Veriyi bağla
            _lookUpRepresentative.Properties.DataSource = repList;
            // These strings must match RepresentativeDisplayItem's property names. Using "ID" as
            // ValueMember makes EditValue an int, which is what the SelectedRepresentativeId
            // getter expects.
            _lookUpRepresentative.Properties.DisplayMember = "DisplayText";
            _lookUpRepresentative.Properties.ValueMember = "ID";
        }

        /// <summary>
        /// This responds only to the Delete button and nulls the sender's value. The sender is
        /// checked, so the handler works for whichever editor raised the event.
        /// </summary>
        private void LookUpRepresentative_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            if (e.Button.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)
            {
                var edit = sender as DevExpress.XtraEditors.LookUpEdit;
                if (edit != null)
                    edit.EditValue = null;
            }
        }

        /// <summary>
        /// Panel üzerinde etiket ve LookUpEdit oluşturur ve ekler.
        /// </summary>
        public void Initialize(PanelControl panel, Control anchorControl, int labelOffsetX = 20)
        {
            // Nothing happens unless both a panel and an anchor control are given, because the
            // anchor supplies the position.
            if (panel == null || anchorControl == null) return;

            // Veriyi yükle
            List<RepresentativeDisplayItem> repList;
            // This is the same active, company-filtered query as the layout overload.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.representatives.Where(r => r.Status);
                if (MainForm.ActiveCompanyId.HasValue)
                    query = query.Where(r => r.CompanyId == MainForm.ActiveCompanyId.Value);

                repList = query.OrderBy(r => r.Name)
                    .Select(r => new { r.ID, r.Code, r.Name })
                    .ToList()
                    .Select(r => new RepresentativeDisplayItem 
                    { 
                        ID = r.ID, 
                        DisplayText = string.IsNullOrWhiteSpace(r.Code) ? r.Name : $"{r.Code} - {r.Name}"
                    }).ToList();
            }

            // Label oluştur ve ekle
            if (_lookUpRepresentative == null)
            {
                // The label sits labelOffsetX to the right of the anchor and 3 pixels lower, to
                // align with the editor's text. With anchor Right of 300 and the default offset of
                // 20, its X is 320.
                var lblRepresentative = new DevExpress.XtraEditors.LabelControl
                {
                    Name = "lblRepresentative",
                    Text = WelroRex.Localization.LanguageManager.T("Form.Representative.Representative") + ":",
                    Location = new Point(anchorControl.Right + labelOffsetX, anchorControl.Top + 3)
                };
                panel.Controls.Add(lblRepresentative);

                // The editor starts 6 pixels after the label's right edge, on the anchor's top
                // line, at a fixed 200 by 20.
                _lookUpRepresentative = new DevExpress.XtraEditors.LookUpEdit
                {
                    Name = "lookUpRepresentative",
                    Location = new Point(lblRepresentative.Right + 6, anchorControl.Top),
                    Size = new Size(200, 20)
                };
                _lookUpRepresentative.Properties.NullText = WelroRex.Localization.LanguageManager.T("Form.Representative.Representative");
                _lookUpRepresentative.Properties.ShowHeader = false;
                _lookUpRepresentative.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
                _lookUpRepresentative.Properties.ShowFooter = false;
                
                // Temizleme butonu ekle
                _lookUpRepresentative.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete));
                _lookUpRepresentative.ButtonClick += LookUpRepresentative_ButtonClick;
                
                // The label and editor are added only on the first call. Later calls just refresh
                // the data source.
                panel.Controls.Add(_lookUpRepresentative);
            }

            // Veriyi bağla
            _lookUpRepresentative.Properties.DataSource = repList;
            _lookUpRepresentative.Properties.DisplayMember = "DisplayText";
            _lookUpRepresentative.Properties.ValueMember = "ID";
        }

        /// <summary>
        /// Mevcut bir LookUpEdit'i kullan (Designer ile oluşturulmuş).
        /// </summary>
        public void Initialize(DevExpress.XtraEditors.LookUpEdit existingLookUp)
        {
            // Nothing changes if no editor is passed, and any previously held editor stays in use.
            if (existingLookUp == null) return;

            // Any editor the helper held before is replaced, so SelectedRepresentativeId now reads
            // and writes this one.
            _lookUpRepresentative = existingLookUp;
            
            // Temizleme butonunu kontrol et ve ekle (Eski forms için otomatik)
            bool hasDeleteButton = false;
            // Scans the existing buttons so the Delete button is added only when it is missing,
            // which avoids duplicates.
            foreach (EditorButton b in _lookUpRepresentative.Properties.Buttons)
            {
                if (b.Kind == DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)
                {
                    hasDeleteButton = true;
                    break;
                }
            }
            
            if (!hasDeleteButton)
            {
                _lookUpRepresentative.Properties.Buttons.Add(new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete));
            }
            
            // Event subscription (tekrar eklememek için mevcut olanı sil, sonra ekle)
            _lookUpRepresentative.ButtonClick -= LookUpRepresentative_ButtonClick;
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // overload runs several times on the same editor.
            _lookUpRepresentative.ButtonClick += LookUpRepresentative_ButtonClick;

            List<RepresentativeDisplayItem> repList;
            // This is the same active, company-filtered query as the other overloads.
            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                var query = db.representatives.Where(r => r.Status);
                if (MainForm.ActiveCompanyId.HasValue)
                    query = query.Where(r => r.CompanyId == MainForm.ActiveCompanyId.Value);

                repList = query.OrderBy(r => r.Name)
                    .Select(r => new { r.ID, r.Code, r.Name })
                    .ToList()
                    .Select(r => new RepresentativeDisplayItem 
                    { 
                        ID = r.ID, 
                        DisplayText = string.IsNullOrWhiteSpace(r.Code) ? r.Name : $"{r.Code} - {r.Name}"
                    }).ToList();
            }

            _lookUpRepresentative.Properties.DataSource = repList;
            _lookUpRepresentative.Properties.DisplayMember = "DisplayText";
            _lookUpRepresentative.Properties.ValueMember = "ID";
        }

        /// <summary>
        /// Firma seçildiğinde ilgili firmanın primary (asıl) temsilcisini yükler.
        /// </summary>
        public void LoadPrimaryRepresentativeForFirm(int? firmId)
        {
            // A null firm clears the current selection.
            if (firmId == null)
            {
                SelectedRepresentativeId = null;
                return;
            }

            using (var db = new SuiteDbContext(MainForm.ConnectionString))
            {
                // Primary temsilciyi bul
                var primaryRep = db.firmRepresentatives
                    .Where(fr => fr.FirmId == firmId.Value && fr.IsPrimary)
                    .Select(fr => fr.RepresentativeId)
                    .FirstOrDefault();

                // A non-positive result is treated as no primary link being found.
                if (primaryRep > 0)
                {
                    SelectedRepresentativeId = primaryRep;
                }
                else
                {
                    // Primary temsilci yoksa ilk eklenen temsilciyi al
                    var anyRep = db.firmRepresentatives
                        .Where(fr => fr.FirmId == firmId.Value)
                        .Select(fr => fr.RepresentativeId)
                        .FirstOrDefault();

                    // If the firm has no links at all, the selection is cleared rather than left
                    // at its previous value.
                    SelectedRepresentativeId = anyRep > 0 ? (int?)anyRep : null;
                }
            }
        }
    }

    /// <summary>
    /// Temsilci ComboBox gösterim modeli - DevExpress tüm type'ları için ortak kullanılır.
    /// </summary>
    public class RepresentativeDisplayItem
    {
        /// <summary>
        /// This is the value bound through ValueMember "ID", and it is what
        /// SelectedRepresentativeId returns.
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// This holds Code and Name joined with " - ", or just Name when Code is blank. It is bound
        /// through DisplayMember.
        /// </summary>
        public string DisplayText { get; set; }
    }
}
