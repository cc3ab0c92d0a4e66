/*
 * Converts an Acomba SDK product record into the service's Product model, filling prices,
 * quantities, labels, tax data, and group, segment and supplier references. CreateFromAcomba wraps
 * CreateFromAcombaWithoutSpecItems and adds one variant Product per matching segment item row.
 * Each variant is built by a fresh call to CreateFromAcombaWithoutSpecItems. When related products
 * are requested, RelatedProduct.GetByProductNumber calls back into CreateFromAcomba for each
 * component, so conversion recurses through the component tree. Lookups go through the DAO
 * singletons. For SDK versions 22 and 33 and above, extra versioned records are read by the same
 * card position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using AcoSDK;
using AcombaService.DAO;
using AcombaService.SDK;
using AcombaService.Model.Taxes;

namespace AcombaService.Model.Products
{
    /// <summary>
    /// Quantity and cost fields mirror the SDK record. Fields filled only for newer SDK versions
    /// keep their defaults (0, false or null) otherwise.
    /// </summary>
    public class Product : BaseEntity
    {
        public string Code { get; set; }
        public string LabelFR { get; set; }
        public string LabelEN { get; set; }
        public string LabelES { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }
        public bool Taxable { get; set; }
        public EntityRef CategoryItem { get; set; }
        public List<RelatedProduct> RelatedProducts { get; set; }
        public List<Product> ProductItems { get; set; }
        public List<string> Specs { get; set; }
        public EntityRef ProductGroup { get; set; }
        public EntityRef TaxException { get; set; }
        public double QtyOnHand { get; set; }
        public double QtyOrdered { get; set; }
        public double QtyBidded { get; set; }
        public double QtyReserved { get; set; }
        public double QtyPurchasing { get; set; }
        public double AvailableQty { get; set; }
        public double DemoQty { get; set; }
        public double QtyUnderRepair { get; set; }
        public bool TaxesIncluded { get; set; }
        public bool ProductSegment { get; set; }
        public EntityRef Segment { get; set; }
        public int SegmentNumber { get; set; }
        public bool HasSerialNumber { get; set; }
        public bool SerialNumberRequired { get; set; }
        public string LongUnitCode { get; set; }
        public string UnitCode { get; set; }
        public string Location { get; set; }
        public string Upc { get; set; }
        public bool VariableUPC { get; set; }
        public string SortKey1 { get; set; }
        public string SortKey2 { get; set; }
        public string Comments { get; set; }
        public bool ShowComment { get; set; }
        public bool PrintCommentInTransactions { get; set; }
        public double LastCost { get; set; }
        public double AverageCost { get; set; }
        public double TotalOnHand { get; set; }
        public double TotalOrdered { get; set; }
        public double TotalBidded { get; set; }
        public double TotalReserved { get; set; }
        public double TotalPurchasing { get; set; }
        public double TotalAvailableQty { get; set; }
        public double ReorderPoint { get; set; }
        public double MaximumQty { get; set; }
        public bool ProductBoAllowed { get; set; }
        public bool BoAllowed { get; set; }
        public int Delivery { get; set; }
        /// <summary>
        /// Backing list for ProductSuppliers, created on first read, so callers and the supplier
        /// loop can add to it without a null check. The property has no setter.
        /// </summary>
        private List<EntityRef> _productSuppliers;
        public List<EntityRef> ProductSuppliers
        {
            get
            {
                return _productSuppliers ?? (_productSuppliers = new List<EntityRef>());
            }
        }
        /// <summary>
        /// Prices and costs at or above this value become 0 on conversion. For example, a selling
        /// price of 10000000 becomes 0, while 9999999.99 is kept.
        /// </summary>
        public static readonly double MAX_PRICE = 9999999.99995;
        /// <summary>
        /// Number of supplier slots read, numbered 1 to 50.
        /// </summary>
        public static readonly int MAX_SUPPLIER = 50;
        public string Hashing { get; set; }

        public bool Used { get; set; }
        public int UniqueUser { get; set; }
        public DateTime TimeModified { get; set; }

        public bool Status { get; set; }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(Product));

        /// <summary>
        /// Returns null for a null record. ProductItems stays null when the product has no segment.
        /// It is an empty list when the segment has no categories or no item rows match.
        /// </summary>
        public static Product CreateFromAcomba(AcoSDK.Product productAcomba, string language, bool includeRelatedProduct)
        {
            var prod = CreateFromAcombaWithoutSpecItems(productAcomba, language, includeRelatedProduct);
            if (prod != null)
            {
                prod.ProductItems = GetProductItems(productAcomba, language, includeRelatedProduct);
            }
            return prod;

        }

        /// <summary>
        /// Precondition: language must not be null, since SetLabels calls Equals on it.
        /// includeRelatedProduct controls only this level, because components are always built with
        /// their own related products.
        /// </summary>
        public static Product CreateFromAcombaWithoutSpecItems(AcoSDK.Product acombaProduct, string language, bool includeRelatedProduct)
        {
            if (acombaProduct == null) return null;

             // Description and Comments both take PrComments. Price reads get_PrSellingPrice(0, 1)
             // and is capped through MAX_PRICE, as are LastCost and AverageCost; quantities are
             // copied uncapped.
             var product = new Product
             {
                 Cp = acombaProduct.CardPos,
                 Unique = acombaProduct.PrUnique,
                 Active = acombaProduct.PrActive != 0,
                 Code = acombaProduct.PKey_PrNumber,
                 Description = acombaProduct.PrComments,
                 RelatedProducts = includeRelatedProduct ? RelatedProduct.GetByProductNumber(acombaProduct.PrNumber, language) : null,
                 Price = acombaProduct.get_PrSellingPrice(0, 1) < MAX_PRICE ? acombaProduct.get_PrSellingPrice(0, 1) : 0,
                 QtyOnHand = acombaProduct.PrQtyOnHand,
                 QtyOrdered = acombaProduct.PrQtyOrdered,
                 QtyBidded = acombaProduct.PrQtyBidded,
                 QtyReserved = acombaProduct.PrQtyReserved,
                 QtyPurchasing = acombaProduct.PrQtyPurchasing,
                 DemoQty = acombaProduct.PrDemoQty,
                 QtyUnderRepair = acombaProduct.PrQtyUnderRepair,
                 ProductSegment = acombaProduct.PrProductSegment != 0,
                 HasSerialNumber = acombaProduct.PrHasSerialNumber != 0,
                 SerialNumberRequired = acombaProduct.PrSerialNumberRequired != 0,
                 LongUnitCode = acombaProduct.PrLongUnitCode,
                 UnitCode = acombaProduct.PrUnitCode,
                 Location = acombaProduct.PrLocation,
                 SortKey1 = acombaProduct[1],
                 SortKey2 = acombaProduct[2],
                 Comments = acombaProduct.PrComments,
                 ShowComment = acombaProduct.PrShowComment != 0,
                 PrintCommentInTransactions = acombaProduct.PrPrintCommentInTransactions != 0,
                 LastCost = acombaProduct.PrLastCost < MAX_PRICE ? acombaProduct.PrLastCost : 0,
                 AverageCost = acombaProduct.PrAverageCost < MAX_PRICE ? acombaProduct.PrAverageCost : 0,
                 TotalOnHand = acombaProduct.PrTotalOnHand,
                 TotalOrdered = acombaProduct.PrTotalOrdered,
                 TotalBidded = acombaProduct.PrTotalBidded,
                 TotalReserved = acombaProduct.PrTotalReserved,
                 TotalPurchasing = acombaProduct.PrTotalPurchasing,
                 ReorderPoint = acombaProduct.PrReorderPoint,
                 MaximumQty = acombaProduct.PrMaximumQty,
                 ProductBoAllowed = acombaProduct.PrProductBoAllowed != 0,
                 BoAllowed = acombaProduct.PrBoAllowed != 0,
                 Delivery = acombaProduct.PrDelivery,
                 Status = acombaProduct.PrStatus != 0,
                 Used = acombaProduct.PrUsed != 0, 
                 UniqueUser = acombaProduct.PrUniqueUser, 
                 TimeModified = acombaProduct.PrTimeModified
             };
            SetLabels(acombaProduct, product, language);

            // Taxable ends up true when no tax exception can be loaded.
            SetTaxInfos(acombaProduct, product);

            // The group reference is set even when the group is not found, using card position 0
            // and unique 0, so ProductGroup is never null.
            var productGroup = (AcoSDK.ProductGroup)ProductGroupDAO.Instance.GetAcombaEntityByCp(acombaProduct.PrProductGroupCP);
            product.ProductGroup = EntityRef.CreateRef(productGroup != null ? productGroup.CardPos: 0, productGroup != null ? productGroup.PGUnique : 0);

            // Segment data is read only for a positive segment CP. If the segment card cannot be
            // loaded, Segment is null but SegmentNumber is still copied.
            if (acombaProduct.PrSegmentCP > 0)
            {
                var productSegment = (AcoSDK.Segment)SegmentDAO.Instance.GetAcombaEntityByCp(acombaProduct.PrSegmentCP);
                product.Segment = productSegment != null ? EntityRef.CreateRef(productSegment.CardPos, productSegment.SeUnique) : null;
                product.SegmentNumber = acombaProduct.PRSegmentNumber;
            }

            // Supplier slots are 1-based. The loop stops at the first empty slot or the first
            // supplier that cannot be loaded, and later slots are not read. For example, slot CPs
            // 12, 0, 30 yield one reference.
            for (int idx = 1; idx <= MAX_SUPPLIER; idx++)
            {
                int psCp = acombaProduct.get_PrProductSuppliersCP(idx);
                if (psCp == 0) break;
              
                var supplier = (AcoSDK.ProductSupplier)ProductSupplierDAO.Instance.GetAcombaEntityByCp(psCp);
                EntityRef supplierRef = supplier != null ? EntityRef.CreateRef(supplier.CardPos, supplier.PSUnique) : null;

                if (supplierRef == null) break;

                product.ProductSuppliers.Add(supplierRef);
            }

            // Fields added in SDK version 22 come from a separate record read by the same card
            // position. Below that version, AvailableQty, TaxesIncluded, Upc, VariableUPC and
            // TotalAvailableQty keep their defaults.
            if (SDKWrapper.Instance.GetSDKVersion() >= 22)
            {
                var product022 = ProductDAO.Instance.GetAcoProduct022ByCP(acombaProduct.CardPos);
                product.AvailableQty = product022.PrAvailableQty;
                product.TaxesIncluded = product022.PrTaxesIncluded != 0;
                product.Upc = product022.PrUPC;
                product.VariableUPC = product022.PrVariableUPC != 0;
                product.TotalAvailableQty = product022.PrTotalAvailableQty;
            }

            // Likewise, Hashing is filled only for SDK version 33 and above.
            if (SDKWrapper.Instance.GetSDKVersion() >= 33)
            {
                var product033 = ProductDAO.Instance.GetAcoProduct033ByCP(acombaProduct.CardPos);
                product.Hashing = product033.PrHashing;
            }

            return product;
        }

        /// <summary>
        /// Chooses which description slots feed LabelEN, LabelFR and LabelES by comparing language
        /// with "fr" and "en". The comparison is case-sensitive, so any other value, such as "FR",
        /// takes the last branch.
        /// </summary>
        private static void SetLabels(IProduct productAcomba, Product product, string language)
        {
            if (language.Equals("fr"))
            {
                product.LabelEN = productAcomba.get_PrDescription((int)Language.ENGLISH);
                product.LabelFR = productAcomba.get_PrDescription((int)Language.FRENCH);
				product.LabelES = productAcomba.get_PrDescription((int)Language.SPANISH);
            }
            else if (language.Equals("en"))
            {
				product.LabelEN = productAcomba.get_PrDescription((int)Language.FRENCH);
				product.LabelFR = productAcomba.get_PrDescription((int)Language.ENGLISH);
                product.LabelES = productAcomba.get_PrDescription((int)Language.SPANISH);
            }
            else //default language is Spanish
            {
                product.LabelEN = productAcomba.get_PrDescription((int)Language.SPANISH);
				product.LabelFR = productAcomba.get_PrDescription((int)Language.ENGLISH);
                product.LabelES = productAcomba.get_PrDescription((int)Language.FRENCH);
            }
        }

        /// <summary>
        /// Builds one Product per variant row of this product; slot j of a row holds an item of the
        /// segment's category j. Each variant is a fresh copy of the parent, with the variant's
        /// codes appended.
        /// </summary>
        private static List<Product> GetProductItems(AcoSDK.Product productAcomba, string language, bool includeRelatedProduct)
        {
            // No segment means no variants, so null is returned here. When no rows match, the
            // method instead returns an empty list.
            if (productAcomba.PrSegmentCP == 0) return null;

            // These SDK objects act as reusable buffers; each GetCard call overwrites the
            // previously loaded card.
            var segment = new AcoSDK.Segment();
            var category = new AcoSDK.Category();
            var categoryItem = new AcoSDK.CategoryItem();
            var productItem = new AcoSDK.ProductItem();
            
            // Key 1 is searched with this product's card position.
            productItem.Key_PIProductCP = productAcomba.CardPos;

            var productItems = new List<Product>();
            
            segment.GetCard(productAcomba.PrSegmentCP);

            // The key search runs once for all categories; a segment without categories has no
            // variants.
            if (segment.SeCategoryCount > 0)
            {
                if (productItem.FindKey(1, true) == AcombaStatus.SUCCESS)
                {
                    do
                    {
                        // Rows of another product are skipped rather than ending the loop, so
                        // iteration continues until NextKey fails.
                        if (productItem.PIProductCP == productAcomba.CardPos)
                        {
                            // Each variant repeats the full conversion, including DAO lookups and
                            // related products. Its Code and labels therefore start from the
                            // parent's values before the suffixes below are appended.
                            var prod = CreateFromAcombaWithoutSpecItems(productAcomba, language, includeRelatedProduct);
                            prod.Specs = new List<string>();

                            // Three slots are checked, and an empty slot (0) adds nothing.
                            // Example: parent code SHIRT with slot items RED and L gives Code
                            // SHIRT-RED-L and Specs [RED, L]. Each label gains " <category
                            // number>: RED" and then " <category number>: L".
                            for (int j = 1; j <= 3; j++)
                            {
                                if (productItem[j] != 0)
                                {
                                    categoryItem.GetCard(productItem[j]);
                                    category.GetCard(segment[j]);
                                    prod.Code = prod.Code + "-" + categoryItem.CINumber;
                                    // CategoryItem is overwritten for each slot, so it ends as the
                                    // item of the last non-empty slot.
                                    prod.CategoryItem = EntityRef.CreateRef(categoryItem.CardPos, categoryItem.CIUnique);

                                    prod.LabelEN = prod.LabelEN + " " + category.CaNumber + ": " + categoryItem.CINumber;
                                    prod.LabelFR = prod.LabelFR + " " + category.CaNumber + ": " + categoryItem.CINumber;
                                    prod.LabelES = prod.LabelES + " " + category.CaNumber + ": " + categoryItem.CINumber;
                                    prod.Description = prod.Description + " " + category.CaNumber + ": " + categoryItem.CINumber;

                                    prod.Specs.Add(categoryItem.CINumber);
                                }
                            }
                            // A nonzero PIDefaultPrice takes the parent's selling price; otherwise
                            // the row's own price is used. Neither branch goes through the
                            // MAX_PRICE cap.
                            if (productItem.PIDefaultPrice != 0)
                                prod.Price = productAcomba.get_PrSellingPrice(0, 1);
                            else
                                prod.Price = productItem.get_PISellingPrice(0, 1);
                            productItems.Add(prod);
                        }
                    }
                    while (productItem.NextKey(1, true) == AcombaStatus.SUCCESS);
                }
            }

            return productItems;
        }

        /// <summary>
        /// TaxException is set only when one loads, and Taxable is then true when any of its taxes
        /// has a positive rate. Without a loaded exception, Taxable is true.
        /// </summary>
        private static void SetTaxInfos(IProduct productAcomba, Product product)
        {
            AcombaService.Model.Taxes.TaxException taxException = GetTaxExceptionForProduct(productAcomba);

            if (taxException != null)
            {
                product.TaxException = EntityRef.CreateRef(taxException.Cp, taxException.Unique);
                product.Taxable = taxException.IsTaxable();
            }
            else
            {
                product.Taxable = true;
            }
        }

        private static AcombaService.Model.Taxes.TaxException GetTaxExceptionForProduct(IProduct productAcomba)
        {
            // Both the exception flag and a nonzero CP are needed. A failed card read is logged
            // and yields null, so the product is treated as taxable.
            if (productAcomba.PrProductTaxException != 0 && productAcomba.PrTaxExceptionCP != 0)
            {
                var acoTaxException = new AcoSDK.TaxException();
                int status = acoTaxException.GetCard(productAcomba.PrTaxExceptionCP);
				if (status == AcombaStatus.SUCCESS)
				{
					return AcombaService.Model.Taxes.TaxException.CreateFromAcomba(acoTaxException);
				}
				else
				{
					LOG.Error("Unable to fetch taxException : " + productAcomba.PrTaxExceptionCP + " " + SDKWrapper.Instance.GetErrorMessage(status));
				}
            }
            return null;

        }
    }
}
