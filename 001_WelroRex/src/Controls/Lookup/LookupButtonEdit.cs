/*
 * Provides a generic text box with a lookup button that binds one entity of type T, identified by
 * an integer id, through an ILookupDataSource<T>. A record can be chosen by setting SelectedId
 * (loaded with GetById), by typing a code and pressing Enter or leaving the control (matched with
 * GetByExactCode), or by picking a row in a modal LookupListForm<T> opened from the button or F4.
 * SelectItem and LoadSelectedItem set the item through the SelectedItem setter, which rewrites
 * EditValue according to DisplayMode. The _isProcessing flag marks these programmatic EditValue
 * writes so the EditValueChanged and Leave handlers do not treat them as user input.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WelroRex.Localization;
using WelroRex.Helpers;

namespace WelroRex.Controls.Lookup
{
    /// <summary>
    /// Arama ve seçim özelliği olan buton edit kontrolü.
    /// Generic yapı sayesinde her entity tipi için kullanılabilir.
    /// </summary>
    /// <typeparam name="T">Lookup yapılacak entity tipi</typeparam>
    public class LookupButtonEdit<T> : ButtonEdit where T : class
    {
        #region Fields

        /// <summary>
        /// Must be assigned before use. Without a data source, id loading, text matching and
        /// selection are skipped, and the button only shows a warning.
        /// </summary>
        private ILookupDataSource<T> _dataSource;
        /// <summary>
        /// Holds the id even when there is no data source to load its item. LoadSelectedItem treats
        /// values of zero or below as no selection.
        /// </summary>
        private int? _selectedId = null;
        private T _selectedItem = null;
        /// <summary>
        /// Set while the control writes EditValue itself. The Leave and EditValueChanged handlers
        /// check it, so programmatic text changes such as emptying the box are not taken as user
        /// edits that clear or re-search the selection.
        /// </summary>
        private bool _isProcessing = false;

        #endregion

        #region Properties

        /// <summary>
        /// Veri kaynağı
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ILookupDataSource<T> DataSource
        {
            get => _dataSource;
            set => _dataSource = value;
        }

        private LookupDisplayMode _displayMode = LookupDisplayMode.CodeAndName;

        /// <summary>
        /// Kontrol üzerinde gösterilen metin modu (Kod, Ad veya Kod-Ad)
        /// </summary>
        [Browsable(true)]
        [Category("Lookup")]
        [Description("Gösterim modu: Kod, Ad veya Kod - Ad")]
        [DefaultValue(LookupDisplayMode.CodeAndName)]
        public LookupDisplayMode DisplayMode
        {
            get => _displayMode;
            // Changing the mode reformats the shown text at once, e.g. switching from CodeAndName
            // to Code turns "F001 - Acme" into "F001". The selection itself is untouched.
            set
            {
                if (_displayMode != value)
                {
                    _displayMode = value;
                    UpdateDisplayText();
                }
            }
        }

        /// <summary>
        /// Seçili olan kaydın ID'si
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int? SelectedId
        {
            get => _selectedId;
            // Only a different value does work. The item is reloaded through the data source and
            // SelectedValueChanged is raised even when GetById returns null, in which case the
            // text is emptied.
            set
            {
                if (_selectedId != value)
                {
                    _selectedId = value;
                    LoadSelectedItem();
                    OnSelectedValueChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Seçili olan entity nesnesi
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public T SelectedItem
        {
            get => _selectedItem;
            // Every assignment, including null, rewrites the visible text through
            // UpdateDisplayText.
            private set
            {
                _selectedItem = value;
                UpdateDisplayText();
            }
        }

        /// <summary>
        /// Seçili değer değiştiğinde tetiklenen olay
        /// </summary>
        public event EventHandler SelectedValueChanged;

        /// <summary>
        /// Lookup listesindeki "Yeni" düğmesi için callback (eklenen kaydın ID'sini döner).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<int?> OnNewItem { get; set; }

        /// <summary>
        /// Lookup listesindeki "Düzenle" düğmesi için callback (kayıt ID'si alır, düzenlenen kaydın ID'sini döner)
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Func<int, int?> OnEditItem { get; set; }

        #endregion

        #region Constructor

        public LookupButtonEdit()
        {
            InitializeComponent();
            ConfigureControl();
        }

        /// <summary>
        /// Replaces the default buttons with a single Close-glyph button whose click opens the
        /// lookup list like any button click. The handlers wired here connect typing, focus loss
        /// and text changes to code matching.
        /// </summary>
        private void InitializeComponent()
        {
            Properties.Buttons.Clear();
            Properties.Buttons.AddRange(new[]
            {
                new EditorButton(ButtonPredefines.Close)
            });

            // Event wiring
            ButtonClick += LookupButtonEdit_ButtonClick;
            KeyDown += LookupButtonEdit_KeyDown;
            Leave += LookupButtonEdit_Leave;
            EditValueChanged += LookupButtonEdit_EditValueChanged;
        }

        /// <summary>
        /// The standard style lets the user type a code straight into the box, which
        /// ProcessTextInput then resolves.
        /// </summary>
        private void ConfigureControl()
        {
            // Metin giriş modunu serbest düzenleme olarak ayarla
            Properties.TextEditStyle = TextEditStyles.Standard;

            // Boş değerlerin kabul edilmesi için
            Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Seçili değere ait entity'yi ID ile veritabanından yükle
        /// </summary>
        private void LoadSelectedItem()
        {
            // Without a data source nothing is loaded and the existing text stays as it is.
            if (_dataSource == null) return;

            // Ids of zero or below count as empty, so SelectedId = 0 clears the item and the text
            // just like null.
            if (_selectedId.HasValue && _selectedId.Value > 0)
            {
                SelectedItem = _dataSource.GetById(_selectedId.Value);
            }
            else
            {
                SelectedItem = null;
                EditValue = string.Empty;
            }
        }

        /// <summary>
        /// Görüntülenen metni güncelle (gösterim moduna göre)
        /// </summary>
        private void UpdateDisplayText()
        {
            // Raising the flag around the EditValue writes keeps EditValueChanged from reading an
            // empty text as the user clearing the field.
            _isProcessing = true;
            try
            {
                // Text comes from the data source's GetCode and GetDisplayText. If either the item
                // or the data source is missing, the box is emptied.
                if (_selectedItem != null && _dataSource != null)
                {
                    string code = _dataSource.GetCode(_selectedItem);
                    string name = _dataSource.GetDisplayText(_selectedItem);

                    switch (_displayMode)
                    {
                        case LookupDisplayMode.Code:
                            EditValue = code;
                            break;
                        case LookupDisplayMode.Name:
                            EditValue = name;
                            break;
                        case LookupDisplayMode.CodeAndName:
                        default:
                            // Unknown modes fall back to this format, e.g. code F001 and name Acme
                            // give "F001 - Acme", which ExtractCode later splits back at " - ".
                            EditValue = $"{code} - {name}";
                            break;
                    }
                }
                else
                {
                    EditValue = string.Empty;
                }
            }
            finally
            {
                _isProcessing = false;
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Buton tıklama olayı - Lookup listesini aç
        /// </summary>
        private void LookupButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // Opens the list with no initial search, whatever text is currently in the box.
            ShowLookupList(string.Empty);
        }

        /// <summary>
        /// Klavye olayları - F4 ve Enter tuşları için arama
        /// </summary>
        private void LookupButtonEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4)
            {
                // F4 - Arama listesini aç
                e.Handled = true;
                e.SuppressKeyPress = true;
                // The whole visible text, not the extracted code, becomes the list's initial
                // search, so in CodeAndName mode the list opens searching for "F001 - Acme".
                ShowLookupList(Text);
            }
            else if (e.KeyCode == Keys.Return)
            {
                // Enter - Kod ile arama
                e.Handled = true;
                e.SuppressKeyPress = true;
                // Enter resolves the typed code immediately instead of waiting for focus to leave.
                ProcessTextInput();
            }
            else if (e.KeyCode == Keys.Delete && e.Control)
            {
                // Ctrl+Delete - Seçimi temizle
                e.Handled = true;
                e.SuppressKeyPress = true;
                ClearSelection();
            }
        }

        /// <summary>
        /// Leave olayı - Focus kaybedildiğinde kod ile arama
        /// </summary>
        private void LookupButtonEdit_Leave(object sender, EventArgs e)
        {
            // Skipped during programmatic updates so a leave that happens mid-update does not
            // start another search.
            if (!_isProcessing)
            {
                ProcessTextInput();
            }
        }

        /// <summary>
        /// Düzenleme değeri değiştiğinde olay
        /// </summary>
        private void LookupButtonEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Metin alanı boşaltıldığında seçimi temizle
            if (!_isProcessing && string.IsNullOrWhiteSpace(Text) && _selectedId.HasValue)
            {
                // A user who erases the text unselects the record at once. Programmatic empties
                // are excluded by the flag.
                ClearSelection();
            }
        }

        /// <summary>
        /// Kullanıcının girdiği metni kod olarak ara
        /// </summary>
        private void ProcessTextInput()
        {
            // Resolution order: empty text clears the selection; text equal to the current display
            // keeps it; an exact code match selects; anything else opens the list prefiltered with
            // the extracted code.
            if (_dataSource == null || _isProcessing) return;

            string text = Text?.Trim();

            if (string.IsNullOrWhiteSpace(text))
            {
                if (_selectedId.HasValue)
                {
                    ClearSelection();
                }
                return;
            }

            // Eğer mevcut değer ile aynıysa işlem yapma
            if (_selectedId.HasValue && _selectedItem != null)
            {
                // Example: with code F001 and name Acme in CodeAndName mode, typed "f001 - acme"
                // matches case-insensitively. The method returns without an exact-code search, so
                // leaving an unchanged control does not reselect.
                string currentDisplayText = GetCurrentDisplayText();
                if (string.Equals(text, currentDisplayText?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            // Koda göre ara
            string searchCode = ExtractCode(text);

            // Example: "F002 - Old name" yields code F002. If GetByExactCode finds no F002, the
            // list opens with F002 as its search.
            var foundItem = _dataSource.GetByExactCode(searchCode);
            if (foundItem != null)
            {
                SelectItem(foundItem);
            }
            else
            {
                // Bulunamadı - lookup listesini aç
                ShowLookupList(searchCode);
            }
        }

        /// <summary>
        /// Mevcut gösterim moduna göre metni döndür
        /// </summary>
        private string GetCurrentDisplayText()
        {
            // Mirrors the formatting of UpdateDisplayText so the comparison in ProcessTextInput
            // sees the same string the control wrote.
            if (_selectedItem == null || _dataSource == null)
                return string.Empty;

            string code = _dataSource.GetCode(_selectedItem);
            string name = _dataSource.GetDisplayText(_selectedItem);

            switch (_displayMode)
            {
                case LookupDisplayMode.Code:
                    return code;
                case LookupDisplayMode.Name:
                    return name;
                case LookupDisplayMode.CodeAndName:
                default:
                    return $"{code} - {name}";
            }
        }

        /// <summary>
        /// Metinden kodu ayıkla
        /// </summary>
        private string ExtractCode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // "KOD - Ad" formatından kodu al
            int dashIndex = text.IndexOf(" - ");
            // The first " - " splits the text, so "F001 - Acme - Ltd" gives "F001". Text without
            // that separator, or starting with it, is taken whole as the code.
            if (dashIndex > 0)
            {
                return text.Substring(0, dashIndex).Trim();
            }

            // Sadece kod girilmiş olabilir
            return text.Trim();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lookup listesini aç
        /// </summary>
        /// <param name="searchText">Başlangıç arama metni</param>
        private void ShowLookupList(string searchText)
        {
            if (_dataSource == null)
            {
                BravatixMessageBox.Show(
                    LanguageManager.T("Form.Lookup.DataSourceNotDefined"),
                    LanguageManager.T("MsgTitle.Error"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            // Callbacks set on this control take precedence. The registry for T is consulted only
            // when neither is set, so setting just one property leaves the other button hidden.
            Func<int?> onNewItem = OnNewItem;
            Func<int, int?> onEditItem = OnEditItem;

            if (onNewItem == null && onEditItem == null)
            {
                var handlers = LookupCrudRegistry.GetHandlers<T>();
                if (handlers != null)
                {
                    // The owner form is captured once here and passed to each registry handler
                    // when the list invokes it.
                    var ownerForm = FindForm();

                    if (handlers.NewHandler != null)
                    {
                        onNewItem = () => handlers.NewHandler(ownerForm);
                    }

                    if (handlers.EditHandler != null)
                    {
                        onEditItem = (int id) => handlers.EditHandler(ownerForm, id);
                    }
                }
            }

            // The list form is disposed when the using block ends, after its Result has been read.
            using (var form = new LookupListForm<T>(_dataSource, searchText, onNewItem, onEditItem))
            {
                form.StartPosition = FormStartPosition.CenterParent;

                // A cancel rewrites the text from the current item, discarding whatever the user
                // typed before the list opened.
                if (form.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    var result = form.Result;
                    // An OK without a successful result carrying an item leaves the current
                    // selection and the typed text unchanged.
                    if (result != null && result.Success && result.SelectedItem != null)
                    {
                        SelectItem(result.SelectedItem);
                    }
                }
                else
                {
                    // İptal edildiğinde eski değeri geri yükle
                    UpdateDisplayText();
                }
            }
        }

        /// <summary>
        /// Seçili öğeyi ayarla
        /// </summary>
        private void SelectItem(T item)
        {
            // Writing _selectedId directly instead of through SelectedId avoids a second GetById
            // load and a duplicate SelectedValueChanged. The id is taken from the item via GetId.
            if (item == null || _dataSource == null) return;

            _isProcessing = true;
            try
            {
                int id = _dataSource.GetId(item);
                _selectedId = id;
                SelectedItem = item;
                OnSelectedValueChanged(EventArgs.Empty);
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Seçimi temizle
        /// </summary>
        public void ClearSelection()
        {
            // Raises SelectedValueChanged even when nothing was selected. Ctrl+Delete, empty text
            // and external callers all share this path.
            _isProcessing = true;
            try
            {
                _selectedId = null;
                SelectedItem = null;
                EditValue = string.Empty;
                OnSelectedValueChanged(EventArgs.Empty);
            }
            finally
            {
                _isProcessing = false;
            }
        }

        /// <summary>
        /// Seçili değer değiştiğinde tetikle
        /// </summary>
        protected virtual void OnSelectedValueChanged(EventArgs e)
        {
            // Override point for derived controls; it is called after the id and item fields have
            // been updated.
            SelectedValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Veriyi yeniden yükle
        /// </summary>
        public void RefreshData()
        {
            // Reloads the item for the current id from the data source, e.g. after it was edited
            // elsewhere, refreshing the text without raising SelectedValueChanged.
            LoadSelectedItem();
        }

        #endregion
    }

}
