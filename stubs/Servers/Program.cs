// Stand-in for the outside HTTP servers WelroRex talks to, for runs and tests on this machine (127.0.0.1 only).
// None of the real services can be reached here; each route below answers only as far as the program calls it.
//   /api/license/*  the licence server: refuses every request (403), so the program's own offline trial path runs.
//   /tcmb/kurlar/*  the Turkish central bank's daily rate bulletins (TcmbProvider, setting TcmbRatesUrl): today.xml and
//                   yyyyMM/ddMMyyyy.xml in TCMB's XML; no bulletin (404) on Saturdays and Sundays, as there.
//   /ecb/eurofxref/* the ECB's euro reference rates (EcbProvider, setting EcbRatesUrl): eurofxref-daily.xml and
//                   eurofxref-hist-90d.xml in the ECB's gesmes XML, working days only.
//                   Both serve the same fixed rates every working day (RatesTable below), dated with the day asked for.
//   /updates/*      the update server (UpdateService, setting UpdateInfoUrl): api/update-info.json and the zip it names
//                   (Updates.cs).
//   /jira/*         Jira's REST API (JiraService, parameter JIRA_URL = http://127.0.0.1:<port>/jira): creates the issues
//                   the feedback screen sends, takes their attachments (Jira.cs).
//   /izibiz/*       the İzibiz e-document provider's REST API (IzibizRestEDocumentProviderClient, e-document setting
//                   ServiceUrl = http://127.0.0.1:<port>/izibiz): keeps what is sent, gives statuses, offers inbox
//                   documents, takes accept/reject responses (EDocuments.cs).
// Usage: WelroRex.StandInServers [port]   (default 18080; the program's App.config points at http://127.0.0.1:18080)
using System.Net;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"WelroRex stand-in servers listening on http://127.0.0.1:{port}/");

while (true)
{
    var context = await listener.GetContextAsync();
    _ = Task.Run(() => Handle(context));
}

static void Handle(HttpListenerContext context)
{
    string path = context.Request.Url.AbsolutePath;
    try
    {
        if (path.StartsWith("/api/license/", StringComparison.OrdinalIgnoreCase))
            Reply(context, 403, "{\"error\":\"license server stand-in: request refused\"}");
        else if (path.StartsWith("/tcmb/kurlar/", StringComparison.OrdinalIgnoreCase))
            ExchangeRates.Tcmb(context, path.Substring("/tcmb/kurlar/".Length));
        else if (path.StartsWith("/ecb/eurofxref/", StringComparison.OrdinalIgnoreCase))
            ExchangeRates.Ecb(context, path.Substring("/ecb/eurofxref/".Length));
        else if (path.StartsWith("/updates/", StringComparison.OrdinalIgnoreCase))
            Updates.Handle(context, path.Substring("/updates/".Length), context.Request.LocalEndPoint.Port);
        else if (path.StartsWith("/jira/", StringComparison.OrdinalIgnoreCase))
            Jira.Handle(context, path.Substring("/jira/".Length));
        else if (path.StartsWith("/izibiz/", StringComparison.OrdinalIgnoreCase))
            EDocuments.Handle(context, path.Substring("/izibiz/".Length));
        else
            Reply(context, 404, "{\"error\":\"not found\"}");
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine($"{path}: {ex.Message}");
        try { Reply(context, 500, "{\"error\":\"stand-in error\"}"); } catch { }
    }
}

static void Reply(HttpListenerContext context, int status, string json)
{
    byte[] body = Encoding.UTF8.GetBytes(json);
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.ContentLength64 = body.Length;
    context.Response.OutputStream.Write(body, 0, body.Length);
    context.Response.Close();
}
