// Stand-in for the program's update server (see Program.cs): update-info.json (UpdateService, setting UpdateInfoUrl) names
// one release, whose zip is made here at start: a folder WelroRex-<version> with a release note, as the updater
// (005_WelroRexUpdater) unpacks it over the program's folder. The json carries the zip's SHA-256, which the program checks.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

static class Updates
{
    public const string LatestVersion = "99.1.0";
    private static readonly string ZipName = $"WelroRex-{LatestVersion}.zip";
    private static readonly byte[] Zip = MakeZip();

    private static byte[] MakeZip()
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            var entry = zip.CreateEntry($"WelroRex-{LatestVersion}/WelroRex.ReleaseNotes.txt");
            using var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false));
            writer.Write($"WelroRex {LatestVersion}\nGüncelleme sunucusu stand-in paketi.\n");
        }
        return ms.ToArray();
    }

    /// <summary>/updates/api/update-info.json and /updates/WelroRex-&lt;version&gt;.zip</summary>
    public static void Handle(HttpListenerContext context, string file, int port)
    {
        if (file.Equals("api/update-info.json", StringComparison.OrdinalIgnoreCase))
        {
            var info = new
            {
                LatestVersion,
                DownloadUrl = $"http://127.0.0.1:{port}/updates/{ZipName}",
                ReleaseNotes = $"WelroRex {LatestVersion}\n- Güncelleme sunucusu stand-in sürümü.",
                IsRequired = false,
                MinRequiredVersion = "1.0.0",
                Sha256Hash = Convert.ToHexString(SHA256.HashData(Zip)).ToLowerInvariant(),
                SqlMigrationsIncluded = Array.Empty<string>()
            };
            Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonSerializer.Serialize(info)));
        }
        else if (file.Equals(ZipName, StringComparison.OrdinalIgnoreCase))
            Reply(context, 200, "application/zip", Zip);
        else
            Reply(context, 404, "application/json; charset=utf-8", Encoding.UTF8.GetBytes("{\"error\":\"not found\"}"));
    }

    private static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
