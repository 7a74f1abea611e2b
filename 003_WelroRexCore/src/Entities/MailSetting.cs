/*
 * Holds outgoing mail server settings for a company: host, port, SSL flag, sender address and
 * password. The port defaults to 110 and SSL is on by default.
 */
namespace WelroRex.Core.Entities
{
    public class MailSetting
    {
        public int ID { get; set; }
        public string SMTP { get; set; }
        public int Port { get; set; } = 110;
        public bool EnableSSL { get; set; } = true;
        public string FromMail { get; set; }
        public string Password { get; set; }
        public int? CompanyId { get; set; }
    }
}
