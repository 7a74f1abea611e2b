/*
 * Serves bank records to a lookup editor, and each query opens and disposes its own SuiteDbContext
 * and keeps only rows of the company id given at construction. GetById and GetByExactCode resolve
 * one record, with the account number acting as the code. Search returns active records that match
 * the text, ordered by bank name. GetId, GetCode and GetDisplayText turn a record into the values
 * the editor shows, and ConfigureGridColumns arranges the drop-down grid.
 */
using DevExpress.XtraGrid.Views.Grid;
using WelroRex.Core.Entities;
using WelroRex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
namespace WelroRex.Controls.Lookup;

/// <summary>
/// Banka hesapları için LookupEdit data source implementasyonu.
/// </summary>
public class BankLookupDataSource : ILookupDataSource<Bank>
{
    private readonly string _connectionString;
    /// <summary>
    /// Every query compares CompanyId with this value, so records of other companies never come
    /// back.
    /// </summary>
    private readonly int? _companyId;

    public BankLookupDataSource(string connectionString, int? companyId = null)
    {
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        _companyId = companyId;
    }

    public Bank? GetById(int id)
    {
        using var db = new SuiteDbContext(_connectionString);
        // Unlike Search, this does not check Status, so an inactive bank is still resolved by its
        // id.
        return db.banks.Where(b => b.CompanyId == _companyId).FirstOrDefault(b => b.ID == id);
    }

    public Bank? GetByExactCode(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return null;

        using var db = new SuiteDbContext(_connectionString);
        // Both sides are lowercased, so "ab12" matches a stored "AB12". A bank with no account
        // number can never match.
        return db.banks.Where(b => b.CompanyId == _companyId).FirstOrDefault(b => b.AccountNumber != null && b.AccountNumber.ToLower() == code.ToLower());
    }

    public List<Bank> Search(string searchText)
    {
        using var db = new SuiteDbContext(_connectionString);

        var query = db.banks.Where(x => x.Status && x.CompanyId == _companyId);

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            var lowerSearch = searchText.ToLower();
            // The lowered text is matched as a substring of any of three fields, so "12" finds a
            // bank whose account number or IBAN contains 12, even if its name does not.
            query = query.Where(b =>
                (b.BankName != null && b.BankName.ToLower().Contains(lowerSearch)) ||
                (b.AccountNumber != null && b.AccountNumber.ToLower().Contains(lowerSearch)) ||
                (b.IBAN != null && b.IBAN.ToLower().Contains(lowerSearch)));
        }

        return query.OrderBy(b => b.BankName).ToList();
    }

    /// <summary>
    /// A null item maps to id 0, and the two mappers below return an empty string for it.
    /// </summary>
    public int GetId(Bank item) => item?.ID ?? 0;

    public string GetCode(Bank item) => item?.AccountNumber ?? string.Empty;

    public string GetDisplayText(Bank item) => item?.BankName ?? string.Empty;

    public void ConfigureGridColumns(GridView gridView)
    {
        if (gridView == null) return;

        // Columns are found by property name, and each step is skipped when its column is absent.
        var idColumn = gridView.Columns["ID"];
        if (idColumn != null) idColumn.Visible = false;

        var bankNameColumn = gridView.Columns["BankName"];
        if (bankNameColumn != null)
        {
            bankNameColumn.Caption = "Banka Adı";
            bankNameColumn.VisibleIndex = 0;
        }

        var accountColumn = gridView.Columns["AccountNumber"];
        if (accountColumn != null)
        {
            accountColumn.Caption = "Hesap No";
            accountColumn.VisibleIndex = 1;
        }

        var ibanColumn = gridView.Columns["IBAN"];
        if (ibanColumn != null)
        {
            ibanColumn.Caption = "IBAN";
            ibanColumn.VisibleIndex = 2;
        }

        // Runs after the captions and positions above are set.
        gridView.BestFitColumns();
    }

    public void ClearCache()
    {
    }
}
