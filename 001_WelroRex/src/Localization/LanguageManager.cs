/*
 * Loads flattened key/value translation tables from per-language JSON files and resolves each key
 * against the active language, then the Turkish table, then the key itself. Initialize replaces
 * both static tables and raises LanguageChanged so subscribers can refresh. Every lookup helper
 * (plain text, formatted text, enum names, grid captions) reads the same two tables. Until
 * Initialize runs, both tables are empty and lookups return the key.
 */
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace WelroRex.Localization
{
    public static class LanguageManager
    {
        public static event Action LanguageChanged;

        private static Dictionary<string, object> _translations = new Dictionary<string, object>();
        /// <summary>
        /// Holds the Turkish table only while another language is active; it is emptied when
        /// Turkish itself is current, because the active table already holds it.
        /// </summary>
        private static Dictionary<string, object> _fallback = new Dictionary<string, object>();
        private static string _currentLanguage = "tr";

        public static string CurrentLanguage => _currentLanguage;

        public static void Initialize(string langCode)
        {
            // Null becomes "tr", and lower-casing makes "EN" and "en" load the same en.json file.
            langCode = (langCode ?? "tr").ToLowerInvariant();
            _currentLanguage = langCode;

            // TR her zaman fallback olarak yüklenir
            if (langCode != "tr")
            {
                _fallback = LoadJsonFile("tr");
                _translations = LoadJsonFile(langCode);
            }
            else
            {
                _fallback = new Dictionary<string, object>();
                _translations = LoadJsonFile("tr");
            }

            // Raised after both tables are replaced, so handlers already see the new language.
            LanguageChanged?.Invoke();
        }

        private static Dictionary<string, object> LoadJsonFile(string langCode)
        {
            // Localization klasörü — assembly dizini
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(baseDir, "Localization", $"{langCode}.json");

            // The assembly's folder is checked first; if no file exists there, the application's
            // base directory is tried.
            if (!File.Exists(filePath))
            {
                // Uygulama temel dizininden dene
                filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localization", $"{langCode}.json");
            }

            // A missing file yields an empty table, so every key falls through to the fallback or
            // comes back as itself.
            if (!File.Exists(filePath))
                return new Dictionary<string, object>();

            string json = File.ReadAllText(filePath, Encoding.UTF8);
            var deserializer = new JavaScriptSerializer();
            var raw = deserializer.Deserialize<Dictionary<string, object>>(json);

            // İç içe dictionary'leri düzleştir — "Common.New" gibi nokta-ayracı key'ler
            var flat = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Keys match case-insensitively because of the comparer on flat; a key that repeats
            // after flattening overwrites the earlier value.
            Flatten(raw, "", flat);
            return flat;
        }

        private static void Flatten(Dictionary<string, object> source, string prefix, Dictionary<string, object> result)
        {
            foreach (var kvp in source)
            {
                string key = string.IsNullOrEmpty(prefix) ? kvp.Key : $"{prefix}.{kvp.Key}";
                // Nested objects recurse with the dotted path as prefix: {"Common":{"New":"Yeni"}}
                // becomes the key "Common.New" with value "Yeni". Any other value is stored as
                // deserialized.
                if (kvp.Value is Dictionary<string, object> nested)
                {
                    Flatten(nested, key, result);
                }
                else
                {
                    result[key] = kvp.Value;
                }
            }
        }

        /// <summary>
        /// Anahtar ile çeviri getirir. Örn: T("Common.New") → "Yeni" / "New"
        /// </summary>
        public static string T(string key)
        {
            // A null or empty key is returned unchanged rather than looked up.
            if (string.IsNullOrEmpty(key)) return key;

            // 1. Aktif dilden bak
            if (_translations.TryGetValue(key, out var val) && val != null)
                return val.ToString();

            // 2. TR fallback
            if (_fallback.TryGetValue(key, out var fb) && fb != null)
                return fb.ToString();

            // 3. Key'i kendisi dön
            return key;
        }

        /// <summary>
        /// Anahtar + format argümanları ile çeviri. Örn: T("Customer.Saved", "Ali Veli")
        /// </summary>
        public static string T(string key, params object[] args)
        {
            string text = T(key);
            // Any exception from string.Format, such as a placeholder index beyond the supplied
            // arguments, is swallowed and the unformatted text is returned.
            try { return string.Format(text, args); }
            catch { return text; }
        }

        /// <summary>
        /// Enum değerini yerelleştirir. [Description] attribute varsa onu da kullanır.
        /// Örn: LanguageManager.GetEnumText(UrunTip.Stokta) → "Stokta" / "In Stock"
        /// </summary>
        public static string GetEnumText(Enum value)
        {
            if (value == null) return string.Empty;
            string enumType = value.GetType().Name;
            string enumVal = value.ToString();

            // Önce JSON'dan dene: "Enum.UrunTip.Stokta"
            string jsonKey = $"Enum.{enumType}.{enumVal}";
            // ContainsKey is checked first so that T's last step, returning the key itself, is not
            // reached here. A present but null value still lets T try the fallback.
            if (_translations.ContainsKey(jsonKey))
                return T(jsonKey);
            if (_fallback.ContainsKey(jsonKey))
                return _fallback[jsonKey]?.ToString() ?? enumVal;

            // Enum Description attribute'unu dene
            var field = value.GetType().GetField(enumVal);
            // GetField finds nothing when ToString yields a combined flags name such as "A, B",
            // and the raw name is then returned.
            if (field != null)
            {
                var descAttr = field.GetCustomAttribute<DescriptionAttribute>();
                if (descAttr != null) return descAttr.Description;
            }

            return enumVal;
        }

        /// <summary>
        /// GridView sütun başlıklarını otomatik çevirir.
        /// Form Load'da çağrılmalı. Format: "Entity.Products.Barcode"
        /// </summary>
        public static void LocalizeGridColumns(GridView gridView, string entityName)
        {
            if (gridView == null || string.IsNullOrEmpty(entityName)) return;

            foreach (DevExpress.XtraGrid.Columns.GridColumn col in gridView.Columns)
            {
                string key = $"Entity.{entityName}.{col.FieldName}";
                string translated = T(key);
                // T returns the key when no translation exists, so this comparison leaves designer
                // captions untouched for untranslated columns.
                if (translated != key)
                    col.Caption = translated;
            }
        }
    }
}
