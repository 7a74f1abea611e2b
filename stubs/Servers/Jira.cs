// Stand-in for Jira's REST API (see Program.cs), as far as the feedback screen's JiraService calls it, under /jira
// (the Jira address setting JIRA_URL is then http://127.0.0.1:<port>/jira): Basic authentication required (401 without);
//   POST rest/api/2/issue                      creates an issue in the project named, key <PROJECT>-<n> (201)
//   POST rest/api/2/issue/<key>/attachments    takes an attachment (X-Atlassian-Token: no-check)
//   GET  rest/api/2/issue/<key>                the issue as received, with its attachments' count (for checks)
//   GET  rest/api/2/myself                     the caller, for a connection test
// Issues are kept in memory while the stand-in runs.
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

static class Jira
{
    private static readonly ConcurrentDictionary<string, JsonObject> Issues = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<string, int> Attachments = new(StringComparer.OrdinalIgnoreCase);
    private static int _next;

    public static void Handle(HttpListenerContext context, string path)
    {
        var request = context.Request;
        var auth = request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            Reply(context, 401, new JsonObject { ["errorMessages"] = new JsonArray("Authentication required") });
            return;
        }
        // Any Basic credentials are accepted and only the user name is kept, whereas Jira checks
        // the password and answers 401 on a wrong one.
        string user = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())).Split(':')[0];

        if (request.HttpMethod == "GET" && path == "rest/api/2/myself")
        {
            Reply(context, 200, new JsonObject { ["emailAddress"] = user, ["active"] = true });
            return;
        }
        if (request.HttpMethod == "POST" && path == "rest/api/2/issue")
        {
            JsonObject fields;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                fields = JsonNode.Parse(reader.ReadToEnd())?["fields"] as JsonObject;
            var project = (string)fields?["project"]?["key"];
            var summary = (string)fields?["summary"];
            if (string.IsNullOrWhiteSpace(project) || string.IsNullOrWhiteSpace(summary) || fields["issuetype"]?["name"] == null)
            {
                Reply(context, 400, new JsonObject { ["errors"] = new JsonObject { ["summary"] = "project, summary and issuetype are required" } });
                return;
            }
            // One counter serves every project, so keys run A-1, B-2, whereas Jira numbers each
            // project's issues separately.
            int id = 10000 + Interlocked.Increment(ref _next);
            string key = $"{project.ToUpperInvariant()}-{id - 10000}";
            Issues[key] = new JsonObject { ["id"] = id.ToString(), ["key"] = key, ["fields"] = fields.DeepClone(), ["reporter"] = user };
            string self = $"{request.Url.GetLeftPart(UriPartial.Authority)}/jira/rest/api/2/issue/{id}";
            Reply(context, 201, new JsonObject { ["id"] = id.ToString(), ["key"] = key, ["self"] = self });
            return;
        }
        var parts = path.Split('/');
        if (parts.Length >= 5 && parts[0] == "rest" && parts[3] == "issue" && Issues.TryGetValue(parts[4], out var issue))
        {
            if (request.HttpMethod == "POST" && parts.Length == 6 && parts[5] == "attachments")
            {
                if (request.Headers["X-Atlassian-Token"] != "no-check")
                {
                    Reply(context, 403, new JsonObject { ["errorMessages"] = new JsonArray("XSRF check failed") });
                    return;
                }
                // The upload is discarded and the reply always names screenshot.png, whereas Jira
                // returns the stored attachment under its own file name.
                request.InputStream.CopyTo(Stream.Null);
                Attachments.AddOrUpdate(parts[4], 1, (_, n) => n + 1);
                Reply(context, 200, new JsonArray(new JsonObject { ["filename"] = "screenshot.png" }));
                return;
            }
            if (request.HttpMethod == "GET" && parts.Length == 5)
            {
                var copy = (JsonObject)issue.DeepClone();
                copy["attachments"] = Attachments.TryGetValue(parts[4], out var n) ? n : 0;
                Reply(context, 200, copy);
                return;
            }
        }
        Reply(context, 404, new JsonObject { ["errorMessages"] = new JsonArray("Issue does not exist") });
    }

    private static void Reply(HttpListenerContext context, int status, JsonNode json)
    {
        byte[] body = Encoding.UTF8.GetBytes(json.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
