using System;
using System.Collections.Generic;
using MainData.Classes;

namespace MainData
{
    /// <summary>Maps a product id to the GUID of the installed product.</summary>
    public class ProductGuidGetter
    {
        private readonly List<ProductInfo> products;

        public ProductGuidGetter(List<ProductInfo> products)
        {
            this.products = products ?? new List<ProductInfo>();
        }

        /// <summary>The product's GUID, or <see cref="Guid.Empty"/> for an unknown id such as -1.</summary>
        public Guid GetGuidForProduct(int productId)
        {
            foreach (ProductInfo product in products)
            {
                if (product.Id == productId)
                {
                    return product.GUID;
                }
            }
            return Guid.Empty;
        }
    }
}
