/*
 * Builds the flattened component list of a product. Each child found under the master product
 * number is added, followed by that child's own components with quantities multiplied by the
 * child's quantity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AcombaService.DAO;
using AcombaService.SDK;
using AcoSDK;

namespace AcombaService.Model.Products
{
    public class RelatedProduct : BaseEntity
    {
        public Product Product { get; set; }

        public double Quantity{ get; set; }

        public static List<RelatedProduct> GetByProductNumber(string number, string language)
        {
            var components = new Components();

            components.Key_CoMasterProductNumber = number;

            var result = new List<RelatedProduct>();
            // If no components record matches the master number, the returned list is empty.
            if (components.FindKey(1, true) == AcombaStatus.SUCCESS)
            {
                int i=1;
                // Children are read from slot 1 upward until a child number is null, and a child
                // whose product cannot be found is skipped. Example: A needs 2 of B and B needs 3
                // of C, so A's list holds B with quantity 2 and C with quantity 6.
                while(components.get_CoChildProductNumber(i) != null)
                {
                    var relProduct = new RelatedProduct();
                    relProduct.Quantity = components[i];
                    // Children are built with their own components, already flattened, so the
                    // multiply below reaches every level.
                    relProduct.Product = Product.CreateFromAcomba(ProductDAO.Instance.GetAcoProductByNumber(components.get_CoChildProductNumber(i)),language, true);

                    if (relProduct.Product == null)
                    {
                        i++;
                        continue;
                    }
                    result.Add(relProduct);

                    if (relProduct.Product.RelatedProducts != null && relProduct.Product.RelatedProducts.Count > 0)
                    {
                        // Scaled copies, so the child's own list keeps its per-child quantities.
                        foreach (var part in relProduct.Product.RelatedProducts)
                        {
                            result.Add(new RelatedProduct { Product = part.Product, Quantity = part.Quantity * relProduct.Quantity });
                        }
                    }
                    
                    

                    i++;
                }
                
            }
            return result;
        }
    }
}
