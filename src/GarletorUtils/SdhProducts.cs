/*
 * Defines product and product-type records as plain settable properties with no checks, and looks
 * up products in the list held in GarletorCache.Products. GetProductName and GetProductDescription
 * both go through GetProduct, so all three use the same matching rule.
 */
using GarletorUtils.Enums;

namespace GarletorUtils
{
    public class SdhProduct
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsHidden { get; set; }
    }

    public class SdhProductType
    {
        public int ProductTypeID { get; set; }
        public ProductTypeTypes ProductTypeType { get; set; }
        public int MaxPax { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>Look-ups of GarletorCache.Products by ID; an unknown ID gives null, or "" for its texts.</summary>
    public static class SdhProducts
    {
        public static SdhProduct GetProduct(int pProductID)
        {
            return GarletorCache.Products.Find(p => p.ProductID == pProductID);
        }

        public static string GetProductName(int pProductID)
        {
            SdhProduct lProduct = GetProduct(pProductID);
            // Only a missing product maps to ""; a found product whose Name is null still returns
            // null.
            return lProduct == null ? "" : lProduct.Name;
        }

        public static string GetProductDescription(int pProductID)
        {
            SdhProduct lProduct = GetProduct(pProductID);
            // As with the name, a found product with a null Description returns null, not "".
            return lProduct == null ? "" : lProduct.Description;
        }
    }
}
