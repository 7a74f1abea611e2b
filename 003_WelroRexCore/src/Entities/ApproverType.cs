using System.ComponentModel;

namespace WelroRex.Core.Entities
{
    /// <summary>
    /// Onaycı tipi enum'u
    /// </summary>
    public enum ApproverType
    {
        /// <summary>
        /// Belirli kullanıcı
        /// </summary>
        [Description("Kullanıcı")]
        User = 0,

        /// <summary>
        /// Rol bazlı onay
        /// </summary>
        [Description("Rol")]
        Role = 1
    }
}
