/*
 * Converts an SDK tax exception into a TaxGroup-derived model, reading tax slots 1 to MAX_TAXES.
 */
using System.Collections.Generic;
using TaxExceptionAcomba = AcoSDK.TaxException;

namespace AcombaService.Model.Taxes
{
    public class TaxException : TaxGroup
    {
        public static TaxException CreateFromAcomba(TaxExceptionAcomba taxExceptionAcomba)
        {
            // A null record gives null.
            if (taxExceptionAcomba == null) return null;

            var taxException = new TaxException();

            taxException.Taxes = new List<Tax>();
            taxException.Label = taxExceptionAcomba.TeDescription;
            taxException.Cp = taxExceptionAcomba.CardPos;
            taxException.Unique = taxExceptionAcomba.TeUnique;

            // The loop stops at the first empty slot, and any slots after it are ignored.
            for (int idx = 1; idx <= MAX_TAXES; idx++)
            {
                if (taxExceptionAcomba[idx] == 0)
                    break;

                taxException.Taxes.Add(Tax.CreateFromAcoSDK(taxExceptionAcomba, idx));
            }

            return taxException;
        }
    }
}
