using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Migrations;
using System.Data.Entity;
using WelroRex.Core.Entities;
using WelroRex.Core.Interfaces;
using WelroRex.Data;

namespace WelroRex.Business.Services
{
    /// <summary>
    /// Firma kaynak kart servis siniri. Save/Get/Validate operasyonlari Business
    /// katmaninda toplanarak UI'dan context erisimi ayrilmistir.
    /// </summary>
    public class FirmService : IFirmService
    {
        private readonly string _connectionString;

        public FirmService(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Belirtilen firm id icin tek bir firma getirir. Opsiyonel companyId filtresi ile
        /// yalnizca o sirkete ait firmalari getirebilir.
        /// </summary>
        public Firm LoadFirm(int firmId, int? companyId = null)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                // AsNoTracking leaves the returned firm untracked and the context is disposed on
                // return, so edits must be saved back through SaveFirm.
                var query = ctx.firms.AsNoTracking()
                    .Where(f => f.ID == firmId);
                // A firm that belongs to another company returns null, the same as an unknown id.
                if (companyId.HasValue)
                    query = query.Where(f => f.CompanyId == companyId.Value);
                return query.FirstOrDefault();
            }
        }

        /// <summary>
        /// Firma kaydi ekler (ID = 0) veya gunceller (ID > 0). DbSetMigrationsExtensions.AddOrUpdate
        /// ile upsert gerceklestirilir.
        /// Donus degeri kaydedilen firmanin ID'sidir (yeni kayitta atanan gercek PK burada doner).
        /// </summary>
        public int SaveFirm(Firm firm)
        {
            using (var ctx = new SuiteDbContext(_connectionString))
            {
                ctx.firms.AddOrUpdate(firm);
                // SaveChanges writes the generated key back into firm.ID, so the ID is read only
                // after this call.
                ctx.SaveChanges();
                return firm.ID;
            }
        }

        public List<string> ValidateFirm(Firm firm)
        {
            var errors = new List<string>();
            // Returning early keeps Definition from being read on a null firm. An empty list means
            // the firm is valid.
            if (firm == null) { errors.Add("Firma bilgisi bos olamaz."); return errors; }
            if (string.IsNullOrWhiteSpace(firm.Definition))
                errors.Add("Firma unvani bos olamaz.");
            return errors;
        }
    }
}
