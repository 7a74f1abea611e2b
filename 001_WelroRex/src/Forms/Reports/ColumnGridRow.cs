namespace WelroRex.Forms.Reports
{
    /// <summary>
    /// Rapor grid kolon satiri - Veritabaninda JSON olarak saklanan kolon tanimlari.
    /// </summary>
    public class ColumnGridRow
    {
        /// <summary> Veritabani kolon adi </summary>
        public string Field { get; set; }

        /// <summary> Gorunen baslik metni </summary>
        public string Caption { get; set; }

        /// <summary> Gorunur/gizli </summary>
        public bool Visible { get; set; } = true;

        /// <summary> Kolon genisligi (piksel) </summary>
        public int Width { get; set; } = 100;

        /// <summary> Veri tipi format: Numeric, DateTime, String </summary>
        public string FormatType { get; set; }

        /// <summary> Format string: N2, dd.MM.yyyy, HH:mm, %50 </summary>
        public string FormatString { get; set; }

        /// <summary> Hizalama: None, Near, Center, Far </summary>
        public string Alignment { get; set; }

        /// <summary> Ozet tipi: None, Sum, Count, Min, Max, Average </summary>
        public string SummaryType { get; set; }

        /// <summary> Ozet format: Km: {0:N2} </summary>
        public string SummaryFormat { get; set; }

        /// <summary> Renk kurali JSON: {rule:"Contains",value:"MALI",color:255} </summary>
        public string ColorRuleJson { get; set; }
    }
}
