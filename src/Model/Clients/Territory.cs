/*
 * Converts an SDK Territory into a Territory model, or null for null input; Active means TeStatus
 * is zero, Cp comes from Key_TeCardPos, TeNumber becomes the string Number and TeDescription the
 * Label.
 */
using AcoSDK;

namespace AcombaService.Model.Clients
{
    public class Territory : LabelableEntity
    {
        public static Territory CreateFromAcomba(AcoSDK.Territory territoryAcomba)
        {
            if (territoryAcomba == null) return null;

            Territory territory = new Territory();

            territory.Active = territoryAcomba.TeStatus == 0;
            territory.Cp = territoryAcomba.Key_TeCardPos;
            territory.Unique = territoryAcomba.TeUnique;

            territory.Number = territoryAcomba.TeNumber.ToString();
            territory.Label = territoryAcomba.TeDescription;

            return territory;
        }
    }
}
