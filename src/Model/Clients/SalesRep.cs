/*
 * Converts an SDK SalesRep into a SalesRep model, or null for null input; Active means SRStatus is
 * zero, Cp comes from CardPos, and SRNumber becomes the string Number.
 */
using AcoSDK;

namespace AcombaService.Model.Clients
{
    public class SalesRep : LabelableEntity
    {
        public static SalesRep CreateFromAcomba(AcoSDK.SalesRep salesRepAcomba)
        {
            if (salesRepAcomba == null) return null;

            SalesRep salesRep = new SalesRep();

            salesRep.Active = salesRepAcomba.SRStatus == 0;
            salesRep.Cp = salesRepAcomba.CardPos;
            salesRep.Unique = salesRepAcomba.SRUnique;

            salesRep.Number = salesRepAcomba.SRNumber.ToString();
            salesRep.Label = salesRepAcomba.SRName;

            return salesRep;
        }
    }
}
