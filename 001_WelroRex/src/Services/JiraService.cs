/*
 * Creates Jira issues from user feedback and checks that the configured Jira account can be
 * reached. CreateFromConfig reads the connection values from the parameters table and returns
 * either a ready service or null. CreateIssueAsync builds a REST v2 issue body, posts it, then
 * attaches any screenshot to the new issue, while TestConnectionAsync asks Jira for the current
 * user. Every request goes through a fresh client from CreateClient carrying Basic credentials
 * built from the e-mail and API token. Both async methods turn failures into a result or false
 * instead of throwing.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelroRex.Core.Entities;
using WelroRex.Data;
using WelroRex.Helpers;
using WelroRex.Services.Interfaces;

namespace WelroRex.Services
{
    /// <summary>
    /// Geri bildirimleri Jira'da kayıt (issue) olarak açar (Jira REST API v2, e-posta + API token ile Basic kimlik doğrulama).
    /// Bağlantı ayarları Bravatix_Parameters tablosundaki JIRA_URL, JIRA_EMAIL, JIRA_API_TOKEN, JIRA_PROJECT_KEY değerleridir.
    /// </summary>
    public class JiraService : IJiraService
    {
        private readonly string _baseUrl;
        private readonly string _email;
        private readonly string _apiToken;
        private readonly string _projectKey;

        public JiraService(string baseUrl, string email, string apiToken, string projectKey)
        {
            // Nulls become empty strings and the trailing slash is removed, so the REST paths
            // appended later join with exactly one slash.
            _baseUrl = (baseUrl ?? "").Trim().TrimEnd('/');
            _email = email ?? "";
            _apiToken = apiToken ?? "";
            _projectKey = projectKey ?? "";
        }

        /// <summary>
        /// Jira ayarlarını veritabanından okur; adres, API anahtarı veya proje kodu boşsa null döner (yapılandırılmamış).
        /// </summary>
        public static JiraService CreateFromConfig()
        {
            try
            {
                using (var context = new SuiteDbContext(MainForm.ConnectionString))
                {
                    // ToList runs the query before ToDictionary builds the lookup in memory; two
                    // rows with the same code would make ToDictionary throw, which the catch below
                    // turns into null.
                    var codes = new[] { "JIRA_URL", "JIRA_EMAIL", "JIRA_API_TOKEN", "JIRA_PROJECT_KEY" };
                    var values = context.parameters
                        .Where(p => codes.Contains(p.Code))
                        .ToList()
                        .ToDictionary(p => p.Code, p => (p.Value ?? "").Trim());

                    // A missing parameter reads as empty, the same as a blank one.
                    string Get(string code) => values.TryGetValue(code, out var v) ? v : "";

                    // E-mail is not required here; an empty one still yields a service whose
                    // credentials are just ":" followed by the token.
                    if (string.IsNullOrEmpty(Get("JIRA_URL")) || string.IsNullOrEmpty(Get("JIRA_API_TOKEN"))
                        || string.IsNullOrEmpty(Get("JIRA_PROJECT_KEY")))
                        return null;

                    return new JiraService(Get("JIRA_URL"), Get("JIRA_EMAIL"), Get("JIRA_API_TOKEN"), Get("JIRA_PROJECT_KEY"));
                }
            }
            catch (Exception ex)
            {
                // Database or configuration errors are logged and treated as "not configured"
                // rather than raised to the caller.
                AppLogger.Error("JiraService.CreateFromConfig", ex);
                return null;
            }
        }

        /// <summary>
        /// A new client for each operation, disposed by the caller's using block, carrying this
        /// instance's credentials.
        /// </summary>
        private HttpClient CreateClient()
        {
            var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
            // The Basic header value is the base64 of "email:token" encoded as UTF-8.
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_email + ":" + _apiToken));
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }

        public async Task<JiraCreateResult> CreateIssueAsync(Feedback feedback)
        {
            try
            {
                var description = new StringBuilder();
                // The free-text description comes first, then a separator and the environment
                // details; the license line is added only when present.
                description.AppendLine(feedback.Description ?? "");
                description.AppendLine();
                description.AppendLine("----");
                description.AppendLine("Versiyon: " + feedback.AppVersion);
                description.AppendLine("Machine ID: " + feedback.MachineId);
                description.AppendLine("Kullanıcı: " + feedback.UserLogin);
                description.AppendLine("Firma: " + feedback.CompanyName);
                if (!string.IsNullOrEmpty(feedback.LicenseInfo))
                    description.AppendLine("Lisans: " + feedback.LicenseInfo);

                var body = new JObject
                {
                    ["fields"] = new JObject
                    {
                        ["project"] = new JObject { ["key"] = _projectKey },
                        ["summary"] = feedback.Title,
                        ["description"] = description.ToString(),
                        ["issuetype"] = new JObject { ["name"] = feedback.FeedbackType == FeedbackType.Bug ? "Bug" : "Task" },
                        ["labels"] = new JArray("WelroRex", feedback.FeedbackType.ToString())
                    }
                };

                using (var client = CreateClient())
                {
                    var content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync(_baseUrl + "/rest/api/2/issue", content);
                    var text = await response.Content.ReadAsStringAsync();
                    // On failure, Jira's status code and response body go into ErrorMessage so the
                    // caller can show why the request was refused.
                    if (!response.IsSuccessStatusCode)
                    {
                        return new JiraCreateResult
                        {
                            Success = false,
                            ErrorMessage = "Jira " + (int)response.StatusCode + ": " + text
                        };
                    }

                    // The key Jira returns is used both for the attachment URL and for the browse
                    // link.
                    var key = (string)JObject.Parse(text)["key"];

                    // Ekran görüntüsü varsa kayda ek olarak yükle
                    if (feedback.Screenshot != null && feedback.Screenshot.Length > 0)
                    {
                        var form = new MultipartFormDataContent();
                        var file = new ByteArrayContent(feedback.Screenshot);
                        file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                        form.Add(file, "file", "screenshot.png");
                        var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/rest/api/2/issue/" + key + "/attachments") { Content = form };
                        // Jira's attachment endpoint requires this header with the no-check value.
                        request.Headers.Add("X-Atlassian-Token", "no-check");
                        var attach = await client.SendAsync(request);
                        // A failed upload only logs a warning; the issue already exists, so the
                        // result still reports success.
                        if (!attach.IsSuccessStatusCode)
                            AppLogger.Warning("JiraService.CreateIssue", "Ekran görüntüsü eklenemedi: " + (int)attach.StatusCode);
                    }

                    return new JiraCreateResult
                    {
                        Success = true,
                        IssueKey = key,
                        IssueUrl = _baseUrl + "/browse/" + key
                    };
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error("JiraService.CreateIssue", ex);
                // Network errors, timeouts and unparsable responses all end here with Success
                // false and the exception message.
                return new JiraCreateResult { Success = false, ErrorMessage = ex.Message };
            }
        }

        public async Task<bool> TestConnectionAsync()
        {
            try
            {
                using (var client = CreateClient())
                {
                    // Success means the URL was reachable and the e-mail and token were accepted;
                    // any exception also gives false.
                    var response = await client.GetAsync(_baseUrl + "/rest/api/2/myself");
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Warning("JiraService.TestConnection", ex.Message);
                return false;
            }
        }
    }
}
