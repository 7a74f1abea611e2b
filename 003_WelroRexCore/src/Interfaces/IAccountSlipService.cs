using System.Collections.Generic;
using WelroRex.Core.Entities;
using WelroRex.Core.Models;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Dekont (AccountSlip) servis interface'i.
    /// frmAccountSlip ekranı için iş mantığı.
    /// </summary>
    public interface IAccountSlipService
    {
        /// <summary>ID'ye göre dekont yükler.</summary>
        AccountSlip LoadAccountSlip(int slipId);

        /// <summary>Dekont hatlarını yükler.</summary>
        List<AccountSlipLine> LoadAccountSlipLines(int slipId);

        /// <summary>Dekont kaydeder (insert/update). approve=true ise onaylar.</summary>
        int SaveAccountSlip(AccountSlip header, List<AccountSlipLineDto> lines, bool approve, string userLogin, int? companyId);

        /// <summary>Kaydet öncesi validation. Dengeli borç/alacak kontrol eder.</summary>
        string ValidateAccountSlip(AccountSlip header, List<AccountSlipLineDto> lines);
    }
}
