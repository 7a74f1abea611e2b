using System.Drawing;
using System.IO;

namespace WelroRex.Properties
{
    /// <summary>
    /// Uygulamanın kaynakları. Özgün projenin Resources.resx dosyası depoda yok: AppIcon, gömülü
    /// Properties/AppIcon.ico dosyasından okunan boş bir yer tutucu simgedir.
    /// </summary>
    internal class Resources
    {
        private static Icon _appIcon;

        internal static Icon AppIcon
        {
            get
            {
                if (_appIcon == null)
                {
                    using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("WelroRex.Properties.AppIcon.ico"))
                    {
                        _appIcon = new Icon(stream);
                    }
                }
                return _appIcon;
            }
        }
    }
}
