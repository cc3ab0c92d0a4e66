/*
 * Copies an SDK product group's card position, unique, number, description and sales account slot
 * 0 into a ProductGroup model.
 */
using System;
using AcombaService.DAO;
using AcombaService.Model.Taxes;

namespace AcombaService.Model.Products
{
    public class ProductGroup : BaseEntity
    {
        public int Number { get; set; }
        public String Label { get; set; }
        public TaxException TaxException { get; set; }
        public int SaleAccountNumber { get; set; }

        public static ProductGroup CreateFromAcomba(AcoSDK.ProductGroup productGroupAcomba)
        {
            var productGroup = new ProductGroup
            {
                Cp = productGroupAcomba.CardPos,
                Unique = productGroupAcomba.PGUnique,
                Number = productGroupAcomba.PKey_PGNumber,
                Label = productGroupAcomba.PGDescription,
                SaleAccountNumber = productGroupAcomba.get_PGSalesAccountNumber(0)
            };

            // The tax exception is resolved only for a nonzero CP, and only its Cp and Unique are
            // set. Its Taxes stay null, so IsTaxable returns false for it.
            if (productGroupAcomba.PGTaxExceptionCP != 0)
            {
                var taxException = (AcoSDK.TaxException)TaxExceptionDAO.Instance.GetAcombaEntityByCp(productGroupAcomba.PGTaxExceptionCP);
                productGroup.TaxException = new TaxException { Cp = taxException.CardPos, Unique = taxException.TeUnique };
            }

            return productGroup;
        }
    }
}
