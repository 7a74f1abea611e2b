// Stand-in for the İzibiz e-document provider's REST API (see Program.cs), as far as the program's
// IzibizRestEDocumentProviderClient calls it, under /izibiz (the e-document setting's ServiceUrl is then
// http://127.0.0.1:<port>/izibiz). Every call but the login needs the Bearer token the login gave.
//   POST v1/auth/token                          {username, password} -> {token, expiresIn}; 401 when either is empty
//   POST v1/documents/outgoing                  keeps the document sent (UBL in base64) -> {txnId, status: RECEIVED};
//                                               400 when the UBL is not XML or names another UUID, 409 on a UUID sent twice
//   POST v1/documents/outgoing/status           {documentType, uuids} -> the status of each: the first query after
//                                               sending gives SUCCEED (GİB 1300, final); unknown UUIDs are left out
//   GET  v1/documents/outgoing/<uuid>           the document as received (for checks)
//   GET  v1/documents/incoming?documentType=&limit=&unread=true   the user's unread inbox documents: each user gets,
//                                               at the first login, two invoices (TICARIFATURA, TEMELFATURA) and one
//                                               despatch advice from a supplier
//   POST v1/documents/incoming/mark-read        {documentType, uuids} marks them read
//   POST v1/documents/incoming/<uuid>/response  {responseType: KABUL|RED} -> {txnId}; 400 for a document that is not
//                                               a TICARIFATURA invoice, 409 when already answered
//   GET  v1/documents/incoming/<uuid>           the inbox document with its response (for checks)
//   GET  v1/documents/<outgoing|incoming>/<uuid>/view   the document as a small HTML page
//   GET  v1/users/aliases?documentType=         the registered users (alias list); GET v1/users/check?vkn= one of them
// Everything is kept in memory while the stand-in runs, per user name.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

static class EDocuments
{
    private sealed class Account
    {
        public readonly ConcurrentDictionary<string, JsonObject> Outgoing = new(StringComparer.OrdinalIgnoreCase);
        public readonly ConcurrentDictionary<string, JsonObject> Incoming = new(StringComparer.OrdinalIgnoreCase);
    }

    private static readonly ConcurrentDictionary<string, Account> Accounts = new(StringComparer.Ordinal);
    private static readonly ConcurrentDictionary<string, string> Tokens = new(StringComparer.Ordinal);
    private static int _txn;

    // The registered e-invoice / e-despatch users the alias list offers.
    private static readonly (string Vkn, string Title)[] Registered =
    {
        ("1234567890", "Örnek Tedarik A.Ş."),
        ("9876543210", "Deneme Gıda Ltd. Şti."),
        ("1111111111", "Test Mükellefi")
    };

