namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Rapor filtre satiri - Veritabaninda JSON olarak saklanan filtre tanimlari.
    /// </summary>
    public class FilterGridRow
    {
        /// <summary> Parametre adi (ornek: period, status) </summary>
        public string Key { get; set; }

        /// <summary> Gorunen etiket (ornek: Donem:, Durum:) </summary>
        public string Label { get; set; }

        /// <summary> Filtre turu: text, combo, date, lookup, check, daterange </summary>
        public string Type { get; set; }

        /// <summary> Veri tipi: int, string, decimal, date, bool </summary>
        public string DataType { get; set; }

        /// <summary> Zorunlu mu? </summary>
        public bool Required { get; set; }

        /// <summary> Varsayilan deger (placeholder) </summary>
        public string DefaultValue { get; set; }

        /// <summary> SQL'de kullanilacak kosul (ornek: pd.EvrakNo LIKE @evrakNo) </summary>
        public string SqlCondition { get; set; }

        /// <summary> Check=false iken kullanilacak SQL kosulu </summary>
        public string SqlConditionAlt { get; set; }

        /// <summary> SQL'de true iken normal, false iken negate (NOT) kullanilir mi? </summary>
        public bool ApplyWhenTrue { get; set; }

        /// <summary> Filtrenin sorgunun sonunda C# tarafinda uygulanip uygulanmayacagi (cascaded subquery durumlari icin) </summary>
        public bool PostFilter { get; set; } = false;

        /// <summary> Text box icin ipucu (ornek: "Evrak No girin...") </summary>
        public string Placeholder { get; set; }

        /// <summary> Lookup icin SQL sorgusu (ornek: SELECT ID, Name FROM Materials WHERE IsActive = 1) </summary>
        public string LookupSql { get; set; }

        /// <summary> Lookup icin gorunen alan adi </summary>
        public string LookupDisplayMember { get; set; }

        /// <summary> Lookup icin deger alan adi </summary>
        public string LookupValueMember { get; set; }

        /// <summary> Lookup sorgusuna eklenecek veri kapsami filtresi </summary>
        public string LookupDataScopeFilter { get; set; }

        /// <summary> Lookup icin JSON formati ColumnGridRow array </summary>
        public string LookupColumnsJson { get; set; }

        /// <summary> Combo secenekleri: deger1;deger2;deger3 </summary>
        public string ComboItems { get; set; }

        /// <summary> Minimum deger kontrolu </summary>
        public decimal MinValue { get; set; }

        /// <summary> Maksimum deger kontrolu </summary>
        public decimal MaxValue { get; set; } = decimal.MaxValue;

        /// <summary> Sablon degistirme tanimlari (JSON) </summary>
        public string TemplateReplacementsJson { get; set; }
    }
}
