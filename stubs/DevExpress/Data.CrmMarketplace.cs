// Part of the DevExpress stand-in (stubs/DevExpress): the namespace DevExpress.Data.ChartDataSources, which the
// marketplace store list (MarketplaceStoreListForm) names in a using directive without calling any of its types.
namespace DevExpress.Data.ChartDataSources
{
    /// <summary>Makes the namespace exist, so that the using directive resolves; nothing calls it.</summary>
    internal static class NamespaceAnchor
    {
    }
}