    public static void Handle(HttpListenerContext context, string path)
    {
        var request = context.Request;
        if (request.HttpMethod == "POST" && path == "v1/auth/token")
        {
            var login = ReadJson(request);
            string user = (string)login?["username"];
            string password = (string)login?["password"];
            // Any non-blank user name and password log in here, and the name alone keys the
            // account, while the real service checks the password.
            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(password))
            {
                Reply(context, 401, new JsonObject { ["code"] = "AUTH", ["message"] = "Kullanıcı adı veya şifre hatalı." });
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = user;
            Accounts.GetOrAdd(user, NewAccount);
            Reply(context, 200, new JsonObject { ["token"] = token, ["expiresIn"] = 1800 });
            return;
        }

        var auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) || !Tokens.TryGetValue(auth.Substring(7).Trim(), out var userName))
        {
            Reply(context, 401, new JsonObject { ["code"] = "AUTH", ["message"] = "Oturum geçersiz." });
            return;
        }
        var account = Accounts.GetOrAdd(userName, NewAccount);
        var parts = path.Split('/');
        string query(string name) => request.QueryString[name];

        if (request.HttpMethod == "POST" && path == "v1/documents/outgoing")
        {
            var doc = ReadJson(request);
            string uuid = (string)doc?["uuid"];
            string error = CheckUbl(doc, uuid);
            if (error != null)
            {
                Reply(context, 400, new JsonObject { ["code"] = "SCHEMA", ["message"] = error });
                return;
            }
            doc["txnId"] = "IZB-" + Interlocked.Increment(ref _txn).ToString("D6");
            doc["status"] = "RECEIVED";
            doc["receivedAt"] = DateTime.Now.ToString("s");
            if (!account.Outgoing.TryAdd(uuid, doc))
            {
                Reply(context, 409, new JsonObject { ["code"] = "DUPLICATE", ["message"] = "Bu ETTN ile daha önce belge gönderildi: " + uuid });
                return;
            }
            Reply(context, 200, new JsonObject { ["txnId"] = (string)doc["txnId"], ["status"] = "RECEIVED", ["final"] = false });
            return;
        }
        if (request.HttpMethod == "POST" && path == "v1/documents/outgoing/status")
        {
            var body = ReadJson(request);
            var items = new JsonArray();
            foreach (var node in body?["uuids"] as JsonArray ?? new JsonArray())
            {
                if (!account.Outgoing.TryGetValue((string)node, out var doc))
                    continue;
                doc["status"] = "SUCCEED";
                items.Add(new JsonObject
                {
                    ["uuid"] = (string)doc["uuid"],
                    ["documentId"] = (string)doc["documentId"],
                    ["status"] = "SUCCEED",
                    ["statusDescription"] = "Belge alıcıya ulaştı",
                    ["gibStatusCode"] = "1300",
                    ["gibStatusDescription"] = "BAŞARIYLA TAMAMLANDI",
                    ["txnId"] = (string)doc["txnId"],
                    ["final"] = true,
                    ["success"] = true,
                    ["statusDate"] = DateTime.Now.ToString("s")
                });
            }
            Reply(context, 200, new JsonObject { ["items"] = items });
            return;
        }
        if (request.HttpMethod == "GET" && path == "v1/documents/incoming")
        {
            string type = query("documentType") ?? "INVOICE";
            int limit = int.TryParse(query("limit"), out var n) ? n : 100;
            bool unreadOnly = string.Equals(query("unread"), "true", StringComparison.OrdinalIgnoreCase);
            var items = new JsonArray();
            foreach (var doc in account.Incoming.Values.Where(d => (string)d["documentType"] == type && (!unreadOnly || !(bool)d["read"]))
                .OrderBy(d => (string)d["documentId"]).Take(limit))
                items.Add(doc.DeepClone());
            Reply(context, 200, new JsonObject { ["items"] = items });
            return;
        }
        if (request.HttpMethod == "POST" && path == "v1/documents/incoming/mark-read")
        {
            var body = ReadJson(request);
            foreach (var node in body?["uuids"] as JsonArray ?? new JsonArray())
                if (account.Incoming.TryGetValue((string)node, out var doc))
                    doc["read"] = true;
            Reply(context, 200, new JsonObject { ["result"] = "OK" });
            return;
        }
        if (parts.Length == 5 && parts[1] == "documents" && parts[2] == "incoming" && parts[4] == "response" && request.HttpMethod == "POST")
        {
            var body = ReadJson(request);
            string responseType = (string)body?["responseType"];
            if (!account.Incoming.TryGetValue(parts[3], out var doc))
            {
                Reply(context, 404, new JsonObject { ["code"] = "NOT_FOUND", ["message"] = "Belge bulunamadı: " + parts[3] });
                return;
            }
            if ((string)doc["documentType"] != "INVOICE" || (string)doc["profileId"] != "TICARIFATURA" || (responseType != "KABUL" && responseType != "RED"))
            {
                Reply(context, 400, new JsonObject { ["code"] = "RESPONSE", ["message"] = "Yalnızca ticari faturaya KABUL/RED yanıtı verilebilir." });
                return;
            }
            if (doc["response"] != null)
            {
                Reply(context, 409, new JsonObject { ["code"] = "ALREADY_RESPONDED", ["message"] = "Bu faturaya daha önce yanıt verildi." });
                return;
            }
            string txnId = "IZB-" + Interlocked.Increment(ref _txn).ToString("D6");
            doc["response"] = new JsonObject { ["responseType"] = responseType, ["description"] = (string)body["description"], ["txnId"] = txnId };
            Reply(context, 200, new JsonObject { ["txnId"] = txnId });
            return;
        }
        if (parts.Length >= 4 && parts[1] == "documents" && request.HttpMethod == "GET")
        {
            var store = parts[2] == "incoming" ? account.Incoming : parts[2] == "outgoing" ? account.Outgoing : null;
            if (store != null && store.TryGetValue(parts[3], out var doc))
            {
                if (parts.Length == 5 && parts[4] == "view")
                {
                    string html = "<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode((string)doc["documentId"]) + "</title></head><body>"
                        + "<h1>" + WebUtility.HtmlEncode((string)doc["documentId"]) + "</h1><p>ETTN: " + WebUtility.HtmlEncode((string)doc["uuid"]) + "</p>"
                        + "<p>" + WebUtility.HtmlEncode((string)doc["profileId"]) + " " + doc["payableAmount"] + " " + WebUtility.HtmlEncode((string)doc["currencyCode"]) + "</p></body></html>";
                    ReplyText(context, 200, "text/html; charset=utf-8", html);
                    return;
                }
                if (parts.Length == 4)
                {
                    Reply(context, 200, doc.DeepClone());
                    return;
                }
            }
            Reply(context, 404, new JsonObject { ["code"] = "NOT_FOUND", ["message"] = "Belge bulunamadı." });
            return;
        }
        if (request.HttpMethod == "GET" && (path == "v1/users/aliases" || path == "v1/users/check"))
        {
            string type = query("documentType") ?? "INVOICE";
            string vkn = query("vkn");
            var items = new JsonArray();
            foreach (var user in Registered.Where(r => vkn == null || r.Vkn == vkn))
            {
                string unit = type == "DESPATCHADVICE" ? "irsaliye" : "fatura";
                items.Add(new JsonObject { ["vkn"] = user.Vkn, ["documentType"] = type, ["aliasType"] = "PK", ["alias"] = $"urn:mail:{unit}pk@{user.Vkn}.example", ["title"] = user.Title, ["registerTime"] = "2020-01-02T00:00:00", ["active"] = true });
                items.Add(new JsonObject { ["vkn"] = user.Vkn, ["documentType"] = type, ["aliasType"] = "GB", ["alias"] = $"urn:mail:{unit}gb@{user.Vkn}.example", ["title"] = user.Title, ["registerTime"] = "2020-01-02T00:00:00", ["active"] = true });
            }
            Reply(context, 200, new JsonObject { ["items"] = items });
            return;
        }
        Reply(context, 404, new JsonObject { ["code"] = "NOT_FOUND", ["message"] = "not found" });
    }

    private static Account NewAccount(string user)
    {
        var account = new Account();
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        int serial = Math.Abs(user.GetHashCode() % 100000);
        void add(string type, string profile, string vkn, string title, decimal amount, int no)
        {
            string uuid = Guid.NewGuid().ToString("D");
            string prefix = type == "INVOICE" ? "ABC" : "IRS";
            account.Incoming[uuid] = new JsonObject
            {
                ["documentType"] = type,
                ["uuid"] = uuid,
                ["documentId"] = $"{prefix}{DateTime.Today.Year}{serial * 10 + no:D9}",
                ["senderVkn"] = vkn,
                ["senderTitle"] = title,
                ["receiverVkn"] = "1111111111",
                ["issueDate"] = today,
                ["profileId"] = profile,
                ["payableAmount"] = amount,
                ["currencyCode"] = "TRY",
                ["read"] = false
            };
        }
        add("INVOICE", "TICARIFATURA", "1234567890", "Örnek Tedarik A.Ş.", 1180.00m, 1);
        add("INVOICE", "TEMELFATURA", "9876543210", "Deneme Gıda Ltd. Şti.", 354.00m, 2);
        add("DESPATCHADVICE", "TEMELIRSALIYE", "1234567890", "Örnek Tedarik A.Ş.", 0m, 3);
        return account;
    }

    private static string CheckUbl(JsonObject doc, string uuid)
    {
        if (doc == null || string.IsNullOrWhiteSpace(uuid) || string.IsNullOrWhiteSpace((string)doc["documentId"]) || string.IsNullOrWhiteSpace((string)doc["receiverVkn"]))
            return "uuid, documentId ve receiverVkn zorunludur.";
        try
        {
            var xml = XDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)doc["content"] ?? "")));
            var ubluuid = xml.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "UUID")?.Value;
            return ubluuid == uuid ? null : "UBL içindeki UUID belgeyle aynı değil.";
        }
        catch (Exception ex) when (ex is FormatException || ex is System.Xml.XmlException)
        {
            return "Belge içeriği geçerli bir UBL değil: " + ex.Message;
        }
    }

    private static JsonObject ReadJson(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        string text = reader.ReadToEnd();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject;
    }

    private static void Reply(HttpListenerContext context, int status, JsonNode json)
    {
        ReplyText(context, status, "application/json; charset=utf-8", json.ToJsonString());
    }

    private static void ReplyText(HttpListenerContext context, int status, string contentType, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
