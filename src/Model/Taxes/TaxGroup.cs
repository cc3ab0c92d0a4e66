/*
 * Holds a labelled list of taxes built from an SDK tax group. Tax exceptions derive from it and
 * use the same IsTaxable rule.
 */
using System.Collections.Generic;
using AcoSDK;
using TaxExceptionAcomba = AcoSDK.TaxException;

namespace AcombaService.Model.Taxes
{
    public class TaxGroup : BaseEntity
    {
        public List<Tax> Taxes { get; set; }
        public string Label { get; set; }

        public static readonly int MAX_TAXES = 5;

        /// <summary>
        /// Only rates count: a tax with a fixed amount but a zero rate does not make the group
        /// taxable. Null or empty Taxes gives false.
        /// </summary>
        public bool IsTaxable()
        {
            if (Taxes != null)
            {
                foreach (Tax t in Taxes)
                {
                    if (t.Rate > 0) return true;
                }
            }
            return false;
        }

        public static TaxGroup CreateFromAcomba(AcoSDK.TaxGroup taxGroupAcomba)
        {
            if (taxGroupAcomba == null) return null;

            var taxGroup = new TaxGroup();
            taxGroup.Taxes = new List<Tax>();
            taxGroup.Label = taxGroupAcomba.TGNumber;
            taxGroup.Cp = taxGroupAcomba.CardPos;
            taxGroup.Unique = taxGroupAcomba.TGUnique;

            // Reads at most five slots and stops at the first zero CP.
            for (int idx = 1; idx <= MAX_TAXES; idx++)
            {
                if (taxGroupAcomba[idx] == 0)
                    break;

                taxGroup.Taxes.Add(Tax.CreateFromAcoSDK(taxGroupAcomba, idx));    
            }

            return taxGroup;
        }
    }
}
