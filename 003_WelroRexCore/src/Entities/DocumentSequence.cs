/*
 * Keeps a numbering counter per document key and year. LastNumber holds the latest number recorded
 * and UpdateDate its last change. Nothing here enforces one row per key, year and company.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelroRex.Core.Entities
{
    [Table("Bravatix_DocumentSequences")]
    public class DocumentSequence
    {
        public int ID { get; set; }

        [DisplayName("Belge Anahtarı")]
        public string DocumentKey { get; set; }

        [DisplayName("Yıl")]
        public int Year { get; set; }

        [DisplayName("Son Numara")]
        public int LastNumber { get; set; }

        [DisplayName("Güncelleme Tarihi")]
        public DateTime UpdateDate { get; set; }

        public int? CompanyId { get; set; }
    }
}
