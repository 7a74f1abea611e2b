/*
 * Checks the language files against the source tree. It scans the .cs files of the top-level
 * folders named 00* for LanguageManager.T calls with a literal key. To these it adds the keys the
 * code builds from prefixes, the keys of the report definitions seeded in source, and the enum
 * keys, and requires every key to resolve in tr, en and de. Keys used only as format strings are
 * also filled with marker arguments, to prove each language keeps a {0} placeholder. WithLanguage
 * switches the static LanguageManager and always sets it back to Turkish afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using WelroRex.Localization;
using Xunit;

namespace WelroRex.Tests
{
    /// <summary>
    /// Localization/tr.json, en.json, de.json (001_WelroRex/Localization, copied beside the exe) hold every key
    /// the code passes to LanguageManager: the test reads the keys from the source tree, not from a list.
    /// </summary>
    public class LocalizationTests
    {
        /// <summary>
        /// Each test runs its checks once for each of these language codes.
        /// </summary>
        private static readonly string[] Languages = { "tr", "en", "de" };

        // LanguageManager.T("...") with a whole string literal as key (not "Prefix." + value)
        private static readonly Regex LiteralKeyCall = new Regex(
            @"LanguageManager\s*\.\s*T\(\s*""((?:[^""\\]|\\.)*)""(?=\s*[,)])", RegexOptions.Compiled);

        // the same call as the first argument of string.Format(...)
        private static readonly Regex FormatPrefix = new Regex(
            @"Format\(\s*(?:[\w.]*CultureInfo[\w.]*\s*,\s*)?(?:WelroRex\s*\.\s*)?(?:Localization\s*\.\s*)?$",
            RegexOptions.Compiled);

        // keys of the report definitions seeded by CompanySchema (ReportWizardForm passes them to T)
        private static readonly Regex ReportDefinitionKey = new Regex(
            @"""""(?:Label|Caption)"""":""""([^""]+)""""", RegexOptions.Compiled);
        /// <summary>
        /// A ComboItems list holds several keys: this regex captures the bracketed list, and
        /// ReportComboItem picks each item out of it. The doubled quotes match JSON as written
        /// inside verbatim string literals.
        /// </summary>
        private static readonly Regex ReportComboItems = new Regex(
            @"""""ComboItems"""":\[([^\]]*)\]", RegexOptions.Compiled);
        private static readonly Regex ReportComboItem = new Regex(@"""""([^""]+)""""", RegexOptions.Compiled);

        // keys the code builds from a prefix and a value that is not an enum (see the callers named)
        private static readonly string[] BuiltKeys =
        {
            // BaseReportForm.CreateViewModeButton("Grid" / "Chart" / "Both")
            "Report.ViewMode.Grid", "Report.ViewMode.Chart", "Report.ViewMode.Both",
            // UserManagementForm.ActionCaptionKeys
            "Form.UserManagement.ColView", "Form.UserManagement.ColInsert", "Form.UserManagement.ColEdit",
            "Form.UserManagement.ColDelete", "Form.UserManagement.ColPrint",
            // EDocumentMonitorForm: "Entity.EDocument.DocumentType." + the document type the worker stores
            "Entity.EDocument.DocumentType.INVOICE", "Entity.EDocument.DocumentType.DESPATCHADVICE",
        };

        // enums passed to LanguageManager.GetEnumText, whose keys are "Enum.<type>.<value>"
        private static readonly string[] EnumTextTypes =
        {
            "AccountSlipType", "BankSlipType", "DocumentType", "InvoiceType", "PaymentStatus", "QuoteStatus",
            "OrderStatus", "WaybillStatus", "MarketplaceType", "MarketplaceConnectionStatus",
            "MarketplaceProductStatus", "MarketplaceOrderStatus", "MarketplaceSyncDirection",
            "MarketplaceSyncEntityType", "MarketplaceSyncStatus",
        };

        /// <summary>
        /// Per key, Total counts all uses and AsFormat counts the uses with arguments; a key counts
        /// as a format key only when the two are equal.
        /// </summary>
        private sealed class KeyUse
        {
            public int Total;
            public int AsFormat;
        }

        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder to the folder that holds WelroRex.sln.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "WelroRex.sln")))
                dir = dir.Parent;
            Assert.True(dir != null, "WelroRex.sln not found above " + AppDomain.CurrentDomain.BaseDirectory);
            return dir.FullName;
        }

        private static IEnumerable<string> SourceFiles()
        {
            var root = RepoRoot();
            // Only top-level folders named 00* are scanned. bin and obj are matched on the path
            // relative to that folder, with backslashes turned into slashes so Windows paths match
            // too.
            foreach (var top in Directory.GetDirectories(root, "00*"))
            {
                foreach (var file in Directory.EnumerateFiles(top, "*.cs", SearchOption.AllDirectories))
                {
                    var rel = file.Substring(top.Length).Replace('\\', '/');
                    if (rel.Contains("/bin/") || rel.Contains("/obj/")) continue;
                    yield return file;
                }
            }
        }

        private static Dictionary<string, KeyUse> LiteralKeysInCode()
        {
            var keys = new Dictionary<string, KeyUse>(StringComparer.Ordinal);
            foreach (var file in SourceFiles())
            {
                var text = File.ReadAllText(file, Encoding.UTF8);
                // Files that never mention LanguageManager cannot hold a call and are skipped
                // before the regex runs.
                if (text.IndexOf("LanguageManager", StringComparison.Ordinal) < 0) continue;
                foreach (Match m in LiteralKeyCall.Matches(text))
                {
                    // Regex.Unescape turns escapes in the literal, such as \", into the characters
                    // the key really holds.
                    var key = Regex.Unescape(m.Groups[1].Value);
                    if (!keys.TryGetValue(key, out var use)) keys[key] = use = new KeyUse();
                    use.Total++;

                    // Takes up to 40 characters after the match and up to 120 before it, clipped
                    // at the text's ends; for example, a match at index 50 gets a 50-character
                    // before window.
                    var after = text.Substring(m.Index + m.Length, Math.Min(40, text.Length - m.Index - m.Length));
                    var before = text.Substring(Math.Max(0, m.Index - 120), Math.Min(120, m.Index));
                    // A comma right after the key means T(key, args). FormatPrefix is anchored at
                    // the end of the before window, so it matches only when Format( directly
                    // precedes the call.
                    if (Regex.IsMatch(after, @"^\s*,") || FormatPrefix.IsMatch(before))
                        use.AsFormat++;
                }
            }
            return keys;
        }

        private static IEnumerable<string> ReportDefinitionKeys()
        {
            foreach (var file in SourceFiles())
            {
                var text = File.ReadAllText(file, Encoding.UTF8);
                // Only files that seed report definitions are searched for Label, Caption and
                // ComboItems keys.
                if (text.IndexOf("SeedReportDefinition", StringComparison.Ordinal) < 0) continue;
                foreach (Match m in ReportDefinitionKey.Matches(text))
                    yield return m.Groups[1].Value;
                foreach (Match m in ReportComboItems.Matches(text))
                    foreach (Match item in ReportComboItem.Matches(m.Groups[1].Value))
                        yield return item.Groups[1].Value;
            }
        }

        private static Type FindEnum(string name)
        {
            // The enums are searched in the assembly holding PasswordHelper and in the one holding
            // LanguageManager.
            var assemblies = new[]
            {
                typeof(WelroRex.Core.Helpers.PasswordHelper).Assembly,
                typeof(LanguageManager).Assembly,
            };
            // Only enums in WelroRex namespaces are taken, so a framework enum with the same name
            // is not picked; the first match wins.
            var type = assemblies.SelectMany(a => SafeTypes(a))
                .FirstOrDefault(t => t.IsEnum && t.Name == name && t.Namespace != null && t.Namespace.StartsWith("WelroRex"));
            Assert.True(type != null, "enum " + name + " not found");
            return type;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            // An assembly that loads only in part still yields the types that did load.
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); }
        }

        /// <summary>
        /// Yields Enum.&lt;type&gt;.&lt;value&gt; for every value of each listed enum, using the
        /// value's name; StockVoucherType values take the Form.StokFis. prefix instead.
        /// </summary>
        private static IEnumerable<string> EnumKeys()
        {
            foreach (var name in EnumTextTypes)
                foreach (var value in Enum.GetValues(FindEnum(name)))
                    yield return "Enum." + name + "." + value;

            // StokFisProcessForm / StokFisListForm: "Form.StokFis." + StockVoucherType
            foreach (var value in Enum.GetValues(FindEnum("StockVoucherType")))
                yield return "Form.StokFis." + value;
        }

        private static IDictionary LoadedTranslations()
        {
            // Reads the private static table of the loaded language. It is null when the field is
            // missing or not a dictionary, and then the file check below is skipped.
            var field = typeof(LanguageManager).GetField("_translations", BindingFlags.NonPublic | BindingFlags.Static);
            return field?.GetValue(null) as IDictionary;
        }

        private static void WithLanguage(string lang, Action action)
        {
            try
            {
                LanguageManager.Initialize(lang);
                action();
            }
            finally
            {
                LanguageManager.Initialize("tr");
            }
        }

        [Fact]
        public void LanguageFilesLieBesideTheProgram()
        {
            // The files must lie next to the assembly holding LanguageManager.
            var baseDir = Path.GetDirectoryName(typeof(LanguageManager).Assembly.Location);
            foreach (var lang in Languages)
                Assert.True(File.Exists(Path.Combine(baseDir, "Localization", lang + ".json")),
                    "Localization/" + lang + ".json is not beside " + typeof(LanguageManager).Assembly.Location);
        }

        [Fact]
        public void EveryKeyUsedInTheCodeResolvesInEachLanguage()
        {
            var literalKeys = LiteralKeysInCode();
            // A low count means the scan hit the wrong tree or the regex stopped matching; without
            // this check the test would pass with no keys at all.
            Assert.True(literalKeys.Count > 1000, "only " + literalKeys.Count + " keys found in the source tree");

            var keys = new SortedSet<string>(literalKeys.Keys, StringComparer.Ordinal);
            keys.UnionWith(BuiltKeys);
            keys.UnionWith(ReportDefinitionKeys());
            keys.UnionWith(EnumKeys());

            foreach (var lang in Languages)
            {
                WithLanguage(lang, () =>
                {
                    var own = LoadedTranslations();
                    // T giving back the key itself marks a missing translation.
                    var unresolved = keys.Where(k => LanguageManager.T(k) == k).ToList();
                    // The key must also be in the language's own loaded table, so a key that T
                    // resolves in some other way still fails here.
                    var notInFile = own == null ? new List<string>() : keys.Where(k => !own.Contains(k)).ToList();

                    Assert.True(unresolved.Count == 0,
                        lang + ": " + unresolved.Count + " keys come back as themselves: " + string.Join(", ", unresolved.Take(30)));
                    Assert.True(notInFile.Count == 0,
                        lang + ".json lacks " + notInFile.Count + " keys: " + string.Join(", ", notInFile.Take(30)));
                });
            }
        }

        [Fact]
        public void FormatKeysFillTheirPlaceholders()
        {
            // keys the code uses only as format strings: T(key, args) or string.Format(T(key), args)
            var formatKeys = LiteralKeysInCode()
                .Where(kv => kv.Value.AsFormat > 0 && kv.Value.AsFormat == kv.Value.Total)
                .Select(kv => kv.Key)
                .ToList();
            // Guards against a format scan that finds almost nothing and so proves nothing.
            Assert.True(formatKeys.Count > 100, "only " + formatKeys.Count + " format keys found");

            // Five markers fill placeholders {0} to {4}; a higher index throws FormatException and
            // is reported as a bad format.
            var args = new object[] { "«A0»", "«A1»", "«A2»", "«A3»", "«A4»" };
            foreach (var lang in Languages)
            {
                WithLanguage(lang, () =>
                {
                    var bad = new List<string>();
                    foreach (var key in formatKeys)
                    {
                        var text = LanguageManager.T(key);
                        string filled;
                        try { filled = string.Format(text, args); }
                        catch (FormatException) { bad.Add(key + " (bad format)"); continue; }
                        // Contains("{0") also accepts {0:N2}; for example, a text "{0} of {1}"
                        // becomes "«A0» of «A1»" and passes.
                        if (!text.Contains("{0") || !filled.Contains("«A0»"))
                            bad.Add(key);
                    }
                    Assert.True(bad.Count == 0, lang + ": format keys without {0}: " + string.Join(", ", bad.Take(30)));

                    // the T(key, args) overload fills the text the same way
                    var fieldRequired = LanguageManager.T("Validation.FieldRequired", "«Ad»");
                    Assert.Contains("«Ad»", fieldRequired);
                    Assert.DoesNotContain("{0}", fieldRequired);

                    // Both numbers must appear and no brace may be left unfilled.
                    var step = LanguageManager.T("Setup.StepIndicator", 2, 3);
                    Assert.Contains("2", step);
                    Assert.Contains("3", step);
                    Assert.DoesNotContain("{", step);
                });
            }
        }

        [Fact]
        public void EachLanguageShowsItsOwnTexts()
        {
            var expected = new Dictionary<string, string[]>
            {
                // key: tr, en, de
                { "Form.Login.LoginButton", new[] { "Giriş Yap", "Log In", "Anmelden" } },
                { "Form.Login.Username", new[] { "Kullanıcı Adı", "User Name", "Benutzername" } },
                { "Menu.MaterialList", new[] { "Malzeme Kartı", "Material Card", "Materialkarte" } },
                { "Form.Settings.Server", new[] { "Sunucu", "Server", "Server" } },
            };
            for (int i = 0; i < Languages.Length; i++)
            {
                // Copied so that the lambda reads this pass's index.
                var index = i;
                WithLanguage(Languages[i], () =>
                {
                    Assert.Equal(Languages[index], LanguageManager.CurrentLanguage);
                    foreach (var kv in expected)
                        Assert.Equal(kv.Value[index], LanguageManager.T(kv.Key));
                });
            }
        }

        [Fact]
        public void EnumTextsComeFromTheLanguageFile()
        {
            WithLanguage("en", () =>
            {
                // Paid is looked up by name and InvoiceType by its number 1, which the en file
                // shows as Sales Invoice and the tr file as Satış Faturası.
                var paid = Enum.Parse(FindEnum("PaymentStatus"), "Paid");
                Assert.Equal("Paid", LanguageManager.GetEnumText((Enum)paid));
                var sales = Enum.ToObject(FindEnum("InvoiceType"), 1);
                Assert.Equal("Sales Invoice", LanguageManager.GetEnumText((Enum)sales));
            });
            WithLanguage("tr", () =>
            {
                var sales = Enum.ToObject(FindEnum("InvoiceType"), 1);
                Assert.Equal("Satış Faturası", LanguageManager.GetEnumText((Enum)sales));
            });
        }
    }
}
