// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: what the invoice and waybill
// lists (InvoiceListForm, WaybillListForm) call for their menu icons. No DevExpress code is used.
using DevExpress.Utils;

namespace DevExpress.Utils.Svg
{
    public partial class SvgBitmap
    {
        /// <summary>Draws the image at the size given; palette and skin options are the skin's (the stand-in has none).</summary>
        public System.Drawing.Image Render(System.Drawing.Size size, ISvgPaletteProvider paletteProvider, DefaultBoolean useSkinPalette, DefaultBoolean useStyledColors)
        {
            return Render(size);
        }
    }
}
