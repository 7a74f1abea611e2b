/*
 * Three lookup data sources turn typed text into database queries for firms, products and
 * chart-of-account rows. Each implements ILookupDataSource so a lookup control can fetch by ID,
 * resolve a typed code, search, read ID, code and display text, and lay out its result grid. Every
 * method opens its own SuiteDbContext from the stored connection string and disposes it before
 * returning. Search results are kept for five minutes in a static dictionary per class, shared by
 * every instance of that class. ClearCache empties that dictionary for all of those instances.
 */
using WelroRex.Core.Entities;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace WelroRex.Controls.Lookup
{
    /// <summary>
    /// Cari arama modu
    /// </summary>
    public enum FirmSearchMode
    {
        Code,       // Sadece kod
        Name,       // Sadece ünvan
        Both        // Her ikisi
    }

    /// <summary>
    /// Firma lookup data source
    /// </summary>
    public class FirmLookupDataSource : ILookupDataSource<Firm>
    {
        /// <summary>
        /// Required: the constructor throws ArgumentNullException on null. Its hash code starts
        /// every search cache key, so sources built with different connection strings normally get
        /// different keys.
        /// </summary>
        private readonly string _connectionString;
        private readonly FirmSearchMode _searchMode;
        /// <summary>
        /// When set, GetById, GetByExactCode and Search all restrict rows to this company; when
        /// null, firms of every company are considered.
        /// </summary>
        private readonly int? _companyId;
        
        // Arama cache'i
        private static readonly Dictionary<string, (List<Firm> Result, DateTime Expiry)> _searchCache
            = new Dictionary<string, (List<Firm> Result, DateTime Expiry)>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// An expired entry is not removed. The lookup ignores it, and the next search with the
        /// same key overwrites it.
        /// </summary>
        private static readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(5);

        /// <summary>
        /// searchMode defaults to Both, and companyId defaults to null, which means no company
        /// restriction.
        /// </summary>
        public FirmLookupDataSource(string connectionString, FirmSearchMode searchMode = FirmSearchMode.Both, int? companyId = null)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _searchMode = searchMode;
            _companyId = companyId;
        }

        /// <summary>
        /// Returns null both when no firm has this ID and when the firm belongs to a company other
        /// than _companyId.
        /// </summary>
        public Firm GetById(int id)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                var query = context.firms.Where(f => f.ID == id);
                if (_companyId.HasValue)
                {
                    query = query.Where(f => f.CompanyId == _companyId.Value);
                }
                return query.FirstOrDefault();
            }
        }

        public Firm GetByExactCode(string code)
        {
            // A null, empty or whitespace code returns null without opening a database connection.
            if (string.IsNullOrWhiteSpace(code)) return null;

            using (var context = new SuiteDbContext(_connectionString))
            {
                // query is only a composed IQueryable, so each FirstOrDefault below runs as its
                // own database query, and each includes the company filter.
                var query = context.firms.AsQueryable();

                if (_companyId.HasValue)
                {
                    query = query.Where(f => f.CompanyId == _companyId.Value);
                }

                // Oncelikle Code ile eslestirme dene
                var result = query.FirstOrDefault(f =>
                    f.Code != null && f.Code.ToLower() == code.ToLower());

                // Bulunamazsa Definition (unvan) ile dene
                if (result == null)
                {
                    // Reached only when no Code matched. Both sides go through ToLower, so the
                    // match ignores case: typing "abc" finds a firm coded "ABC" first, otherwise
                    // one titled "Abc". Unlike Search, no Status filter applies here.
                    result = query.FirstOrDefault(f =>
                        f.Definition != null && f.Definition.ToLower() == code.ToLower());
                }

                return result;
            }
        }

        public List<Firm> Search(string searchText)
        {
            // Lowercasing and trimming make " ABC " and "abc" share one cache key and one query. A
            // null text becomes empty, which skips the text filter and returns the first 100
            // active firms.
            var normalizedText = searchText?.ToLower().Trim() ?? string.Empty;
            // For companyId 5 and text "abc", the key ends in ":5:Both:abc". With no company it
            // ends in "::Both:abc".
            var cacheKey = $"{_connectionString.GetHashCode()}:{_companyId}:Both:{normalizedText}";

            // Cache'de var mi kontrol et
            if (_searchCache.TryGetValue(cacheKey, out var cached) && cached.Expiry > DateTime.Now)
            {
                // Returns the very List instance held in the cache, so every caller that hits this
                // entry before it expires receives the same object.
                return cached.Result;
            }

            using (var context = new SuiteDbContext(_connectionString))
            {
                // Only firms whose Status is true are searched.
                var query = context.firms.Where(f => f.Status);

                if (_companyId.HasValue)
                {
                    query = query.Where(f => f.CompanyId == _companyId.Value);
                }

                if (!string.IsNullOrWhiteSpace(normalizedText))
                {
                    // A firm matches when the text appears anywhere in its code, title or contact
                    // person, compared in lower case. For example, "ltd" matches a firm titled
                    // "ABC LTD".
                    query = query.Where(f =>
                        (f.Code != null && f.Code.ToLower().Contains(normalizedText)) ||
                        (f.Definition != null && f.Definition.ToLower().Contains(normalizedText)) ||
                        (f.ContactPerson != null && f.ContactPerson.ToLower().Contains(normalizedText)));
                }

                // Sorting by code, then by title, before Take decides which 100 rows are kept when
                // more match. The limit also bounds the size of the cached list.
                var result = query
                    .OrderBy(f => f.Code)
                    .ThenBy(f => f.Definition)
                    .Take(100)
                    .ToList();
                
                // Cache'e kaydet
                _searchCache[cacheKey] = (result, DateTime.Now.Add(_cacheDuration));
                
                return result;
            }
        }

        /// <summary>
        /// These three accept a null item and return 0 or an empty string instead of throwing.
        /// </summary>
        public int GetId(Firm item) => item?.ID ?? 0;
        public string GetCode(Firm item) => item?.Code ?? string.Empty;
        public string GetDisplayText(Firm item) => item?.Definition ?? string.Empty;

        public void ConfigureGridColumns(DevExpress.XtraGrid.Views.Grid.GridView gridView)
        {
            // A null view is ignored.
            if (gridView == null) return;

            // Mevcut kolonları gizle
            foreach (DevExpress.XtraGrid.Columns.GridColumn col in gridView.Columns)
            {
                // Every column is hidden first, so any field missing from the list below stays out
                // of view.
                col.VisibleIndex = -1;
            }

            // Sadece bu kolonları göster
            var visibleColumns = new[]
            {
                ("Code", "Kod", 100),
                ("Definition", "Ünvan", 250),
                ("ContactPerson", "İlgili Kişi", 150),
                ("GSM", "Telefon", 120),
                ("Email", "E-Mail", 180)
            };

            // The array position becomes the VisibleIndex, so columns appear in the order Code,
            // Definition, ContactPerson, GSM, Email. A field with no matching grid column is
            // skipped.
            for (int i = 0; i < visibleColumns.Length; i++)
            {
                var (fieldName, caption, width) = visibleColumns[i];
                var column = gridView.Columns[fieldName];
                if (column != null)
                {
                    column.Caption = caption;
                    column.Width = width;
                    column.VisibleIndex = i;
                }
            }

            // With ColumnAutoWidth on, the grid stretches columns to fill its width, so the widths
            // above act as relative proportions.
            gridView.OptionsView.ColumnAutoWidth = true;
        }
        
        /// <summary>
        /// Cached sonuçları temizle
        /// </summary>
        public void ClearCache()
        {
            // Clears the static dictionary, dropping the cached firm searches of every
            // FirmLookupDataSource instance, not only this one.
            _searchCache.Clear();
        }
    }

    /// <summary>
    /// Ürün arama modu
    /// </summary>
    public enum ProductSearchMode
    {
        Code,       // Sadece kod
        Name,       // Sadece ad
        Both        // Her ikisi
    }

    /// <summary>
    /// Ürün lookup data source
    /// </summary>
    public class ProductLookupDataSource : ILookupDataSource<Product>
    {
        private readonly string _connectionString;
        /// <summary>
        /// Chooses which fields Search matches against. It is part of the cache key, so Code-only
        /// and Name-only searches for the same text are cached separately.
        /// </summary>
        private readonly ProductSearchMode _searchMode;
        /// <summary>
        /// Every query here compares CompanyId with this value, even when it has no value; there is
        /// no HasValue branch as in the firm source.
        /// </summary>
        private readonly int? _companyId;
        
        // Arama cache'i
        private static readonly Dictionary<string, (List<Product> Result, DateTime Expiry)> _searchCache
            = new Dictionary<string, (List<Product> Result, DateTime Expiry)>(StringComparer.OrdinalIgnoreCase);
        
        private static readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(5);

        public ProductLookupDataSource(string connectionString, ProductSearchMode searchMode = ProductSearchMode.Both, int? companyId = null)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _searchMode = searchMode;
            _companyId = companyId;
        }

        public Product GetById(int id)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // No Status filter applies, so an inactive product of the company is still
                // returned by ID.
                return context.products
                    .Where(p => p.CompanyId == _companyId)
                    .FirstOrDefault(p => p.ID == id);
            }
        }

        public Product GetByExactCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return null;

            using (var context = new SuiteDbContext(_connectionString))
            {
                // Code is tried first, then Name. Each is a separate query with the same company
                // filter, and both comparisons ignore case through ToLower.
                var result = context.products.Where(p => p.CompanyId == _companyId).FirstOrDefault(p =>
                    p.Code != null && p.Code.ToLower() == code.ToLower());
                
                if (result == null) {
                    result = context.products.Where(p => p.CompanyId == _companyId).FirstOrDefault(p =>
                        p.Name != null && p.Name.ToLower() == code.ToLower());
                }
                
                return result;
            }
        }

        public List<Product> Search(string searchText)
        {
            var normalizedText = searchText?.ToLower().Trim() ?? string.Empty;
            // For mode Code, companyId 3 and text " Bolt ", the key ends in ":Code:3:bolt".
            var cacheKey = $"{_connectionString.GetHashCode()}:{_searchMode}:{_companyId}:{normalizedText}";
            
            // Cache'de var mi kontrol et
            if (_searchCache.TryGetValue(cacheKey, out var cached) && cached.Expiry > DateTime.Now)
            {
                return cached.Result;
            }
            
            using (var context = new SuiteDbContext(_connectionString))
            {
                // Limits the search to active products of the configured company before any text
                // filter is applied.
                var query = context.products.Where(p => p.Status && p.CompanyId == _companyId);

                if (!string.IsNullOrWhiteSpace(normalizedText))
                {
                    // Runs only for non-blank text. The default branch shares the Both filter, so
                    // an undefined enum value searches both code and name.
                    switch (_searchMode)
                    {
                        case ProductSearchMode.Code:
                            query = query.Where(p => p.Code != null && p.Code.ToLower().Contains(normalizedText));
                            break;
                        case ProductSearchMode.Name:
                            query = query.Where(p => p.Name != null && p.Name.ToLower().Contains(normalizedText));
                            break;
                        case ProductSearchMode.Both:
                        default:
                            query = query.Where(p =>
                                (p.Code != null && p.Code.ToLower().Contains(normalizedText)) ||
                                (p.Name != null && p.Name.ToLower().Contains(normalizedText)));
                            break;
                    }
                }

                // Highest IDs come first, capped at 100. An empty text therefore yields the 100
                // active products with the highest IDs.
                var result = query.OrderByDescending(p => p.ID).Take(100).ToList();
                
                // Cache'e kaydet
                _searchCache[cacheKey] = (result, DateTime.Now.Add(_cacheDuration));
                
                return result;
            }
        }

        public int GetId(Product item) => item?.ID ?? 0;
        public string GetCode(Product item) => item?.Code ?? string.Empty;
        public string GetDisplayText(Product item) => item?.Name ?? string.Empty;

        public void ConfigureGridColumns(DevExpress.XtraGrid.Views.Grid.GridView gridView)
        {
            if (gridView == null) return;

            // ID gizli
            var idCol = gridView.Columns["ID"];
            if (idCol != null) idCol.Visible = false;

            // Only these four columns get captions and fixed positions 0 to 3. Columns not named
            // in this method keep whatever visibility they already had.
            var codeCol = gridView.Columns["Code"];
            if (codeCol != null)
            {
                codeCol.Caption = "Ürün Kodu";
                codeCol.VisibleIndex = 0;
                codeCol.Width = 120;
            }

            var nameCol = gridView.Columns["Name"];
            if (nameCol != null)
            {
                nameCol.Caption = "Ürün Adı";
                nameCol.VisibleIndex = 1;
                nameCol.Width = 250;
            }

            var priceCol = gridView.Columns["Price"];
            if (priceCol != null)
            {
                priceCol.Caption = "Fiyat";
                priceCol.VisibleIndex = 2;
                priceCol.Width = 100;
                priceCol.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
                // "n2" is the standard numeric format with group separators and two decimals, so
                // 1234.5 shows as 1,234.50 under an English culture.
                priceCol.DisplayFormat.FormatString = "n2";
            }

            var unitCol = gridView.Columns["Unit"];
            if (unitCol != null)
            {
                unitCol.Caption = "Birim";
                unitCol.VisibleIndex = 3;
                unitCol.Width = 80;
            }

            // Diğer alanları gizle
            var groupCol = gridView.Columns["GroupID"];
            if (groupCol != null) groupCol.Visible = false;

            var statusCol = gridView.Columns["Status"];
            if (statusCol != null) statusCol.Visible = false;

            // Auto width is turned off so that BestFitColumns sizes each visible column to its
            // content.
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.BestFitColumns();
        }
        
        /// <summary>
        /// Cached sonuçları temizle
        /// </summary>
        public void ClearCache()
        {
            // Clears the static dictionary shared by every ProductLookupDataSource instance.
            _searchCache.Clear();
        }
    }

    /// <summary>
    /// Hesap Kodu lookup button edit kontrolü
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    [System.ComponentModel.Description("Hesap planı arama ve seçim kontrolü")]
    public class AccountLookupButtonEdit : LookupButtonEdit<ChartOfAccount>
    {
        /// <summary>
        /// A non-generic subclass with a parameterless constructor. Together with
        /// ToolboxItem(true), this lets the ChartOfAccount lookup appear as a ready-made control in
        /// the Windows Forms toolbox.
        /// </summary>
        public AccountLookupButtonEdit()
        {
        }
    }

    /// <summary>
    /// Hesap Planı lookup data source - Hesap Kodu ve Hesap Adı araması yapar
    /// </summary>
    public class AccountLookupDataSource : ILookupDataSource<ChartOfAccount>
    {
        private readonly string _connectionString;
        /// <summary>
        /// When true (the default), Search returns only accounts with IsPostable set. GetById and
        /// GetByExactCode do not read this flag.
        /// </summary>
        private readonly bool _onlyPostable;
        
        // Arama cache'i
        private static readonly Dictionary<string, (List<ChartOfAccount> Result, DateTime Expiry)> _searchCache
            = new Dictionary<string, (List<ChartOfAccount> Result, DateTime Expiry)>(StringComparer.OrdinalIgnoreCase);
        
        private static readonly TimeSpan _cacheDuration = TimeSpan.FromMinutes(5);

        public AccountLookupDataSource(string connectionString, bool onlyPostable = true)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _onlyPostable = onlyPostable;
        }

        /// <summary>
        /// Cached sonuclari temizle
        /// </summary>
        public static void ClearSearchCache()
        {
            // Static, so cached account searches can be dropped without an instance. The call
            // affects every AccountLookupDataSource.
            _searchCache.Clear();
        }

        /// <summary>
        /// Explicit interface implementation: ClearCache is reachable only through
        /// ILookupDataSource&lt;ChartOfAccount&gt;, and it forwards to the static method.
        /// </summary>
        void ILookupDataSource<ChartOfAccount>.ClearCache() => ClearSearchCache();

        public ChartOfAccount GetById(int id)
        {
            using (var context = new SuiteDbContext(_connectionString))
            {
                // No company or Status filter applies, so any account row with this ID is
                // returned.
                return context.chartOfAccounts.FirstOrDefault(a => a.ID == id);
            }
        }

        public ChartOfAccount GetByExactCode(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return null;

            using (var context = new SuiteDbContext(_connectionString))
            {
                // The company is read from MainForm.ActiveCompanyId on every call rather than
                // stored, so switching the active company changes later results. With no active
                // company, 0 is used.
                int companyId = MainForm.ActiveCompanyId ?? 0;
                var result = context.chartOfAccounts.FirstOrDefault(a =>
                    a.Code != null && a.Code.ToLower() == code.ToLower() && a.CompanyId == companyId && a.Status);

                if (result == null)
                {
                    result = context.chartOfAccounts.FirstOrDefault(a =>
                        a.Name != null && a.Name.ToLower() == code.ToLower() && a.CompanyId == companyId && a.Status);
                }

                return result;
            }
        }

        public List<ChartOfAccount> Search(string searchText)
        {
            var normalizedText = searchText?.ToLower().Trim() ?? string.Empty;
            // The key includes the active company, so results for one company are not served after
            // a switch to another. For company 2, postable-only and text "100", the key ends in
            // ":2:True:100".
            var cacheKey = $"{_connectionString.GetHashCode()}:{(MainForm.ActiveCompanyId ?? 0)}:{_onlyPostable}:{normalizedText}";

            // Cache'de var mi kontrol et
            if (_searchCache.TryGetValue(cacheKey, out var cached) && cached.Expiry > DateTime.Now)
            {
                return cached.Result;
            }

            using (var context = new SuiteDbContext(_connectionString))
            {
                int companyId = MainForm.ActiveCompanyId ?? 0;
                var query = context.chartOfAccounts.Where(a => a.CompanyId == companyId && a.Status);

                if (_onlyPostable)
                {
                    // Excludes accounts whose IsPostable is false.
                    query = query.Where(a => a.IsPostable);
                }

                if (!string.IsNullOrWhiteSpace(normalizedText))
                {
                    query = query.Where(a =>
                        (a.Code != null && a.Code.ToLower().Contains(normalizedText)) ||
                        (a.Name != null && a.Name.ToLower().Contains(normalizedText)));
                }

                // Results are ordered by account code, and at most 100 rows are kept.
                var result = query
                    .OrderBy(a => a.Code)
                    .Take(100)
                    .ToList();
                
                // Cache'e kaydet
                _searchCache[cacheKey] = (result, DateTime.Now.Add(_cacheDuration));
                
                return result;
            }
        }

        public int GetId(ChartOfAccount item) => item?.ID ?? 0;
        public string GetCode(ChartOfAccount item) => item?.Code ?? string.Empty;
        public string GetDisplayText(ChartOfAccount item) => item?.Name ?? string.Empty;

        public void ConfigureGridColumns(DevExpress.XtraGrid.Views.Grid.GridView gridView)
        {
            if (gridView == null) return;

            // ID gizli
            var idCol = gridView.Columns["ID"];
            if (idCol != null) idCol.Visible = false;

            // Hesap Kodu
            var codeCol = gridView.Columns["Code"];
            if (codeCol != null)
            {
                codeCol.Caption = "Hesap Kodu";
                codeCol.VisibleIndex = 0;
                codeCol.Width = 120;
            }

            // Hesap Adı
            var nameCol = gridView.Columns["Name"];
            if (nameCol != null)
            {
                nameCol.Caption = "Hesap Adı";
                nameCol.VisibleIndex = 1;
                nameCol.Width = 250;
            }

            // Hesap Türü
            var accountTypeCol = gridView.Columns["AccountType"];
            if (accountTypeCol != null)
            {
                accountTypeCol.Caption = "Tür";
                accountTypeCol.VisibleIndex = 2;
                accountTypeCol.Width = 100;
            }

            // Diğer alanları gizle
            string[] hiddenFields = { "ParentId", "AccountGroup", "Level", "Nature", "IsPostable", "CompanyId", "Status", "CreateDate", "UpdateDate" };
            // Each listed field is hidden if the grid has that column; names with no column are
            // skipped.
            foreach (var field in hiddenFields)
            {
                var col = gridView.Columns[field];
                if (col != null) col.Visible = false;
            }

            // Auto width is turned off so that BestFitColumns sizes the visible columns to their
            // content.
            gridView.OptionsView.ColumnAutoWidth = false;
            gridView.BestFitColumns();
        }
    }
}
