/*
 * Shows a help page in a dialog with a bottom Close button and a content area that fills the rest.
 * When running on Mono, the content is a read-only RichTextBox holding the text from HtmlToText.
 * Otherwise it is a WebBrowser fed the HTML wrapped in WrapInTemplate's stylesheet.
 * LoadHelpContent is the static partner that finds the HTML file for a help key by language and
 * returns null when nothing exists, leaving the caller to decide. Escape closes the window, and
 * Enter triggers the Close button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using WelroRex.Localization;
using WelroRex.Properties;

namespace WelroRex.Helpers
{
    /// <summary>
    /// Sayfa yardım penceresi. Verilen HTML içeriğini gösterir.
    /// </summary>
    public class HelpForm : XtraForm
    {
        /// <summary>
        /// Stays null on the Mono path, so any later use must check it.
        /// </summary>
        private WebBrowser webBrowser;
        private SimpleButton btnClose;

        public HelpForm(string title, string htmlContent)
        {
            this.Text = title;
            this.Size = new Size(560, 520);
            this.MinimumSize = new Size(400, 350);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            // KeyPreview lets the form's KeyDown see keys before the focused child control does,
            // which the Escape handler needs.
            this.KeyPreview = true;
            this.Icon = Resources.AppIcon;

            // Alt panel: Kapat butonu
            var panel = new PanelControl
            {
                Dock = DockStyle.Bottom,
                Height = 50,
                Padding = new Padding(0, 6, 12, 6)
            };

            // DialogResult.OK makes ShowDialog return OK when the button closes the form; the
            // Click handler also calls Close.
            btnClose = new SimpleButton
            {
                Text = LanguageManager.T("Common.Close"),
                Size = new Size(100, 34),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                DialogResult = DialogResult.OK
            };
            btnClose.Appearance.Font = new Font("Tahoma", 9F);
            // The position is computed from the panel's width at construction, and the Right
            // anchor then keeps that distance to the right edge as the panel resizes.
            btnClose.Location = new Point(panel.Width - btnClose.Width - 16, 8);
            btnClose.Click += (s, e) => this.Close();

            panel.Controls.Add(btnClose);
            this.Controls.Add(panel);

            // Type.GetType("Mono.Runtime") is non-null only when running on the Mono runtime.
            if (Type.GetType("Mono.Runtime") != null)
            {
                // Mono'nun WebBrowser'ı HTML motoru (gluezilla) olmadan hiçbir şey çizmez: içerik düz metin olarak gösterilir.
                var textView = new RichTextBox
                {
                    Name = "txtHelp",
                    Dock = DockStyle.Fill,
                    ReadOnly = true,
                    BorderStyle = BorderStyle.None,
                    BackColor = Color.White,
                    Font = new Font("Tahoma", 10F),
                    Text = HtmlToText(htmlContent)
                };
                this.Controls.Add(textView);
                // Docking is laid out in reverse z-order, so bringing the Fill control to the
                // front makes it take only the space the bottom panel leaves.
                textView.BringToFront();
            }
            else
            {
                // WebBrowser - HTML içeriği göstermek için
                webBrowser = new WebBrowser
                {
                    Dock = DockStyle.Fill,
                    IsWebBrowserContextMenuEnabled = false,
                    AllowWebBrowserDrop = false,
                    WebBrowserShortcutsEnabled = false,
                    ScriptErrorsSuppressed = true
                };
                this.Controls.Add(webBrowser);

                // HTML'i şablona sar
                string fullHtml = WrapInTemplate(htmlContent);
                // The HTML string is assigned directly, with no temporary file or URL.
                webBrowser.DocumentText = fullHtml;
            }

            // Klavye: Escape ile kapat
            this.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    this.Close();
                    // Marks the key as handled so Escape does not also reach the focused child
                    // control.
                    e.Handled = true;
                }
            };

            // Enter then clicks btnClose, which closes the form with OK.
            this.AcceptButton = btnClose;
        }

        /// <summary>
        /// Yardım içeriğini helpKey'e göre yükler. Aktif dile göre
        /// Help\{lang}\{helpKey}.html aranır, yoksa TR varsayılanına düşülür.
        /// </summary>
        public static string LoadHelpContent(string helpKey)
        {
            // A null or blank key returns null without touching the disk.
            if (string.IsNullOrWhiteSpace(helpKey)) return null;

            // A null current language is treated as Turkish.
            string lang = LanguageManager.CurrentLanguage ?? "tr";
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Example: lang "en" and key "Stock" give <assembly dir>\Help\en\Stock.html.
            string candidate = Path.Combine(baseDir, "Help", lang, helpKey + ".html");
            if (File.Exists(candidate))
                return File.ReadAllText(candidate, System.Text.Encoding.UTF8);

            // Uygulama derlenmiş dizin farklıysa AppDomain'den dene.
            baseDir = AppDomain.CurrentDomain.BaseDirectory;
            // The second try uses the application base directory, which can differ from the
            // assembly location.
            candidate = Path.Combine(baseDir, "Help", lang, helpKey + ".html");
            if (File.Exists(candidate))
                return File.ReadAllText(candidate, System.Text.Encoding.UTF8);

            // Aktif dilde dosya yoksa Türkçe'ye düş.
            if (lang != "tr")
            {
                // baseDir now holds the application base directory, so the Turkish fallback looks
                // only there.
                candidate = Path.Combine(baseDir, "Help", "tr", helpKey + ".html");
                if (File.Exists(candidate))
                    return File.ReadAllText(candidate, System.Text.Encoding.UTF8);
            }

            // Callers must handle null, which means no file was found in any searched location.
            return null; // HTML dosyası bulunamadı
        }

        /// <summary>
        /// HTML içeriğini düz metne çevirir: başlıklar ve paragraflar ayrı satırda, liste öğeleri madde işaretiyle.
        /// </summary>
        internal static string HtmlToText(string html)
        {
            // Null or empty input gives an empty string, never null.
            if (string.IsNullOrEmpty(html)) return string.Empty;

            // Drops script and style blocks together with their contents. The \1 backreference
            // requires the closing tag to match the opening one, and Singleline lets .*? span
            // lines.
            string text = System.Text.RegularExpressions.Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", string.Empty,
                System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Each list item becomes a new line with an indented bullet.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<li[^>]*>", "\n  • ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Line breaks and the ends of block elements become newlines.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<(br|/p|/div|/h[1-6]|/ul|/ol|/tr|/table)[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Opening block tags also start a new line, so a heading never runs onto the preceding
            // text.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<(h[1-6]|p|div|table)[^>]*>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Each cell end becomes a tab, so the columns of a table row stay apart on one line.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"</t[dh]>", "\t", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Strips every remaining tag.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"<[^>]+>", string.Empty);
            // Entities are decoded only after tags are stripped, so a decoded &lt; in the text is
            // not mistaken for a tag.
            text = System.Net.WebUtility.HtmlDecode(text);
            // Removes spaces and tabs around a line that is followed by another newline, emptying
            // whitespace-only lines.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"[ \t]*\n[ \t]*(?=\n)", "\n");
            // Collapses runs of blank lines, e.g. "</p>\n<p>" first gives "\n\n\n", which becomes
            // "\n\n".
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\n{3,}", "\n\n");
            return text.Trim();
        }

        /// <summary>
        /// HTML içeriğini güzel bir template ile sarar
        /// </summary>
        private string WrapInTemplate(string bodyContent)
        {
            // CSS braces are doubled because this is an interpolated string. bodyContent is
            // inserted unescaped, as raw HTML.
            return $@"<!DOCTYPE html>
<html>
<head>
<meta charset=""utf-8"">
<style>
  * {{ margin: 0; padding: 0; box-sizing: border-box; }}
  body {{
    font-family: 'Segoe UI', Tahoma, sans-serif;
    font-size: 13px;
    color: #333;
    padding: 24px 28px;
    line-height: 1.6;
    background: #fff;
  }}
  h2 {{
    font-size: 16px;
    color: #1a1a2e;
    margin-bottom: 16px;
    padding-bottom: 8px;
    border-bottom: 2px solid #4361ee;
  }}
  h3 {{
    font-size: 13px;
    color: #4361ee;
    margin-top: 18px;
    margin-bottom: 8px;
  }}
  ul {{
    list-style: none;
    padding: 0;
    margin: 0 0 12px 0;
  }}
  ul li {{
    padding: 5px 0 5px 22px;
    position: relative;
  }}
  ul li::before {{
    content: '\25B8';
    color: #4361ee;
    font-size: 13px;
    position: absolute;
    left: 4px;
    top: 5px;
  }}
  .shortcut {{
    display: inline-block;
    background: #e8eaf6;
    color: #303f9f;
    padding: 1px 7px;
    border-radius: 4px;
    font-family: 'Consolas', 'Courier New', monospace;
    font-size: 12px;
    border: 1px solid #c5cae9;
  }}
  .section {{
    margin-bottom: 14px;
  }}
  .tip {{
    background: #e8f5e9;
    border-left: 3px solid #4caf50;
    padding: 8px 12px;
    margin-top: 14px;
    border-radius: 0 4px 4px 0;
    font-size: 12px;
    color: #2e7d32;
  }}
  .warning {{
    background: #fff3e0;
    border-left: 3px solid #ff9800;
    padding: 8px 12px;
    margin-top: 14px;
    border-radius: 0 4px 4px 0;
    font-size: 12px;
    color: #e65100;
  }}
  table {{
    border-collapse: collapse;
    width: 100%;
    margin: 8px 0;
  }}
  table th, table td {{
    text-align: left;
    padding: 6px 10px;
    border: 1px solid #e0e0e0;
    font-size: 12px;
  }}
  table th {{
    background: #f5f5f5;
    font-weight: 600;
    color: #555;
  }}
</style>
</head>
<body>
{bodyContent}
</body>
</html>";
        }
    }
}
