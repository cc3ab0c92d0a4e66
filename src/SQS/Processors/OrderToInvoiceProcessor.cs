/*
 * Converts a just-saved order into an invoice inside an Acomba session, through DoInAcomba, using
 * the request and response of SaveOrderRequestProcessor. The order card is reserved, and the
 * invoice is blanked and filled from the order and its customer. Its lines are copied with each
 * product line invoiced in full before the SDK's OrderToInvoice call. The order is then written
 * back so its invoiced quantities are kept, and the new invoice's position and number go into the
 * response. Failures up to that point are stored as text in the response's Exception instead of
 * being thrown.
 */
using AcoSDK;
using AcombaService.DAO;
using AcombaService.Exceptions;
using AcombaService.Requests;
using AcombaService.Responses;
using AcombaService.SDK;
using log4net;
using System;
using System.Collections.Generic;

namespace AcombaService.SQS.Processors
{
    public partial class OrderToInvoiceProcessor : AcombaSessionTemplateCallback
    {
        static OrderToInvoiceProcessor _instance;

        public static OrderToInvoiceProcessor Instance
        {
            get
            {
                // The single instance is created on first access and then reused by every later
                // call.
                return _instance ?? (_instance = new OrderToInvoiceProcessor());
            }
        }

        private OrderToInvoiceProcessor()
        {
            
        }

        private readonly static ILog LOG = LogManager.GetLogger(typeof(OrderToInvoiceProcessor));

        public object DoInAcomba(System.Collections.Generic.Dictionary<string, object> data)
        {

            // The casts need the keys "request" and "response" holding a SaveOrderRequest and a
            // SaveOrderResponse, as AfterSave in SaveOrderRequestProcessor supplies them.
            var request = (SaveOrderRequest)data["request"];
            var response = (SaveOrderResponse)data["response"];

            LOG.Info(string.Format("OrderToInvoice : CP: {0}, Number: {1}", response.Cp, response.Number));
            
            // Order and invoice come from the same version check, so the Transaction027 casts in
            // InitInvoice hold for both.
            var order = CreateTransaction();
            var invoice = CreateTransaction();
            Customer customer = null;

            try
            {

                // response.Cp is the position of the order just saved; NOT_FOUND and any other
                // non-success status produce different messages.
                var ret = order.ReserveCard(response.Cp);
                if (ret == AcombaStatus.NOT_FOUND)
                    throw new Exception(string.Format("Cannot find order: {0}", response.Number));
                else if (ret != AcombaStatus.SUCCESS)
                    throw new Exception(string.Format("Error reading order #{0} : {1}", response.Number, SDKWrapper.Instance.GetErrorMessage(ret)));

                // The customer is fetched by the order's customer position and supplies the
                // territory, project, invoiced-to and receivable values for the invoice.
                customer = (Customer)ClientDAO.Instance.GetAcombaEntityByCp(order.InCustomerSupplierCP);

                // InitInvoice blanks the invoice card, so it has to run before the addresses and
                // lines are written onto it.
                this.InitInvoice(invoice, order, customer);
                CopyAddresses(invoice, order, customer);
                this.ProcessItemList(invoice, order, customer);
                invoice.InCurrentDay = 1;
                
                // The conversion is keyed on the order's position and uses the invoice fields
                // prepared above.
                ret = invoice.OrderToInvoice(response.Cp);
                if (ret != AcombaStatus.SUCCESS)
                    throw new Exception(SDKWrapper.Instance.GetErrorMessage(ret));

                // Saving the order keeps the invoiced quantities that ProcessItemList set equal to
                // the ordered quantities.
                ret = order.ModifyCard(true);
                if (ret != AcombaStatus.SUCCESS)
                    throw new Exception(SDKWrapper.Instance.GetErrorMessage(ret));

                // Var_InvoiceCP gives the new invoice's position; the card is loaded there only to
                // read its invoice number into the response.
                response.InvoiceCP = invoice.Var_InvoiceCP;

                invoice.GetCard(response.InvoiceCP);

                response.InvoiceNumber = invoice.InInvoiceNumber;
                invoice.FreeCard();

            }
            catch (Exception e)
            {
                // The error goes to the caller through the response instead of propagating;
                // returning here skips TransposeDeposit and leaves the response's invoice fields
                // unset.
                response.Exception = e.ToString();
                LOG.Error(order.ToString(), e);
                return null;
            }
            finally
            {
                // Runs on success and on failure, releasing the order card reserved above.
                order.FreeCard();

                
            }
            // Reached only on success, after both cards have been freed.
            TransposeDeposit(invoice, order, customer);
            LOG.Info(string.Format("Invoice {0} created.", response.InvoiceNumber));
            return null;
        }

        

