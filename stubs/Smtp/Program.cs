// Stand-in for the mail (SMTP submission) server WelroRex sends its offers through (OfferShowForm,
// ManuelOfferProcessForm: System.Net.Mail.SmtpClient with the row MailAyarForm keeps), for runs and tests on this
// machine (127.0.0.1 only). No mail server can be reached here; this one answers as a submission server does:
//   EHLO offers STARTTLS (certificate from start.sh, trusted by the machine's and Mono's stores); AUTH LOGIN / PLAIN
//   only inside TLS, against one configured user and password (a wrong one: 535, as a real server refuses it);
//   MAIL FROM only after AUTH (530); DATA takes the message and stores it, as sent, as one .eml file in the mail folder.
// Usage: WelroRex.StandInSmtp <certificate.pfx>   Settings from the environment:
//   WELROREX_SMTP_PORT (18025), WELROREX_SMTP_USER (teklif@welrorex.test), WELROREX_SMTP_PASSWORD (MailSifre!2026),
//   WELROREX_SMTP_MAILDIR (<temp>/welrorex-smtp-mail).
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

int port = int.Parse(Environment.GetEnvironmentVariable("WELROREX_SMTP_PORT") ?? "18025");
string user = Environment.GetEnvironmentVariable("WELROREX_SMTP_USER") ?? "teklif@welrorex.test";
string password = Environment.GetEnvironmentVariable("WELROREX_SMTP_PASSWORD") ?? "MailSifre!2026";
string mailDir = Environment.GetEnvironmentVariable("WELROREX_SMTP_MAILDIR")
    ?? Path.Combine(Path.GetTempPath(), "welrorex-smtp-mail");
var certificate = X509CertificateLoader.LoadPkcs12FromFile(args[0], null);
Directory.CreateDirectory(mailDir);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"WelroRex SMTP stand-in on 127.0.0.1:{port}, user {user}, mail folder {mailDir}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() =>
    {
        try
        {
            using (client)
            {
                new SmtpSession(client.GetStream(), certificate, user, password, mailDir).Run();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("session: " + ex);
        }
    });
}

/// <summary>One client connection, command by command (RFC 5321, 3207 STARTTLS, 4954 AUTH).</summary>
class SmtpSession
{
    private const string Host = "smtp.welrorex.test";
    private readonly X509Certificate2 certificate;
    private readonly string user, password, mailDir;
    private Stream stream;
    private LineReader reader;
    private bool tls, authenticated, greeted;
    private string from;
    private readonly List<string> recipients = new List<string>();

    public SmtpSession(Stream stream, X509Certificate2 certificate, string user, string password, string mailDir)
    {
        this.stream = stream;
        this.certificate = certificate;
        this.user = user;
        this.password = password;
        this.mailDir = mailDir;
        reader = new LineReader(stream);
    }

