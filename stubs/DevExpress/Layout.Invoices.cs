// Part of the DevExpress stand-in (stubs/DevExpress), written from WelroRex's callers: layout members the invoice
// screen (InvoiceProcessForm) calls: a new item placed beside another, and the customization form's
// design-time position (kept; the stand-in has no customization form).
using System.Drawing;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout
{
    public partial class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    public partial class LayoutControlGroup
    {
        /// <summary>Creates an item and places it beside (or above/below) baseItem.</summary>
        public LayoutControlItem AddItem(BaseLayoutItem baseItem, InsertType insertType)
        {
            var item = new LayoutControlItem();
            AddItem(item, baseItem, insertType);
            return item;
        }
    }
}
