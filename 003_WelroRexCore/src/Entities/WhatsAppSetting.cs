/*
 * Holds WhatsApp API connection settings, optionally scoped to one company through a nullable
 * company key.
 */
namespace WelroRex.Core.Entities
{
    public class WhatsAppSetting
    {
        public int ID { get; set; }
        public string ApiToken { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Defaults to true, so new settings start enabled.
        /// </summary>
        public bool IsEnabled { get; set; } = true;
        public string BaseUrl { get; set; }
        public int? CompanyId { get; set; }
    }
}
