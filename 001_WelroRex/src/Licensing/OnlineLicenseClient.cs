/*
 * Talks to the license server over HTTP with JSON bodies, using one shared client with a 10-second
 * timeout and a base address from app settings. Every call builds its request through
 * CreateRequest, which throws when no address is configured, and then blocks on the result.
 * RequestTrial turns any failure into null. FetchLicense returns null for any status other than
 * 200 but lets transport errors escape. RecordActivation throws on any non-success status.
 */
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;

namespace WelroRex.Licensing
{
    /// <summary>
    /// Lisans sunucusu istemcisi. Adres App.config'deki "LicenseServerUrl" ayarıdır.
    /// </summary>
    public static class OnlineLicenseClient
    {
        /// <summary>
        /// IsWithinGracePeriod uses this as the number of days a last successful verification stays
        /// acceptable.
        /// </summary>
        private const int GracePeriodDays = 7;
        /// <summary>
        /// A single static client is reused for all requests; each request waits at most 10
        /// seconds.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// A missing setting becomes an empty string, and a trailing slash is trimmed so the paths,
        /// which start with "/", join with a single slash.
        /// </summary>
        private static string ServerUrl => (ConfigurationManager.AppSettings["LicenseServerUrl"] ?? "").TrimEnd('/');

        /// <summary>
        /// Sunucudan bu makine için imzalı trial lisansı ister. Sunucu vermezse ya da erişilemezse null döner
        /// (uygulama yerel trial ile devam eder).
        /// </summary>
        public static LicenseInfo RequestTrial(string machineId)
        {
            try
            {
                // Any exception here becomes null, including a missing address, a timeout, a bad
                // JSON body or a non-200 reply.
                return Send(HttpMethod.Post, "/api/license/trial", new { MachineId = machineId });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Makinenin güncel lisansını sunucudan okur; sunucu lisans vermezse null döner, erişim hatasında fırlatır.
        /// </summary>
        public static LicenseInfo FetchLicense(string machineId)
        {
            // The machine ID is escaped into a single path segment; null becomes an empty segment.
            return Send(HttpMethod.Get, "/api/license/" + Uri.EscapeDataString(machineId ?? ""), null);
        }

        /// <summary>
        /// Aktivasyonu sunucuya kaydeder; sunucu kabul etmezse fırlatır.
        /// </summary>
        public static void RecordActivation(string licenseId, string machineId)
        {
            using (var response = _http.SendAsync(CreateRequest(HttpMethod.Post, "/api/license/activation",
                new { LicenseId = licenseId, MachineId = machineId })).Result)
            {
                // Any non-2xx reply throws HttpRequestException, so the caller knows the
                // activation was not recorded.
                response.EnsureSuccessStatusCode();
            }
        }

        public static bool IsWithinGracePeriod(DateTime lastVerifiedUtc)
        {
            // For example, a verification 6.5 days ago gives true and one exactly 7 days ago gives
            // false. A timestamp in the future gives a negative span and therefore true.
            return (DateTime.UtcNow - lastVerifiedUtc).TotalDays < GracePeriodDays;
        }

        private static LicenseInfo Send(HttpMethod method, string path, object body)
        {
            using (var response = _http.SendAsync(CreateRequest(method, path, body)).Result)
            {
                // Only 200 OK is deserialized; other statuses, including other 2xx codes, yield
                // null.
                if (response.StatusCode != HttpStatusCode.OK)
                    return null;
                return JsonConvert.DeserializeObject<LicenseInfo>(response.Content.ReadAsStringAsync().Result);
            }
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string path, object body)
        {
            // This throws before any network traffic, which is why RequestTrial's catch also
            // covers an unconfigured address.
            if (string.IsNullOrEmpty(ServerUrl))
                throw new InvalidOperationException("Lisans sunucusu adresi (LicenseServerUrl) tanımlı değil.");
            var request = new HttpRequestMessage(method, ServerUrl + path);
            // A GET passes a null body, so no content is attached.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return request;
        }
    }
}
