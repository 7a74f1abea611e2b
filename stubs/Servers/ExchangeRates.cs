// Stand-in for the two exchange-rate sources the program reads (see Program.cs): the TCMB daily bulletin and the ECB
// reference rates, in their own XML formats, with fixed rates for every working day.
using System.Globalization;
using System.Net;
using System.Text;

static class ExchangeRates
{
    // code, Turkish name, TCMB unit, TCMB forex buying/selling, banknote buying/selling (TRY per unit), ECB rate (per 1 EUR)
    private static readonly (string Code, string Name, int Unit, decimal ForexBuying, decimal ForexSelling, decimal BanknoteBuying, decimal BanknoteSelling, decimal PerEuro)[] RatesTable =
    {
        ("USD", "ABD DOLARI", 1, 38.5000m, 38.5694m, 38.4731m, 38.6273m, 1.0883m),
        ("EUR", "EURO", 1, 41.9000m, 41.9755m, 41.8707m, 42.0385m, 1m),
        ("GBP", "İNGİLİZ STERLİNİ", 1, 48.6000m, 48.8534m, 48.5660m, 48.9267m, 0.8621m),
        ("CHF", "İSVİÇRE FRANGI", 1, 44.1000m, 44.3824m, 44.0558m, 44.4490m, 0.9501m),
        ("JPY", "JAPON YENİ", 100, 26.0000m, 26.1725m, 25.8316m, 26.3464m, 162.50m),
    };

    private const decimal TryPerEuro = 41.9000m;

    /// <summary>today.xml, or yyyyMM/ddMMyyyy.xml; weekend days have no bulletin.</summary>
    public static void Tcmb(HttpListenerContext context, string file)
    {
        DateTime day;
        // Only weekends lack a bulletin here, whereas TCMB also publishes none on Turkish public
        // holidays.
        if (file.Equals("today.xml", StringComparison.OrdinalIgnoreCase))
            day = LastWorkingDay(DateTime.Today);
        else if (!TryParseTcmbFile(file, out day) || IsWeekend(day))
        {
            Reply(context, 404, "text/html", "<html><body>Not Found</body></html>");
            return;
        }

        var xml = new StringBuilder();
        xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
        xml.Append($"<Tarih_Date Tarih=\"{day:dd.MM.yyyy}\" Date=\"{day.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)}\" Bulten_No=\"{day:yyyy}/{day.DayOfYear}\">\n");
        int order = 0;
        foreach (var r in RatesTable)
        {
            if (r.Code == "TRY") continue;
            xml.Append($"  <Currency CrossOrder=\"{order++}\" Kod=\"{r.Code}\" CurrencyCode=\"{r.Code}\">\n");
            xml.Append($"    <Unit>{r.Unit}</Unit>\n    <Isim>{r.Name}</Isim>\n    <CurrencyName>{r.Code}</CurrencyName>\n");
            xml.Append($"    <ForexBuying>{Num(r.ForexBuying)}</ForexBuying>\n    <ForexSelling>{Num(r.ForexSelling)}</ForexSelling>\n");
            xml.Append($"    <BanknoteBuying>{Num(r.BanknoteBuying)}</BanknoteBuying>\n    <BanknoteSelling>{Num(r.BanknoteSelling)}</BanknoteSelling>\n");
            // The cross rates are left empty here, whereas TCMB fills them in.
            xml.Append("    <CrossRateUSD/>\n    <CrossRateOther/>\n  </Currency>\n");
        }
        xml.Append("</Tarih_Date>\n");
        Reply(context, 200, "application/xml; charset=utf-8", xml.ToString());
    }

    /// <summary>eurofxref-daily.xml (the last working day) or eurofxref-hist-90d.xml (the working days of 90 days).</summary>
    public static void Ecb(HttpListenerContext context, string file)
    {
        IEnumerable<DateTime> days;
        // Only weekends are skipped here, whereas the ECB also publishes no rates on TARGET
        // holidays.
        if (file.Equals("eurofxref-daily.xml", StringComparison.OrdinalIgnoreCase))
            days = new[] { LastWorkingDay(DateTime.Today) };
        else if (file.Equals("eurofxref-hist-90d.xml", StringComparison.OrdinalIgnoreCase))
            days = Enumerable.Range(0, 90).Select(i => DateTime.Today.AddDays(-i)).Where(d => !IsWeekend(d));
        else
        {
            Reply(context, 404, "text/html", "<html><body>Not Found</body></html>");
            return;
        }

        var xml = new StringBuilder();
        xml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
        xml.Append("<gesmes:Envelope xmlns:gesmes=\"http://www.gesmes.org/xml/2002-08-01\" xmlns=\"http://www.ecb.int/vocabulary/2002-08-01/eurofxref\">\n");
        xml.Append("  <gesmes:subject>Reference rates</gesmes:subject>\n  <gesmes:Sender><gesmes:name>European Central Bank</gesmes:name></gesmes:Sender>\n  <Cube>\n");
        foreach (var day in days)
        {
            xml.Append($"    <Cube time=\"{day:yyyy-MM-dd}\">\n");
            foreach (var r in RatesTable.Where(r => r.Code != "EUR"))
                xml.Append($"      <Cube currency=\"{r.Code}\" rate=\"{Num(r.PerEuro)}\"/>\n");
            xml.Append($"      <Cube currency=\"TRY\" rate=\"{Num(TryPerEuro)}\"/>\n");
            xml.Append("    </Cube>\n");
        }
        xml.Append("  </Cube>\n</gesmes:Envelope>\n");
        Reply(context, 200, "application/xml; charset=utf-8", xml.ToString());
    }

    private static bool TryParseTcmbFile(string file, out DateTime day)
    {
        day = default;
        var parts = file.Split('/');
        if (parts.Length != 2 || !parts[1].EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) return false;
        return DateTime.TryParseExact(parts[1].Substring(0, parts[1].Length - 4), "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out day)
            && parts[0] == day.ToString("yyyyMM", CultureInfo.InvariantCulture);
    }

    private static bool IsWeekend(DateTime day) => day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday;

    private static DateTime LastWorkingDay(DateTime day)
    {
        while (IsWeekend(day)) day = day.AddDays(-1);
        return day.Date;
    }

    private static string Num(decimal value) => value.ToString("0.0000", CultureInfo.InvariantCulture);

    private static void Reply(HttpListenerContext context, int status, string contentType, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