        /// <summary>
        /// Chooses the transaction class by SDK version: below 27 the base Transaction, and from 27
        /// on Transaction027, which InitInvoice needs for InTermNumber.
        /// </summary>
        private AcoSDK.ITransaction CreateTransaction()
        {
            if (SDKWrapper.Instance.GetSDKVersion() < 27)
                return new Transaction();

            return new Transaction027();
        }

       
        /// <summary>
        /// Initialize the invoice.
        /// </summary>
        /// <param name="invoice">The invoice to initialize.</param>
        /// <param name="order">Data from the order.</param>
        /// <param name="customer">The customer linked to the order/invoice.</param>
        private void InitInvoice(ITransaction invoice, ITransaction order, Customer customer)
        {
            invoice.BlankCard();

            invoice.InCustomerSupplierCP = order.InCustomerSupplierCP;
            // The invoice points back to the order by its card position, while InAssociatedOrder
            // below stores the order's number.
            invoice.InOrderCP = order.CardPos;
            invoice.InDescription = order.InDescription;
            invoice.InTerritoryCP = customer.CuTerritoryCP;

            invoice.InDate = order.InDate;

            invoice.InProjectCP = customer.CuProjectCP;
            invoice.InReference = order.InReference;
            invoice.InDescription = order.InDescription;
            invoice.InInvoicedToCP = customer.CuInvoicedToCP;

            invoice.InReceivableOffset = customer.CuReceivable;

            invoice.InAssociatedOrder = order.InInvoiceNumber;

            // set payment term
            if (SDKWrapper.Instance.GetSDKVersion() >= 27)
            {
                LOG.Debug(string.Format("(Transaction027)order).InTermNumber = {0}", ((Transaction027)order).InTermNumber));
                ((Transaction027)invoice).InTermNumber = ((Transaction027)order).InTermNumber;
                invoice.InTermDescription = order.InTermDescription;
                invoice.InTermPercent = order.InTermPercent;
                invoice.InTermType = order.InTermType;
                invoice.InNumberOfDays = order.InNumberOfDays;
                invoice.InDueDays = order.InDueDays;
                invoice.InNumberOfPayments = order.InNumberOfPayments;
                invoice.InPeriodicity = order.InPeriodicity;
                invoice.InDaysBetweenPayments = order.InDaysBetweenPayments;
                invoice.InFirstPayment = order.InFirstPayment;
                invoice.InNumberOfSchedules = order.InNumberOfSchedules;
                
            }
            invoice.InSalesRepCP = order.InSalesRepCP;
        }

