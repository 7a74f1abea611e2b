using System.ComponentModel;
using WelroRex.Core.Entities;

namespace WelroRex.Controls.Lookup
{
    /// <summary>
    /// Firm (Firma) tipi için özelleştirilmiş lookup buton edit kontrolü.
    /// Designer'da kullanmak için bu sınıfı kullanın.
    /// </summary>
    [ToolboxItem(true)]
    [Description("Firma arama ve seçim kontrolü")]
    public class FirmLookupButtonEdit : LookupButtonEdit<Firm>
    {
        /// <summary>
        /// A public parameterless constructor is required so the designer can create the control
        /// from the toolbox.
        /// </summary>
        public FirmLookupButtonEdit() : base()
        {
        }
    }
}
