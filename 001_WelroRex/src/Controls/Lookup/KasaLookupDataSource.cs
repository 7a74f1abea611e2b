/*
 * Serves cash box records to a lookup editor in the same way as the bank source, with the code and
 * name of a cash box as its keys. Each call opens its own SuiteDbContext and filters by the
 * company id fixed at construction. Single-record reads accept inactive cash boxes, while Search
 * returns only those with Status set. Search orders its results by code rather than name. The grid
 * setup hides the id and shows code, name and currency in that order.
 */
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace WelroRex.Controls.Lookup;

/// <summary>
/// Kasa hesapları için LookupEdit data source implementasyonu.
/// </summary>
public class KasaLookupDataSource : ILookupDataSource<CashBox>
{
    private readonly string _connectionString;
    /// <summary>
    /// Compared with CompanyId in every query, which keeps each instance tied to one company.
    /// </summary>
    private readonly int? _companyId;

    public KasaLookupDataSource(string connectionString, int? companyId = null)
    {
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        _companyId = companyId;
    }

    public CashBox? GetById(int id)
    {
        using var db = new SuiteDbContext(_connectionString);
        // No Status check here, so a deactivated cash box still resolves by id.
        return db.cashBoxes.Where(k => k.CompanyId == _companyId).FirstOrDefault(k => k.ID == id);
    }

    public CashBox? GetByExactCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;

        using var db = new SuiteDbContext(_connectionString);
        // The match is whole-value and case-insensitive: "K01" finds a stored "k01" but not
        // "K010".
        return db.cashBoxes.Where(k => k.CompanyId == _companyId).FirstOrDefault(k => k.KasaCode != null && k.KasaCode.ToLower() == code.ToLower());
    }

    public List<CashBox> Search(string searchText)
    {
        using var db = new SuiteDbContext(_connectionString);

        var query = db.cashBoxes.Where(x => x.Status && x.CompanyId == _companyId);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var lowerSearch = searchText.ToLower();
            // Any substring of the code or name matches; for example "01" finds both "K01" and a
            // box named "Şube 01".
            query = query.Where(k =>
                (k.KasaCode != null && k.KasaCode.ToLower().Contains(lowerSearch)) ||
                (k.KasaName != null && k.KasaName.ToLower().Contains(lowerSearch)));
        }

        // Ordering by code keeps a list like K01, K02, K10 stable, since the comparison is on text
        // rather than number.
        return query.OrderBy(k => k.KasaCode).ToList();
    }

    /// <summary>
    /// A null item yields 0 here and empty strings in the code and text mappers.
    /// </summary>
    public int GetId(CashBox item) => item?.ID ?? 0;

    public string GetCode(CashBox item) => item?.KasaCode ?? string.Empty;

    public string GetDisplayText(CashBox item) => item?.KasaName ?? string.Empty;

    public void ConfigureGridColumns(GridView gridView)
    {
        // With no grid there is nothing to arrange.
        if (gridView == null) return;

        // ID kolonu gizle
        var idColumn = gridView.Columns["ID"];
        if (idColumn != null)
            idColumn.Visible = false;

        // Kasa Kodu kolonu
        var codeColumn = gridView.Columns["KasaCode"];
        if (codeColumn != null)
        {
            codeColumn.Caption = "Kasa Kodu";
            codeColumn.VisibleIndex = 0;
        }

        // Kasa Adı kolonu
        var nameColumn = gridView.Columns["KasaName"];
        if (nameColumn != null)
        {
            nameColumn.Caption = "Kasa Adı";
            nameColumn.VisibleIndex = 1;
        }

        // Para Birimi kolonu
        var currencyColumn = gridView.Columns["Currency"];
        if (currencyColumn != null)
        {
            currencyColumn.Caption = "Döviz";
            currencyColumn.VisibleIndex = 2;
        }

        gridView.BestFitColumns();
    }

    public void ClearCache()
    {
    }
}
