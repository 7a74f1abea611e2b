// Part of the DevExpress stand-in (stubs/DevExpress): the namespace DevExpress.Utils.Extensions, which
// BakiyeYaslandirmaRaporForm imports.
namespace DevExpress.Utils.Extensions
{
    public static partial class CollectionExtensions
    {
    }
}
