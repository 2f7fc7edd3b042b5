namespace TalmeLin.Core.Report;

/// <summary>
/// An installed security product as Windows Security Center lists it
/// (root\SecurityCenter2: displayName and productState).
/// </summary>
public sealed record SecurityProductInfo(string DisplayName, uint ProductState);

/// <summary>What a product's state says: whether it is on, and whether its definitions are current.</summary>
public sealed record SecurityProductSummary(string Name, bool Enabled, bool DefinitionsUpToDate);

/// <summary>Reads the facts Security Center packs into a product's state value.</summary>
public static class SecurityProductMapper
{
    /// <summary>
    /// The state holds three bytes: the product type, the real-time scanner byte (0x10 set when
    /// on; its low bit marks a product Windows itself owns) and the definitions byte (0x00 up
    /// to date, 0x10 out of date). 0x061100 is Windows' own product, on, with current definitions.
    /// </summary>
    public static SecurityProductSummary Summarize(SecurityProductInfo product) =>
        new(product.DisplayName,
            Enabled: (product.ProductState & 0x1000) != 0,
            DefinitionsUpToDate: (product.ProductState & 0x10) == 0);
}