    public void Run()
    {
        Reply("220 " + Host + " ESMTP WelroRex stand-in");
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            string verb = line.Split(' ')[0].ToUpperInvariant();
            string rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "EHLO":
                    greeted = true;
                    Reset();
                    // SIZE is advertised, but neither a SIZE parameter on MAIL FROM nor the length
                    // of the DATA block is checked against it here, while a server enforcing RFC
                    // 1870 refuses a larger message with 552.
                    var lines = new List<string> { Host + " hello " + rest, "SIZE 52428800", "8BITMIME" };
                    lines.Add(tls ? "AUTH LOGIN PLAIN" : "STARTTLS");
                    for (int i = 0; i < lines.Count; i++)
                        Reply("250" + (i < lines.Count - 1 ? "-" : " ") + lines[i]);
                    break;
                case "HELO":
                    greeted = true;
                    Reset();
                    Reply("250 " + Host);
                    break;
                case "STARTTLS":
                    if (tls) { Reply("503 5.5.1 TLS already active"); break; }
                    Reply("220 2.0.0 Ready to start TLS");
                    var ssl = new SslStream(stream, false);
                    ssl.AuthenticateAsServer(new SslServerAuthenticationOptions
                    {
                        ServerCertificate = certificate,
                        // Mono's SmtpClient asks for SslProtocols.Default (TLS 1.0) in STARTTLS: taken, as a submission
                        // server for older clients takes it; newer clients get TLS 1.2 / 1.3
#pragma warning disable SYSLIB0039
                        EnabledSslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12 | SslProtocols.Tls13
#pragma warning restore SYSLIB0039
                    });
                    stream = ssl;
                    reader = new LineReader(ssl);   // nothing read in plain text carries over (RFC 3207 4.2)
                    tls = true;
                    greeted = authenticated = false;
                    Reset();
                    break;
                case "AUTH":
                    Auth(rest);
                    break;
                case "MAIL":
                    if (!greeted) Reply("503 5.5.1 EHLO first");
                    else if (!authenticated) Reply("530 5.7.0 Authentication required");
                    else { Reset(); from = Address(rest); Reply("250 2.1.0 Ok"); }
                    break;
                case "RCPT":
                    if (from == null) Reply("503 5.5.1 MAIL first");
                    else { recipients.Add(Address(rest)); Reply("250 2.1.5 Ok"); }
                    break;
                case "DATA":
                    if (recipients.Count == 0) { Reply("503 5.5.1 RCPT first"); break; }
                    Reply("354 End data with <CR><LF>.<CR><LF>");
                    string file = Store(reader.ReadData());
                    Reply("250 2.0.0 Ok: queued as " + Path.GetFileNameWithoutExtension(file));
                    Reset();
                    break;
                case "RSET":
                    Reset();
                    Reply("250 2.0.0 Ok");
                    break;
                case "NOOP":
                    Reply("250 2.0.0 Ok");
                    break;
                case "QUIT":
                    Reply("221 2.0.0 Bye");
                    return;
                default:
                    Reply("502 5.5.2 Command not recognized");
                    break;
            }
        }
    }

    private void Auth(string rest)
    {
        var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (!tls) { Reply("538 5.7.11 Encryption required for requested authentication mechanism"); return; }
        if (authenticated) { Reply("503 5.5.1 Already authenticated"); return; }
        string name, secret;
        if (parts.Length > 0 && parts[0].ToUpperInvariant() == "PLAIN")
        {
            string blob = parts.Length > 1 ? parts[1] : Ask("");
            var fields = Decode(blob)?.Split('\0');
            if (fields == null || fields.Length != 3) { Reply("501 5.5.2 Cannot decode response"); return; }
            name = fields[1];
            secret = fields[2];
        }
        else if (parts.Length > 0 && parts[0].ToUpperInvariant() == "LOGIN")
        {
            name = Decode(parts.Length > 1 ? parts[1] : Ask("VXNlcm5hbWU6"));
            secret = Decode(Ask("UGFzc3dvcmQ6"));
            if (name == null || secret == null) { Reply("501 5.5.2 Cannot decode response"); return; }
        }
        else
        {
            Reply("504 5.5.4 Unrecognized authentication type");
            return;
        }
        authenticated = name == user && secret == password;
        Reply(authenticated ? "235 2.7.0 Authentication successful" : "535 5.7.8 Authentication credentials invalid");
    }

    private string Ask(string challenge)
    {
        Reply("334 " + challenge);
        return reader.ReadLine() ?? "";
    }

    private static string Decode(string base64)
    {
        try { return Encoding.UTF8.GetString(Convert.FromBase64String(base64)); }
        catch (FormatException) { return null; }
    }

    private static string Address(string arg)
    {
        int open = arg.IndexOf('<'), close = arg.IndexOf('>');
        return open >= 0 && close > open ? arg.Substring(open + 1, close - open - 1) : arg;
    }

    private string Store(byte[] data)
    {
        string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        string path = Path.Combine(mailDir, name + ".eml");
        string envelope = "Return-Path: <" + from + ">\r\nX-Envelope-To: " + string.Join(", ", recipients) + "\r\n";
        using (var file = File.Create(path + ".part"))
        {
            var head = Encoding.ASCII.GetBytes(envelope);
            file.Write(head, 0, head.Length);
            file.Write(data, 0, data.Length);
        }
        File.Move(path + ".part", path);
        Console.WriteLine("stored " + path);
        return path;
    }

    private void Reset()
    {
        from = null;
        recipients.Clear();
    }

    private void Reply(string text)
    {
        var bytes = Encoding.ASCII.GetBytes(text + "\r\n");
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
    }
}

/// <summary>Reads CRLF lines and the DATA block (to the lone ".", dot-unstuffed) from a stream, byte-exact.</summary>
class LineReader
{
    private readonly Stream stream;
    private readonly byte[] buffer = new byte[8192];
    private int start, end;

    public LineReader(Stream stream)
    {
        this.stream = stream;
    }

    public string ReadLine()
    {
        var bytes = ReadRawLine();
        return bytes == null ? null : Encoding.UTF8.GetString(bytes).TrimEnd('\r', '\n');
    }

    public byte[] ReadData()
    {
        var data = new MemoryStream();
        byte[] line;
        while ((line = ReadRawLine()) != null)
        {
            if (line.Length == 3 && line[0] == '.' && line[1] == '\r' && line[2] == '\n') break;
            int skip = line.Length > 0 && line[0] == '.' ? 1 : 0;
            data.Write(line, skip, line.Length - skip);
        }
        return data.ToArray();
    }

    private byte[] ReadRawLine()
    {
        var line = new MemoryStream();
        while (true)
        {
            if (start == end)
            {
                start = 0;
                end = stream.Read(buffer, 0, buffer.Length);
                if (end <= 0) { end = 0; return line.Length > 0 ? line.ToArray() : null; }
            }
            byte b = buffer[start++];
            line.WriteByte(b);
            if (b == '\n') return line.ToArray();
        }
    }
}
