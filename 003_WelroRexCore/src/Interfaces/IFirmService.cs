using System.Collections.Generic;
using WelroRex.Core.Entities;

namespace WelroRex.Core.Interfaces
{
    /// <summary>
    /// Firma servis interface'i
    /// </summary>
    public interface IFirmService
    {
        /// <summary>
        /// ID'ye göre firma yükler.
        /// </summary>
        /// <param name="firmId">Firma ID</param>
        /// <param name="companyId">Şirket ID (opsiyonel — multi-tenant güvenlik: WHERE koşuluna eklenir)</param>
        Firm LoadFirm(int firmId, int? companyId = null);

        /// <summary>
        /// Yeni firma kaydeder - Insert veya Update.
        /// </summary>
        int SaveFirm(Firm firm);

        /// <summary>
        /// Validation yapar.
        /// </summary>
        List<string> ValidateFirm(Firm firm);
    }
}
