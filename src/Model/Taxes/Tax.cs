/*
 * Builds one Tax from slot idx of either an SDK tax group or a tax exception. Both overloads read
 * the tax card, its rate at the slot's rate line, and the slot's fixed amount in the same way.
 */
using System;
using System.Runtime.InteropServices;
using AcoSDK;
using AcombaService.SDK;

namespace AcombaService.Model.Taxes
{
    public class Tax : BaseEntity
    {
        public string Name { get; set; }
        public double Rate { get; set; }
        public int TaxRateLine { get; set; }
        public bool Taxable { get; set; }
        public double FixedAmount { get; set; }
        public string TaxNumber { get; set; }

        public static int MAX_LINE_RATES = 10;

        /// <summary>
        /// When the tax card cannot be read, Name, Rate, TaxNumber, TaxRateLine, FixedAmount and
        /// Unique keep their defaults, but Taxable and Cp are still set from the slot. Example: a
        /// rate line holding 14.975 gives Rate 0.14975.
        /// </summary>
        public static Tax CreateFromAcoSDK(AcoSDK.TaxGroup taxGroup, int idx)
        {
            var tax = new Tax();

            var tax029 = new Tax029();
            int status = tax029.GetCard(taxGroup[idx]);
            if (status == AcombaStatus.SUCCESS)
            {
                tax.Name = tax029.TaNumber;
                //in this case we need to divide by 100 only (because we want 'tool' to do 50% when it finds 50 in database)
                tax.Rate = (double)tax029[taxGroup.get_TGDefaultTaxRate(idx)] / 100;
                tax.TaxNumber = tax029.TaTaxNumber;
                tax.TaxRateLine = taxGroup.get_TGDefaultTaxRate(idx);
                tax.FixedAmount = taxGroup.get_TGFixedAmount(idx);
                tax.Unique = tax029.TaUnique;
            }
            tax.Taxable = taxGroup.get_TGTaxType(idx) == TaxType.TT_TaxableTax;
            tax.Cp = taxGroup[idx];
            return tax;
        }

        /// <summary>
        /// Same steps as the tax group overload, using the exception's rate line and tax amount.
        /// </summary>
        public static Tax CreateFromAcoSDK(AcoSDK.TaxException taxException, int idx)
        {
            var tax = new Tax();

            var tax029 = new Tax029();
            int status = tax029.GetCard(taxException[idx]);
            if (status == AcombaStatus.SUCCESS)
            {
                tax.Name = tax029.TaNumber;
                //in this case we need to divide by 100 only (because we want 'tool' to do 50% when it finds 50 in database)
                tax.Rate = (double)tax029[taxException.get_TETaxRateLine(idx)] / 100;
                tax.TaxNumber = tax029.TaTaxNumber;
                tax.TaxRateLine = taxException.get_TETaxRateLine(idx);
                tax.FixedAmount = taxException.get_TETaxAmount(idx);
                tax.Unique = tax029.TaUnique;
            }
            tax.Taxable = taxException.get_TETaxType(idx) == TaxType.TT_TaxableTax;
            tax.Cp = taxException[idx];
            return tax;
        }

        /// <summary>
        /// Shallow copy. The members declared here are values and strings, so changing the copy's
        /// rate or name leaves the original unchanged.
        /// </summary>
        public Tax Clone()
        {
            return (Tax)this.MemberwiseClone();
        }
    }

}
