using System;
using System.Collections.Generic;

namespace WelroRex.Core.Models
{
    public class ReportFilterDef
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }       // text|numeric|money|radio|combo|lookup|date|daterange|checkbox|yearsplit
        public string DataType { get; set; }    // string|int|decimal|datetime|html
        public bool Required { get; set; }
        public string DefaultValue { get; set; }  // "today","thisweek","thismonth","thisyear","lastweek","lastmonth","lastyear", or literal
        public string SqlCondition { get; set; }  // @Param1 placeholder yerine gerçek param adı
        public string SqlConditionAlt { get; set; }
        public ReportLookupDef LookupSource { get; set; }
        public string[] ComboItems { get; set; }
        public bool PostFilter { get; set; }
        public bool ApplyWhenTrue { get; set; }
        public string Placeholder { get; set; }
        public decimal MinValue { get; set; }
        /// <summary>
        /// MinValue defaults to 0 and MaxValue to decimal.MaxValue, so an unset range runs from
        /// zero upward.
        /// </summary>
        public decimal MaxValue { get; set; } = decimal.MaxValue;
        /// <summary>
        /// Each dictionary maps a {{KEY}} placeholder to the text that replaces it.
        /// </summary>
        public Dictionary<string, string>[] TemplateReplacements { get; set; } // {{KEY}} => value pairs per TemplateReplacements config
    }

    public class ReportLookupDef
    {
        public string Sql { get; set; }
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public ReportLookupColumn[] Columns { get; set; }
        /// <summary>
        /// "sales" ise rapor admini girişindeyken UserScopedFirms filtresinde satış scope'u
        /// (1/6/13), "brands" ise marka scope'u (1/2/13) kullanılır. Lookup Sql'indeki
        /// [[FirmScopeFilter]] placeholder'ı bu scope'un Firma_Tip listesi SQL tamsayı
        /// sabitine replace edilir. Boş bırakılırsa hiçbir filtre uygulanmaz.
        /// </summary>
        public string DataScopeFilter { get; set; }
    }

    /// <summary>
    /// Width has no default here and is 0 unless set, unlike ReportColumnDef's 100.
    /// </summary>
    public class ReportLookupColumn
    {
        public string Field { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
    }

    public class ReportColumnDef
    {
        public string Field { get; set; }
        public string Caption { get; set; }
        /// <summary>
        /// With the defaults of 100 here and Visible true, a column given only Field and Caption is
        /// shown at width 100.
        /// </summary>
        public int Width { get; set; } = 100;
        public string FormatType { get; set; }     // Date|DateTime|Numeric|Percent|Currency|Custom
        public string FormatString { get; set; }
        public string Alignment { get; set; }      // near|center|far
        public string SummaryType { get; set; }    // None|Sum|Avg|Count|Min|Max
        public string SummaryFormat { get; set; }  // "{0:n2}"
        public ReportColorRule ColorRule { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ReportColorRule
    {
        public string SourceField { get; set; }   // color is computed from this other numeric column
        public ReportColorStyle Positive { get; set; }
        public ReportColorStyle Negative { get; set; }
    }

    public class ReportColorStyle
    {
        public string ForeColor { get; set; }    // "#ef4444", "Red", etc.
        public bool Bold { get; set; }
    }
}