        /// <summary>
        /// Copies the order's lines onto the invoice at the same 1-based indexes. Lines numbered
        /// below FIRST_TAX_LINE_NUMBER are product lines: each is invoiced in full on both order
        /// and invoice and is counted in j. Other lines get the collected-taxes charter of the tax
        /// whose number matches their product number. For example, 3 product lines followed by 2
        /// tax lines give TANumLines 5, j 3 and a position table of 3 entries.
        /// </summary>
        private void ProcessItemList(ITransaction invoice, ITransaction order, Customer customer)
        {
            var taxGroup = (TaxGroup)TaxGroupDAO.Instance.GetAcombaEntityByCp(order.InTaxGroupCP);
            // The taxes of the order's tax group are the only candidates for matching the tax
            // lines below.
            var taxes = TaxDAO.Instance.FetchTaxesFromTaxGroup(taxGroup);

            invoice.TANumLines = order.TANumLines;
            
            LOG.Debug(string.Format("invoice.TANumLines {0} = order.TANumLines {1};", invoice.TANumLines, order.TANumLines));
            var j = 0;
            for (var i = 1; i <= invoice.TANumLines; i++)
            {
                LOG.Debug(string.Format("Processing ILLineNumber[{0}] = {1}", i, order.get_ILLineNumber(i)));
                if (order.get_ILLineNumber(i) < AcombaService.Model.Transactions.Transaction.FIRST_TAX_LINE_NUMBER)
                {
                    j++;
                    // The order's own invoiced quantity is also set to its ordered quantity, and
                    // ModifyCard in DoInAcomba saves it.
                    order.set_ILInvoicedQty(i, order.get_ILOrderedQty(i));

                    invoice.set_ILLineNumber(i, order.get_ILLineNumber(i));
                    // Product lines are retyped as invoice lines, while the other lines below keep
                    // the order's type.
                    invoice.set_ILType(i, InvoicingLineType.IL_Invoice);
                    invoice.set_ILProductNumber(i, order.get_ILProductNumber(i));
                    invoice.set_ILProductCP(i, order.get_ILProductCP(i));
                    invoice.set_ILDescription(i, order.get_ILDescription(i));
                    invoice.set_ILOrderedQty(i, order.get_ILOrderedQty(i));
                    invoice.set_ILInvoicedQty(i, order.get_ILOrderedQty(i));
                    invoice.set_ILPriceBeforeDiscount(i, order.get_ILPriceBeforeDiscount(i));
                    invoice.set_ILDiscountPercent(i, order.get_ILDiscountPercent(i));
                    invoice.set_ILSellingPrice(i, order.get_ILSellingPrice(i));
                    invoice.set_ILProductGroupCP(i, order.get_ILProductGroupCP(i));
                    invoice.set_ILKeepBO(i, order.get_ILKeepBO(i));

                    for (var l = 1; l<= Model.Taxes.TaxGroup.MAX_TAXES; l++)
                    {
                        invoice.set_ILTaxLineRate(i, l, order.get_ILTaxLineRate(i, l));    
                    }
                    
                }
                else
                {
                    invoice.set_ILLineNumber(i, order.get_ILLineNumber(i));
                    invoice.set_ILType(i, order.get_ILType(i));
                    invoice.set_ILProductCP(i, order.get_ILProductCP(i));

                    for (var k = 0; k < taxes.Count; k++)
                    {
                        if (order.get_ILProductNumber(i) == null)
                        {
                            LOG.Debug(string.Format("order.ILProductNumber[{0}] ==> null !!", i));
                        }
                        else if (order.get_ILProductNumber(i).Equals(SDKWrapper.Instance.GetSDKVersion() < 29 ? taxes[k].TaNumber : ((Tax029) taxes[k]).TaNumber))
                        {
                            invoice.set_ILCharterCP (i, (SDKWrapper.Instance.GetSDKVersion() < 29 ? taxes[k].TaCollectedTaxesCharterCP : ((Tax029) taxes[k]).TaCollectedTaxesCharterCP));
                            break;
                        }

                    }
               
                    invoice.set_ILProductNumber(i, order.get_ILProductNumber(i));
                    invoice.set_ILTotalAmount(i, order.get_ILTotalAmount(i));
                }
            }

            // The position table maps positions 1 to j onto themselves, which lines up with the
            // product lines when they occupy the first j indexes; KeepBO is written as -1 for
            // each.
            invoice.TANumPositions = j;
            for (var i = 1; i <= j; i++)
            {

                invoice.set_LPOldPosition(i, i);
                invoice.set_LPNewPosition(i, i);
                invoice.set_LPKeepBO(i, -1);
            }
        }

    }

   
}
