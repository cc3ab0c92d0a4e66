/*
 * Converts an SDK CustomerTerm into a PaymentTerm model, returning null for null input. Active is
 * true only when CTStatus is zero, and the numeric CTNumber becomes the string Number.
 */
using AcoSDK;

namespace AcombaService.Model.Clients
{
    public class PaymentTerm : LabelableEntity
    {
        public static PaymentTerm CreateFromAcomba(CustomerTerm customerTerm)
        {
            if (customerTerm == null) return null;

            PaymentTerm paymentTerm = new PaymentTerm();

            paymentTerm.Active = customerTerm.CTStatus == 0;
            paymentTerm.Cp = customerTerm.Key_CTCardPos;
            paymentTerm.Unique = customerTerm.CTUnique;

            paymentTerm.Number = customerTerm.CTNumber.ToString();
            paymentTerm.Label = customerTerm.CTDescription;

            return paymentTerm;
        }
    }
}
