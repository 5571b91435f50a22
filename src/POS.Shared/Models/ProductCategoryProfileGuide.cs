/*
 * Supplies the setup text for product categories under one business profile: the category name in
 * singular and plural, page title, description, field label and search placeholder, two lists of
 * suggested names, and a readiness message. The static For method is the only way a guide is built
 * here. It upper-cases the profile code and picks one of five fixed profiles, or a generic retail
 * set for anything else. Every call constructs a fresh record, so nothing is cached or shared
 * between callers.
 */
namespace POS.Shared.Models;

/// <summary>
/// The nine values are positional and immutable. Record equality compares the two suggestion lists
/// by reference, not by their contents, so a guide should not be used as a key or compared with ==
/// expecting matching text.
/// </summary>
public sealed record ProductCategoryProfileGuide(
    string Singular,
    string Plural,
    string PageTitle,
    string Description,
    string ProductFieldLabel,
    string ProductFieldPlaceholder,
    IReadOnlyList<string> MainSuggestions,
    IReadOnlyList<string> SubSuggestions,
    string ReadinessDescription)
{
    /// <summary>
    /// Matching ignores case through ToUpperInvariant but does not trim. For example, "bakery" and
    /// "Bakery" both select the bakery set. " bakery" with a leading space, or an unlisted code
    /// such as "PHARMACY", gets the generic product set.
    /// </summary>
    public static ProductCategoryProfileGuide For(string profileCode)
    {
        // A null code never throws: the null-conditional call yields null, which matches no
        // constant and falls to the discard arm. MOBILE_ELECTRONICS, GARMENTS and STATIONERY share
        // the singular, plural and field label, so those three can only be told apart by title,
        // description, suggestions and readiness text.
        return profileCode?.ToUpperInvariant() switch
        {
            "RESTAURANT_CAFE" => new(
                "menu category",
                "menu categories",
                "Menu Categories",
                "Organize dishes and beverages for menus, Food POS, KOT routing, pricing, and reports.",
                "Menu category",
                "Search starters, beverages, desserts...",
                ["Food", "Beverages", "Desserts"],
                ["Starters", "Soups", "Main Course", "Rice & Biryani", "Hot Beverages", "Cold Beverages", "Desserts"],
                "Create at least one active menu category containing an active product."),
            "BAKERY" => new(
                "bakery category",
                "bakery categories",
                "Product & Menu Categories",
                "Organize bakery products for counter billing, menus, production, batches, and reports.",
                "Bakery category",
                "Search cakes, breads, pastries...",
                ["Cakes", "Breads", "Pastries"],
                ["Birthday Cakes", "Wedding Cakes", "Cookies", "Muffins", "Savories", "Fresh Breads"],
                "Create at least one active bakery category containing an active product."),
            "MOBILE_ELECTRONICS" => new(
                "inventory category",
                "inventory categories",
                "Mobile & Electronics Categories",
                "Organize devices and accessories for Retail POS, IMEI inventory, purchasing, warranty, and reports.",
                "Inventory category",
                "Search smartphones, chargers, audio...",
                ["Mobiles", "Accessories", "Electronics"],
                ["Smartphones", "Feature Phones", "Chargers", "Cables", "Earphones", "Smartwatches", "Power Banks"],
                "Create at least one active inventory category containing an active device or accessory."),
            "GARMENTS" => new(
                "inventory category",
                "inventory categories",
                "Fashion Categories",
                "Organize fashion products for Retail POS, size/colour inventory, purchasing, and reports.",
                "Inventory category",
                "Search men, women, kids, footwear...",
                ["Men", "Women", "Kids"],
                ["Shirts", "T-Shirts", "Jeans", "Ethnic Wear", "Footwear", "Accessories"],
                "Create at least one active fashion category containing an active product."),
            "STATIONERY" => new(
                "inventory category",
                "inventory categories",
                "Stationery Categories",
                "Organize stationery for Retail POS, pack inventory, purchasing, institutional sales, and reports.",
                "Inventory category",
                "Search writing, paper, office supplies...",
                ["Writing", "Paper", "Office Supplies"],
                ["Pens", "Pencils", "Notebooks", "Printer Paper", "Art Supplies", "Files & Folders"],
                "Create at least one active stationery category containing an active product."),
            _ => new(
                "product category",
                "product categories",
                "Product Categories",
                "Organize products for Retail POS, inventory, purchasing, pricing, and reports.",
                "Product category",
                "Search product category...",
                ["Products", "Accessories", "Services"],
                ["New Arrivals", "Best Sellers", "Essentials", "Premium", "Value Packs"],
                "Create at least one active product category containing an active product.")
        };
    }
}
