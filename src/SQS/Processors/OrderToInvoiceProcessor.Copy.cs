/*
 * Moves an order's customer data onto its invoice: CopyAddresses sets the invoice's customer
 * number, billing and shipping addresses and phones from the order, and TransposeDeposit repoints
 * the customer's deposits from the order to the invoice. Both methods take the invoice, the order
 * and the customer. CopyAddresses only assigns fields on the invoice object. TransposeDeposit
 * walks the whole transaction table in key 1 order and modifies each matching deposit card in
 * place.
 */
using System;
using AcombaService.SDK;
using AcoSDK;

namespace AcombaService.SQS.Processors
{
    public partial class OrderToInvoiceProcessor
    {
        /// <summary>
        /// Copies the order's billing and shipping addresses and phones onto the invoice.
        /// </summary>
        private void CopyAddresses(ITransaction invoice, ITransaction order, Customer customer)
        {
            invoice.InCustomerSupplierNumber = order.InCustomerSupplierNumber;
            invoice.InAddress = order.InAddress;
            invoice.InCity = order.InCity;
            invoice.InPostalCode = order.InPostalCode;
            invoice.InISOCountryCode = order.InISOCountryCode;
            invoice.InShipName = order.InShipName;
            invoice.InShipCareOf = order.InShipCareOf;
            invoice.InShipAddress = order.InShipAddress;
            invoice.InShipCity = order.InShipCity;
            invoice.InShipPostalCode = order.InShipPostalCode;
            invoice.InShipISOCountryCode = order.InShipISOCountryCode;
            // Ph_Min to Ph_Max inclusive covers every phone slot; for each slot it copies the
            // card's own phone indexer and the three shipping phone arrays (number, extension,
            // description).
            for (var phone = PhoneType.Ph_Min; phone <= PhoneType.Ph_Max; phone++)
            {
                invoice[phone] = order[phone];
                invoice.InShipPhoneNumber[phone] = order.InShipPhoneNumber[phone];
                invoice.InShipPhoneExtention[phone] = order.InShipPhoneExtention[phone];
                invoice.InShipPhoneDescription[phone] = order.InShipPhoneDescription[phone];
            }
        }

        /// <summary>
        /// Ties each deposit the customer made on the order to the invoice instead. The invoice
        /// already exists, so a failure here is logged and the invoice stays.
        /// </summary>
        private void TransposeDeposit(ITransaction invoice, ITransaction order, Customer customer)
        {
            var deposit = CreateTransaction();
            try
            {
                // FirstKey and then NextKey load each card of the table into deposit in turn. The
                // loop ends at the first status other than SUCCESS, normally when no card is left.
                int ret = deposit.FirstKey(1, true);
                while (ret == AcombaStatus.SUCCESS)
                {
                    // A deposit matches only when it is a TA_Deposit, belongs to this customer (by
                    // card position) and names this order's number as its associated order.
                    if (deposit.InTransactionType == TransARType.TA_Deposit
                        && deposit.InCustomerSupplierCP == customer.CardPos
                        && order.InInvoiceNumber == deposit.InAssociatedOrder)
                    {
                        // The card is reserved before it changes and freed right after ModifyCard,
                        // whatever that returned; the status is checked only after FreeCard, so
                        // the card is not left reserved when the write fails.
                        ret = deposit.ReserveCard(deposit.CardPos);
                        if (ret != AcombaStatus.SUCCESS)
                            throw new Exception(SDKWrapper.Instance.GetErrorMessage(ret));
                        // Both links to the order are replaced, the invoice number and the
                        // invoice's card position, so the deposit points at the invoice either
                        // way.
                        deposit.InAssociatedOrder = invoice.InInvoiceNumber;
                        deposit.InOrderCP = invoice.CardPos;
                        ret = deposit.ModifyCard(true);
                        deposit.FreeCard();
                        if (ret != AcombaStatus.SUCCESS)
                            throw new Exception(SDKWrapper.Instance.GetErrorMessage(ret));
                        LOG.Info(string.Format("Deposit {0} moved from order {1} to invoice {2}.", deposit.InInvoiceNumber, order.InInvoiceNumber, invoice.InInvoiceNumber));
                    }
                    ret = deposit.NextKey(1, true);
                }
            }
            catch (Exception e)
            {
                // The first error ends the scan. Deposits moved before it stay on the invoice, the
                // rest stay on the order, and nothing is thrown to the caller.
                LOG.Error(string.Format("Unable to move the deposits of order {0} to invoice {1}", order.InInvoiceNumber, invoice.InInvoiceNumber), e);
            }
        }
    }
}
