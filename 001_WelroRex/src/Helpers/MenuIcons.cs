using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DevExpress.Utils.Svg;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Menü ve araç çubuğu ikonları (çizgi ikon adları: Home, Package, Users, FilePlus...) verilen renkte SVG olarak.
    /// Özgün ikon çizimleri depoda yok: her ad 24x24 boyutunda, verilen renkte boş bir yer tutucu SVG'dir.
    /// </summary>
    public static class MenuIcons
    {
        private const int IconSize = 24;

        private static readonly object _lock = new object();
        /// <summary>
        /// The key is "name|#RRGGBB" and is case-insensitive, so "home" and "Home" in the same
        /// colour share one entry.
        /// </summary>
        private static readonly Dictionary<string, SvgImage> _cache = new Dictionary<string, SvgImage>(StringComparer.OrdinalIgnoreCase);
        private static bool _loaded;

        /// <summary>
        /// Menüde kullanılan ikon adları.
        /// </summary>
        public static readonly string[] Names =
        {
            "Home", "Package", "Users", "ShoppingCart", "FileText", "Landmark", "BookOpen", "List", "Settings", "Store",
            "ArrowDownUp", "BarChart", "BarChart3", "ShieldCheck", "Bell", "Layers", "Box", "Wrench", "ClipboardCheck",
            "Warehouse", "MapPin", "TrendingDown", "TrendingUp", "Flame", "Factory", "Truck", "AlertTriangle", "Gauge",
            "LayoutTemplate", "ArrowDownToLine", "Scale", "Activity", "PieChart", "Calculator", "FileEdit", "FilePlus",
            "FileCheck"
        };

        /// <summary>
        /// İkon önbelleğini hazırlar (menü kurulurken bir kez çağrılır).
        /// </summary>
        public static void EnsureLoaded()
        {
            // GetColored takes the same lock again. Monitor is reentrant, so the same thread does
            // not deadlock.
            lock (_lock)
            {
                if (_loaded)
                    return;

                foreach (string name in Names)
                {
                    // Only the default colour is preloaded. Other colours are created on first
                    // request and then cached.
                    GetColored(name, "#333333");
                }
                _loaded = true;
            }
        }

        /// <summary>
        /// Adı verilen ikonu verilen renkte (#RRGGBB) döndürür; ad boşsa null.
        /// </summary>
        public static SvgImage GetColored(string name, string hexColor)
        {
            if (string.IsNullOrWhiteSpace(name))
                return null;

            // The colour is normalized before the key is built, so "abc123", "#ABC123" and "
            // #abc123 " share one entry.
            string color = NormalizeColor(hexColor);
            string key = name.Trim() + "|" + color;

            lock (_lock)
            {
                SvgImage image;
                if (_cache.TryGetValue(key, out image))
                    return image;

                image = CreatePlaceholder(name.Trim(), color);
                _cache[key] = image;
                return image;
            }
        }

        private static string NormalizeColor(string hexColor)
        {
            string value = (hexColor ?? string.Empty).Trim().TrimStart('#');
            int parsed;
            // Eight digits keep only the last six: "FF112233" becomes "#112233". Any other length
            // or a non-hex value falls back to "#333333".
            if ((value.Length == 6 || value.Length == 8)
                && int.TryParse(value.Substring(value.Length - 6), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out parsed))
            {
                return "#" + value.Substring(value.Length - 6).ToUpperInvariant();
            }
            return "#333333";
        }

        /// <summary>
        /// Boş yer tutucu: çizgi ikon şablonunun (24x24, renkli çizgi) içi boş SVG'si.
        /// </summary>
        private static SvgImage CreatePlaceholder(string name, string color)
        {
            string svg = string.Format(CultureInfo.InvariantCulture,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{0}\" height=\"{0}\" viewBox=\"0 0 {0} {0}\" fill=\"none\" " +
                "stroke=\"{1}\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" data-icon=\"{2}\"></svg>",
                IconSize, color, System.Security.SecurityElement.Escape(name));

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(svg)))
            {
                return SvgImage.FromStream(stream);
            }
        }
    }
}
