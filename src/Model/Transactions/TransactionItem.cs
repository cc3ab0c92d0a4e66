/*
 * Holds one transaction line with its quantity, price, discount and tax settings.
 */
using System.Collections.Generic;
using AcombaService.Model.Products;
using AcombaService.Model.Taxes;

namespace AcombaService.Model.Transactions
{
    public class TransactionItem
    {
        public double Quantity { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public double Price { get; set; }

        public Product Product { get; set; }

        public int ProductGroupNumber { get; set; }

        public int Discount { get; set; }
        public float Rebate { get; set; }

        public bool Taxable { get; set; }
        public TaxException TaxException { get; set; }
        public List<Tax> Taxes { get; set; }

        /// <summary>
        /// True only when both are null. An empty Taxes list counts as explicit taxes, not the
        /// default rate.
        /// </summary>
        public bool UsesDefaultTaxRate()
        {
            return TaxException == null && Taxes == null;
        }
    }
}
