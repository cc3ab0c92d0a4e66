/*
 * Takes a JSON request from a queue message and records it as a transaction in Acomba through its
 * OLE SDK, then sends the outcome back on the response queue, or by HTTP when that queue cannot be
 * used. Execute builds the request and response through subclass hooks. SaveTransactionWithRetry
 * then runs DoInAcomba through the SDK session wrapper. DoInAcomba finds or creates the customer,
 * fills the header fields, writes item lines, adds transport and tax summary lines, clears
 * leftover lines and saves. Subclasses choose the invoicing type, line type, invoiced quantity,
 * project and the save call itself. An expired-subscription status triggers one license renewal, a
 * reconnect and a retry.
 */
using AcombaService.Configuration;
using AcombaService.DAO;
using AcombaService.Exceptions;
using AcombaService.Model;
using AcombaService.Model.Clients;
using AcombaService.Model.Products;
using AcombaService.Model.Taxes;
using AcombaService.Model.Transactions;
using AcombaService.Requests;
using AcombaService.Responses;
using AcombaService.SDK;
using AcoSDK;
using log4net;
using System;
using System.Collections.Generic;
using Utilities;
using Utilities.Http;
using Utilities.SQS;
using Config = AcombaService.Configuration.Config;
using Tax = AcombaService.Model.Taxes.Tax;
using SaveTransactionRequest = AcombaService.Requests.SaveTransactionRequest;
using SaveTransactionResponse = AcombaService.Responses.SaveTransactionResponse;

namespace AcombaService.SQS.Processors
{
    /// <summary>
    /// Base class used to save the $ Invoice / $ Deposit / $ Credit / $ Price Estimate entity
    /// in Acomba using OLE automation
    /// </summary>
    public abstract class SaveTransactionProcessor : SQSProcessor, AcombaSessionTemplateCallback
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(SaveTransactionProcessor));

        /// <summary>
        /// Pairs one tax of the group with its running amount over all taxable lines; the total
        /// stays unrounded until Finalize rounds it once to two decimals.
        /// </summary>
        private class TaxTotal
        {
            public ITax tax;
            public decimal total;
        }

        /// <summary>
        /// Get the request built from thei SQS message
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        protected abstract SaveTransactionRequest GetRequest(String body);

        /// <summary>
        /// Create a new empty response
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected abstract SaveTransactionResponse CreateResponse(SaveTransactionRequest request);

        /// <summary>
        /// Return the entity type to supply to the transaction object 
        /// </summary>
        /// <returns></returns>
        protected abstract InvoicingType GetInvoicingType();

        /// <summary>
        /// SetProject the transaction project
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="request"></param>
        protected abstract void SetProject(ITransaction transaction, SaveTransactionRequest request, Customer customer);

        /// <summary>
        /// Line type ($$ Product_Line, $$ Note_Line, ...) assigned to transaction items
        /// </summary>
        /// <returns></returns>
        protected abstract InvoicingLineType GetInvoicingLineType();

        /// <summary>
        /// Return the appropriate invoiced quanity for the item (is different between Invoice and Take order)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract double GetInvoicedQuantity(TransactionItem item);

        /// <summary>
        /// Perform the save operation
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        protected abstract int Save(ITransaction transaction, SaveTransactionRequest request);

        protected SaveTransactionProcessor(Service service) : base(service)
        {

        }

        /// <summary>
        /// Execute the saving operation
        /// </summary>
        /// <param name="body"> request message in json format</param>
        public override void Execute(String body)
        {
            // Runs on the message's own thread, so an exception thrown inside the delegate reaches
            // the caller, which logs it and answers with the error.
            InnerExecute(body)();
        }

        /// <summary>
        /// Returns the work as a delegate; nothing runs until Execute calls it.
        /// </summary>
        private System.Action InnerExecute(String body)
        {
            // The steps run in order: build the request, create the response, save, run the
            // AfterSave hook, then deliver. Save errors are recorded on the response instead of
            // escaping, so a failed save is still reported back.
            return delegate()
            {
                // simplied the SQS message sent by the client application.
                // pattern for Strategy design pattern
                SaveTransactionRequest request = GetRequest(body);

                // create an instance of a response entity
                SaveTransactionResponse response = CreateResponse(request);

                SaveTransactionWithRetry(request, response);

                AfterSave(request, response);

                LOG.Info(string.Format("Sending response : {0}", JSonConverter.ConvertObjectToJSon(response)));

                // send a SQS message containing the response (The response queue url have been sent with the request)
                try
                {
                    // A queue marked for deletion is skipped and the response goes by HTTP; an
                    // AmazonSQSException from the send also falls back to HTTP.
                    if (!SQSSender.IsQueueMarkedForDeletion(request.ResponseQueueUrl))
                    {
                        SQSSender.Instance.SendEntity(request.ResponseQueueUrl, response);
                    }
                    else
                    {
                        // Metaphore, the queue will certainly be deleted by now
                        HttpSendResponseToProgression(request, response);
                    }
                }
                catch (Amazon.SQS.AmazonSQSException awsEx)
                {
                    //Response queue must not be valid anymore so send via http instead
                    LOG.Error("Unable to send response via SQS .. fallback to https", awsEx);
                    HttpSendResponseToProgression(request, response);
                }
            };
        }

        /// <summary>
        /// Posts the JSON response to the PLive endpoint, read from the XML config on each call,
        /// together with the SDK and service versions. The path is "/" plus the response class name
        /// plus "/" plus TxId, so TxId 42 ends in "/42". Any failure is only logged, and no other
        /// route then delivers the response.
        /// </summary>
        private void HttpSendResponseToProgression(SaveTransactionRequest request, SaveTransactionResponse response)
        {
            try
            {
                string jsonResponse = JSonConverter.ConvertObjectToJSon(response);
                HttpUtils.SendToProgression(Config.ReadFromXmlFile().PLive,
                                            "POST",
                                            String.Format("/{0}/{1}", response.GetType().Name, request.TxId),
                                            SDKWrapper.Instance.GetVersion(),
                                            Service.VERSION,
                                            jsonResponse);
            }
            catch (Exception hEx)
            {
                LOG.Error("Unable to send response via http", hEx);
            }
        }

        /// <summary>
        /// Save a transaction and perform a retry if subscription expired and Acomba is up to date
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveTransactionWithRetry(SaveTransactionRequest request, SaveTransactionResponse response)
        {
            // Sets the shared I18n language before saving so that messages produced during the
            // save use the request's language.
            try
            {
                I18n.Lang = request.Lang;
                SaveTransaction(request, response);
            }
            catch (Exception ex)
            {
                // DoInAcomba throws this only on an expired status while RetryCount is 0, after
                // raising it to 1. The renewal and retry therefore run once, and a second expiry
                // comes back as an ordinary error.
                if (ex is AcombaExpiredSubscriptionException)
                {
                    LOG.Info(ex.GetType().Name + " - Calling Acomba GETLICENCEAUTO - retrying operation in 15 seconds");

                    // Starts the Acomba executable with arguments to renew the license silently,
                    // then waits a fixed 15 seconds before reconnecting and retrying with the same
                    // request and response.
                    System.Diagnostics.Process.Start(SDKWrapper.Instance.GetAcombaExecutable(), "GETLICENCEAUTO SILENT NOSPLASH");
                    System.Threading.Thread.Sleep((int)TimeSpan.FromSeconds(15).TotalMilliseconds);

                    // Acomba OLE connection will be invalid after GETLICENCEAUTO so we need to reconnect.
                    SDKWrapper.Instance.Reconnect();

                    SaveTransactionWithRetry(request, response);
                }
                else
                {
                    // Failures that reach here escape the session call itself. DoInAcomba records
                    // its own errors on the response and rethrows only the expired-subscription
                    // case.
                    response.SetException(ex);
                    LOG.Error("Error creating invoice for task #" + request.TxCode, ex);
                }
            }
        }

        /// <summary>
        /// Call save transaction utin Acomba
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        private void SaveTransaction(SaveTransactionRequest request, SaveTransactionResponse response)
        {

            // The request and response reach DoInAcomba through this dictionary under the keys
            // "request" and "response"; DoInAcomba casts them back, so the keys and types must
            // match.
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("request", request);
            data.Add("response", response);

            // Passes this processor as the callback together with the data. Results come back only
            // through the response object, since DoInAcomba returns null.
            SDK.SDKWrapper.Instance.ExecuteInAcombaSession(this, data);
        }

        /// <summary>
        /// SaveTransaction in Acomba
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual Object DoInAcomba(Dictionary<string, Object> data)
        {
            SaveTransactionRequest request = (SaveTransactionRequest)data["request"];
            SaveTransactionResponse response = (SaveTransactionResponse)data["response"];

            ITransaction transaction = null;
            Customer customer = null;
            try
            {
                #region Transaction handling

                // The transaction is declared outside the try so the finally block can free it
                // even when a later step throws.
                transaction = GetTransaction(request);

                Customer invoicedTo = null;
                // The invoiced-to customer is found or created first, so it exists before the main
                // customer is linked to it; the same condition is tested again once the main
                // customer is known.
                if (request.UseInvoicedTo && request.Transaction.Client?.InvoicedTo != null) // if there's an invoicedTo
                {
                    // getting invoicedTo client
                    invoicedTo = GetCustomer(request.Transaction.Client.InvoicedTo);
                    // customer est Acomba, celui qu'on passe en param sur la transaction
                    if (invoicedTo == null)
                    {
                        // création du destinataire s'il n'existe pas déjà
                        invoicedTo = ClientDAO.Instance.CreateCustomer(request.Transaction.Client?.InvoicedTo);
                    }
                }

                // getting client
                customer = GetCustomer(request.Transaction.Client);
                // An unknown customer is created from the request's client data rather than
                // rejected, so a new client's first transaction also registers the client in
                // Acomba.
                if (customer == null)
                {
                    // Creating Acomba client if nor existing already
                    customer = ClientDAO.Instance.CreateCustomer(request.Transaction.Client);
                }

                if (request.UseInvoicedTo && request.Transaction.Client?.InvoicedTo != null) // if there's an invoicedTo
                {
                    // A customer whose CuLanguage is 3 takes the request client's language before
                    // the invoiced-to link is written. The invoiced-to card is then freed here
                    // because nothing after this point uses it.
                    if (customer.CuLanguage == 3) customer.CuLanguage = request.Transaction.Client.Language; // if it didn't exist, we update it
                    ClientDAO.Instance.UpdateInvoicedTo(customer, invoicedTo);
                    invoicedTo?.FreeCard();
                }
                SetCustomer(request, transaction, customer);

                // SetTaxGroup
                transaction.InTaxGroupCP = request.Transaction.TaxGroup?.Cp ?? 0;

                // SetTransactionType
                transaction.InInvoiceType = GetInvoicingType();

                transaction.InDescription = request.Transaction.Description;

                // Forcing to today invoice date
                transaction.InCurrentDay = 1;

                // activate transaction
                transaction.InTransactionActive = 1;

                transaction.InDate = request.Transaction.Date;

                // SetTransactionReference
                transaction.InReference = request.Transaction.Reference;

                // SetProject
                SetProject(transaction, request, customer);

                #endregion

                // Get line list
                ProcessItemList(transaction, request);

                // ProcessItemList must run first: it writes the selling prices that
                // ComputeTaxTotals reads back and appends the transport item that Finalize taxes.
                // Finalize then places the shipping and tax lines after the item lines.
                Finalize(transaction, request, customer);

                // clear all item indexes after the last item added by the SDK
                ClearItemFields(transaction, transaction.TANumLines);

                LogItemFields(transaction);

                // save transaction in Acomba
                int status = Save(transaction, request);


                // Any status other than SUCCESS becomes an exception handled by the catch below.
                // Only EXPIRED_SUBSCRIPTION on a first attempt passes through that catch; every
                // other status ends up as an error on the response.
                if (status != AcombaStatus.SUCCESS)
                {
                    if (status == AcombaStatus.EXPIRED_SUBSCRIPTION && request.RetryCount == 0)
                    {
                        request.RetryCount++;
                        throw new AcombaExpiredSubscriptionException();
                    }
                    else
                    {
                        throw new Exception(I18n.Get("error") + " " + SDKWrapper.Instance.GetErrorMessage(status));
                    }
                }

                // The number and CP are read back from the saved transaction card and returned to
                // the caller.
                response.Number = transaction.InInvoiceNumber;
                response.Cp = transaction.CardPos;
                // The client is built from the card before FreeCard releases it in the finally block.
                response.Client = Client.CreateFromAcomba(customer, request.Lang);

                if (response.Client != null)
                {
                    // Progression ids are not stored in Acomba, so they are copied from the
                    // request onto the rebuilt client and its invoiced-to; a missing request
                    // client gives 0.
                    response.Client.IdProgression = request.Transaction.Client?.IdProgression ?? 0;
                    if (response.Client?.InvoicedTo != null)
                        response.Client.InvoicedTo.IdProgression = request.Transaction.Client?.InvoicedTo?.IdProgression ?? 0;
                }

                LOG.Info(string.Format("{0} - {1} processed => Number: {2}, CP: {3}", request.TxCode, request.GetType().Name, response.Number, response.Cp));
            }
            catch (Exception ex)
            {
                // if it's an exception to catch later on, throw so it can be caught properly
                if (ex is AcombaExpiredSubscriptionException)
                {
                    throw;
                }

                // Error details go on the response instead of propagating, so Execute still sends
                // a reply. An empty or whitespace message adds no Message entry, which leaves only
                // Exception and ExceptionClassName.
                response.Exception = ex.ToString();
                response.ExceptionClassName = ex.GetType().Name;
                if (!String.IsNullOrWhiteSpace(ex.Message)) response.Messages.Add(new Message(MessageType.ERROR, ex.Message));

                LOG.Error("Problem saving transaction " + request.Transaction, ex);
            }
            finally
            {
                // free transaction
                if ((request.Transaction?.Cp ?? 0) > 0)
                    transaction?.FreeCard();
                // FreeCardNumber runs for every transaction that was created, unlike FreeCard
                // above, which needs a positive CP on the request.
                transaction?.FreeCardNumber();
                // The customer card is freed on success and on failure alike.
                customer?.FreeCard();
            }
            // Always null; the outcome travels in the response object held in data.
            return null;
        }

        /// <summary>
        /// Actions after save transaction is called
        /// </summary>
        /// <param name="request"></param>
        /// <param name="saveTransactionResponse"></param>
        protected virtual void AfterSave(SaveTransactionRequest request, SaveTransactionResponse saveTransactionResponse)
        {
        }

        /// <summary>
        /// Create an OLE Transaction object
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected virtual ITransaction GetTransaction(SaveTransactionRequest request)
        {
            ITransaction transaction;

            // SDK versions below 27 use the plain AcoSDK.Transaction and later versions use
            // Transaction027, a type SetCustomer also checks before setting the term number.
            if (SDKWrapper.Instance.GetSDKVersion() < 27)
                transaction = new AcoSDK.Transaction();
            else
                transaction = new Transaction027();

            // BlankCard and BlankKey start the object from empty card and key fields before any
            // value is set.
            transaction.BlankCard();
            transaction.BlankKey();
            return transaction;
        }

        /// <summary>
        /// try to get an existing customer in Acomba from client entity either by CP or by unique field
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        private Customer GetCustomer(Client client)
        {
            Customer customer = null;
            // A non-zero CP selects the lookup by CP plus unique field. Otherwise, including a
            // null client, the customer is searched by number, which is null for a null client. A
            // null result makes DoInAcomba create the customer.
            if ((client?.Cp ?? 0) != 0)
            {
                customer = (Customer)ClientDAO.Instance.GetAcombaEntityByCpAndUnique(client);
            }
            else
            {
                customer = ClientDAO.Instance.GetAcombaCustomerByNumber(client?.Number);
            }
            return customer;
        }

        /// <summary>
        /// Puts the customer on the transaction: the request's billing address and phones (the
        /// customer's own where the request has none), its shipping information and sales rep, and
        /// the customer's receivable, term, territory, project and invoiced-to customer.
        /// </summary>
        private void SetCustomer(SaveTransactionRequest request, ITransaction transaction, Customer customer)
        {
            Client client = request.Transaction.Client;
            // CP and number come from the Acomba customer rather than the request, since the
            // request client may only have been created during this save.
            transaction.InCustomerSupplierCP = customer.CardPos;
            transaction.InCustomerSupplierNumber = customer.CuNumber;
            // The invoiced-to CP is read from the customer card, where DoInAcomba has just stored
            // the link whenever the request carries an invoiced-to.
            if (request.UseInvoicedTo)
                transaction.InInvoicedToCP = customer.CuInvoicedToCP;
            transaction.InReceivableOffset = customer.CuReceivable;
            transaction.InTerritoryCP = customer.CuTerritoryCP;
            transaction.InProjectCP = customer.CuProjectCP;
            transaction.InSalesRepCP = request.Transaction.SalesRep?.Cp ?? 0;

            // The payment term is looked up by the customer's term CP; when no term is found, the
            // term description and number stay unset.
            CustomerTerm term = (CustomerTerm)PaymentTermDAO.Instance.GetAcombaEntityByCp(customer.CuTermCP);
            if (term != null)
            {
                transaction.InTermDescription = term.CTDescription;
                if (transaction is Transaction027 transaction027) transaction027.InTermNumber = term.CTNumber;
            }

            // Each field takes the request's value and falls back to the customer card only when
            // that value is null, so an empty string from the request is kept.
            transaction.InAddress = client.Address ?? customer.CuAddress;
            transaction.InCity = client.City ?? customer.CuCity;
            transaction.InPostalCode = client.PostalCode ?? customer.CuPostalCode;
            transaction.InISOCountryCode = client.IsoCountry ?? customer.CuISOCountryCode;
            transaction[PhoneType.Ph_Number] = client.PhoneMain ?? customer.get_CuPhoneNumber(PhoneType.Ph_Number);
            transaction[PhoneType.Ph_Fax] = client.Fax ?? customer.get_CuPhoneNumber(PhoneType.Ph_Fax);

            ShippingInfo shipping = request.Transaction.ShippingInfo;
            // Without shipping info, the shipping fields keep the values GetTransaction blanked.
            if (shipping == null)
                return;
            transaction.InShipName = shipping.Name;
            transaction.InShipCareOf = shipping.CareOf;
            transaction.InShipAddress = shipping.Address;
            transaction.InShipCity = shipping.City;
            transaction.InShipPostalCode = shipping.PostalCode;
            transaction.InShipISOCountryCode = shipping.IsoCountry;
            transaction.InShipPhoneNumber[PhoneType.Ph_Number] = shipping.PhoneMain;
            transaction.InShipPhoneExtention[PhoneType.Ph_Number] = shipping.PhoneMainExt;
            transaction.InShipPhoneDescription[PhoneType.Ph_Number] = shipping.PhoneMainDesc;
            transaction.InShipPhoneNumber[PhoneType.Ph_Fax] = shipping.Fax;
            transaction.InShipPhoneExtention[PhoneType.Ph_Fax] = shipping.FaxExt;
            transaction.InShipPhoneDescription[PhoneType.Ph_Fax] = shipping.FaxDesc;
        }

        /// <summary>
        /// Set items in transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="request"></param>
        private void ProcessItemList(ITransaction transaction, SaveTransactionRequest request)
        {
            // Records whether the default product group has passed validation, so
            // ValidateDefaultProductGroup runs for free-text lines only until it first returns
            // true.
            Boolean defaultProductGroupSet = false;
            // A retried save gets the same request back, still holding the transport item that the
            // first attempt appended; it is taken off so it is neither a line nor added twice.
            request.Transaction.Items.RemoveAll(i => i.Label == "____TRANSPORT____");
            foreach (TransactionItem item in request.Transaction.Items)
            {
                // increment Acomba item index
                transaction.TANumLines++;
                // Each item takes the next index after the current TANumLines, and that index is
                // also its line number. ComputeTaxTotals later reads prices back by walking the
                // items in this same order.
                Int32 acombaItemIndex = transaction.TANumLines;

                // SetTransactionItemLineType
                transaction.ILType[acombaItemIndex] = GetInvoicingLineType();

                // SetTransactionItemLine
                transaction.ILLineNumber[acombaItemIndex] = acombaItemIndex;

                // SetTransactionItemLabel
                transaction.ILDescription[acombaItemIndex] = item.Label;

                // SetTransactionItemDisplayedPrice
                SetItemPrice(transaction, item, acombaItemIndex);

                // Ordered quantity
                transaction.ILOrderedQty[acombaItemIndex] = item.Quantity;

                // The subclass decides the invoiced quantity, while the ordered quantity above is
                // always the request's quantity.
                transaction.ILInvoicedQty[acombaItemIndex] = GetInvoicedQuantity(item);

                // SetTransactionItemProduct
                if (item.Product == null)
                {
                    transaction.ILProductCP[acombaItemIndex] = 0;
                    transaction.ILProductNumber[acombaItemIndex] = null;

                    // A free-text line with zero quantity or zero price may go without a default
                    // group (number 0). The check then returns false and is repeated on the next
                    // free-text line.
                    if (!defaultProductGroupSet)
                    {
                        defaultProductGroupSet = ValidateDefaultProductGroup(request.DefaultProductGroupNumber, item.Quantity == 0 || item.Price == 0);
                    }
                    // Lines without a product carry no product CP, number or project and are
                    // booked through the request's default product group number.
                    transaction.ILProductGroupNumber[acombaItemIndex] = request.DefaultProductGroupNumber;
                    transaction.ILProjectCP[acombaItemIndex] = 0;
                    transaction.ILProjectNumber[acombaItemIndex] = "";
                    continue;
                }

                SetProduct(transaction, item, acombaItemIndex);
            }
            // The transport item is appended after the loop, so it gets no line here. It is still
            // in Items when Finalize computes taxes, where its label identifies it.
            AddTransportItem(request);
        }

        private void SetItemPrice(ITransaction transaction, TransactionItem item, Int32 indexLine)
        {
            Decimal rebate = new Decimal(item.Rebate);

            // Rebate is a fraction of the price. A rebate of 0.15 on a price of 20 writes 1500 as
            // the discount percent (0.15 × 10000) and 17 as the selling price (20 − 0.15 × 20),
            // while the price before discount stays 20.
            transaction.ILDiscountPercent[indexLine] = Convert.ToInt32(Decimal.Multiply(rebate, new Decimal(10000)));

            if (item.Rebate > 0)
            {
                Double priceWithRebate = item.Price - item.Rebate * item.Price;
                transaction.ILSellingPrice[indexLine] = priceWithRebate;
            }
            else
            {
                transaction.ILSellingPrice[indexLine] = item.Price;
            }
            transaction.ILPriceBeforeDiscount[indexLine] = item.Price;
        }

        /// <summary>
        /// validate
        /// </summary>
        /// <param name="number"></param>
        /// <param name="zeroAllowed"></param>
        private Boolean ValidateDefaultProductGroup(int number, Boolean zeroAllowed)
        {
            // Number 0 passes without a lookup only for a zero-quantity or zero-price line. A
            // non-zero number, or 0 on a priced line, must name an existing group that has a sales
            // account.
            if (number == 0 & zeroAllowed)
                return false;

            AcoSDK.ProductGroup group = ProductGroupDAO.Instance.GetAcoProductGroupByNumber(number);
            if (group == null)
            {
                throw new Exception(I18n.Get("invalidDefaultProductGroup"));
            }
            if (LOG.IsDebugEnabled)
            {
                LOG.Debug(Model.Products.ProductGroup.CreateFromAcomba(group).ToString());
            }
            // A group whose first sales account number is 0 is rejected, with the group number in
            // the message.
            if (group.PGSalesAccountNumber[0] == 0)
            {
                throw new Exception(string.Format(I18n.Get("noAccountProductGroup"), number));
            }
            return true;
        }

        /// <summary>
        /// setProduct for current transaction item by number
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="item"></param>
        /// <param name="acombaItemIndex"></param>
        private void SetProduct(ITransaction transaction, TransactionItem item, int acombaItemIndex)
        {
            // A product CP takes precedence. When it is found, the request's code is overwritten
            // with Acomba's number, so later readers of item.Product.Code see that value. With no
            // CP match the lookup is by code, and finding nothing throws, which fails the whole
            // save.
            AcoSDK.Product acombaProduct = null;

            // si ref a CP
            if (item.Product.Cp > 0)
            {
                acombaProduct = (AcoSDK.Product)ProductDAO.Instance.GetAcombaEntityByCpAndUnique(item.Product);
                if (acombaProduct != null) item.Product.Code = acombaProduct.PrNumber;
            }

            if (acombaProduct == null)
                acombaProduct = ProductDAO.Instance.GetAcoProductByNumber(item.Product.Code);

            if (acombaProduct == null)
                throw new Exception(string.Format(I18n.Get("productNotFound"), item.Product.ToString()));

            // Variants are matched before the product fields are set; the spec descriptors written
            // there remain even when no variant matches.
            ProcessProductItem(transaction, item, acombaProduct, acombaItemIndex);

            // SetTransactionItemNumber
            if (!String.IsNullOrWhiteSpace(acombaProduct.PrNumber)) transaction.ILProductNumber[acombaItemIndex] = acombaProduct.PrNumber;

            // SetTransactionItemProductCP
            transaction.ILProductCP[acombaItemIndex] = acombaProduct.CardPos;

            // SetTransactionItemProductGroup
            transaction.ILProductGroupCP[acombaItemIndex] = acombaProduct.PrProductGroupCP;

            // SetTransactionItemProject
            SetProductProject(transaction, acombaProduct, acombaItemIndex);
        }

        private void SetProductProject(ITransaction transaction, AcoSDK.Product acombaProduct, int acombaItemIndex)
        {
            // The line's project number and project CP come from the product's group (its first
            // sales project number and its indexer at 0), not from the customer or the request.
            AcoSDK.ProductGroup acombaProductGroup = (AcoSDK.ProductGroup)ProductGroupDAO.Instance.GetAcombaEntityByCp(acombaProduct.PrProductGroupCP);

            // set item project number
            transaction.ILProjectNumber[acombaItemIndex] = acombaProductGroup.PGSalesProjectNumber[0];

            // set item project cp
            transaction.ILProjectCP[acombaItemIndex] = acombaProductGroup[0];
        }

        private void ProcessProductItem(ITransaction transaction, TransactionItem item, AcoSDK.Product product, int indexLine)
        {

            // A product without specs gets no descriptors and no variant CP.
            if (item.Product.Specs == null || item.Product.Specs.Count == 0)
                return;

            for (int i = 0; i < item.Product.Specs.Count; i++)
            {
                // Descriptor slots start at 1, so spec i goes to slot i + 1.
                transaction.ILProductItemDescriptor[indexLine, (i + 1)] = item.Product.Specs[i];
            }

            ProductItem productItem = new ProductItem();
            CategoryItem categoryItem = new CategoryItem();

            productItem.Key_PIProductNumber = product.PrNumber;

            // on récupère la première variante du produit.
            int status = productItem.FirstKey(1, true);

            // Scans product items by key 1, starting from the product's number, until NextKey
            // stops returning SUCCESS; the product-number check below skips items of other
            // products that the scan reaches. Each item yields up to three category numbers, taken
            // from its non-zero category CPs in slot order.
            while (status == AcombaStatus.SUCCESS)
            {
                List<string> specs = new List<string>();
                for (int i = 1; i <= 3; i++)
                {
                    if (productItem[i] != 0)
                    {
                        categoryItem.GetCard(productItem[i]);
                        specs.Add(categoryItem.CINumber);
                    }
                }

                // A variant matches only when its category numbers equal the specs in count and
                // order: specs ["A", "B"] match categories A then B but not B then A. A later
                // match overwrites an earlier one.
                if (productItem.PIProductNumber == product.PrNumber && item.Product.Specs.Count == specs.Count)
                {
                    bool allSpecsMatch = true;
                    for (int i = 0; i < specs.Count; i++)
                    {
                        if (specs[i] != item.Product.Specs[i])
                        {
                            allSpecsMatch = false;
                            break;
                        }
                    }
                    if (allSpecsMatch)
                        transaction.ILProductItemCP[indexLine] = productItem.Key_PICardPos;
                }

                status = productItem.NextKey(1, true);

            }

        }

        private void AddTransportItem(SaveTransactionRequest request)
        {
            // A zero or negative fee adds no transport item, so neither transport tax nor a
            // shipping line follows.
            if (request.Transaction.TransportFee <= 0)
                return;

            TransactionItem item = new TransactionItem();
            item.Label = "____TRANSPORT____";
            item.Quantity = 1;
            // Only the label, quantity and Taxable are set. ComputeTaxTotals recognizes the item
            // by its label and takes its amount from TransportFee, and Taxable true sends it
            // through the tax computation.
            item.Taxable = true;
            request.Transaction.Items.Add(item);
        }

        /// <summary>
        /// Set shipping fees and tax summary
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="request"></param>
        private void Finalize(ITransaction transaction, SaveTransactionRequest request, Customer customer)
        {
            // Tax totals are computed before any summary line is added, so TANumLines still covers
            // only the item lines while prices are read back.
            List<TaxTotal> taxTotals = ComputeTaxTotals(transaction, request, customer);
            // Summary lines get line numbers above MAX_ITEM_LINE_NUMBER, while their indexes
            // simply continue after the last item line.
            int lineNumber = Model.Transactions.Transaction.MAX_ITEM_LINE_NUMBER;

            // set transport fee summary line
            if (request.Transaction.TransportFee > 0)
            {
                // increment Acomba item index
                lineNumber++;
                transaction.TANumLines++;
                transaction.ILType[transaction.TANumLines] = InvoicingLineType.IL_Shipping;
                transaction.ILLineNumber[transaction.TANumLines] = lineNumber;
                // The fee is rounded to cents, away from zero: 12.345 gives 12.35.
                transaction.ILTotalAmount[transaction.TANumLines] = (double)Decimal.Round(new Decimal(request.Transaction.TransportFee), 2, MidpointRounding.AwayFromZero);
            }

            AcoSDK.TaxGroup acombaTaxGroup = (AcoSDK.TaxGroup)TaxGroupDAO.Instance.GetAcombaEntityByCpAndUnique(request.Transaction.TaxGroup);

            // set tax summary lines
            for (int i = 0; i < taxTotals.Count; i++)
            {
                // taxIndex is the tax's 1-based slot in the group. It fetches the group's tax CP
                // and default rate and names the tax column on the line, so tax total i maps to
                // group slot i + 1.
                int taxIndex = i + 1;
                TaxTotal taxTotal = taxTotals[i];

                // increment Acomba item index
                lineNumber++;
                transaction.TANumLines++;
                int lineIndex = transaction.TANumLines;

                LOG.Debug(string.Format("--------------------- lineIndex = {0}", lineIndex));
                transaction.ILType[lineIndex] = InvoicingLineType.IL_Tax;
                transaction.ILLineNumber[lineIndex] = lineNumber;
                LOG.Debug(string.Format("transaction.ILLineNumber[lineIndex] = {0}", transaction.ILLineNumber[lineIndex]));
                transaction.ILDescription[lineIndex] = "";
                transaction.ILPriceBeforeDiscount[lineIndex] = 0;
                transaction.ILOrderedQty[lineIndex] = 0;
                transaction.ILInvoicedQty[lineIndex] = 0;

                ITax tax = taxTotal.tax;
                transaction.ILProductNumber[lineIndex] = tax.TaNumber;
                transaction.ILCharterCP[lineIndex] = tax.TaCollectedTaxesCharterCP;
                LOG.Debug(string.Format("=================> computeTaxTotals : transaction.ILCharterCP[{0}] = {1}", lineIndex, transaction.ILCharterCP[lineIndex]));
                transaction.ILProductCP[lineIndex] = acombaTaxGroup[taxIndex];
                transaction.ILTaxLineRate[lineIndex, taxIndex] = acombaTaxGroup.TGDefaultTaxRate[taxIndex];
                LOG.Debug(string.Format("transaction.ILTaxLineRate[lineIndex, acombaTaxIndex] = {0}", transaction.ILTaxLineRate[lineIndex, taxIndex]));
                // The running total is rounded only here, so two lines of 0.125 give 0.25 rather
                // than 0.13 + 0.13 = 0.26.
                transaction.ILTotalAmount[lineIndex] = (double)Decimal.Round(taxTotals[i].total, 2, MidpointRounding.AwayFromZero);
                LOG.Debug(string.Format("Tax # {0} total = {1}", i, transaction.ILTotalAmount[lineIndex]));
            }
            LOG.Debug(string.Format("transaction.TANumLine = {0}", transaction.TANumLines));
            LOG.Debug("---------------------");
        }

        /// <summary>
        /// calcul des taxes et la nullification des index de ligne en trop dans l'object transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="request"></param>
        private List<TaxTotal> ComputeTaxTotals(ITransaction transaction, SaveTransactionRequest request, Customer customer)
        {
            AcoSDK.TaxGroup acombaTaxGroup = (AcoSDK.TaxGroup)TaxGroupDAO.Instance.GetAcombaEntityByCpAndUnique(request.Transaction.TaxGroup);

            // get all 5 itaxes for the tax group
            List<ITax> acombaTaxes = TaxDAO.Instance.FetchTaxesFromTaxGroup(acombaTaxGroup);

            // skip firstline[1]
            int itemPosition = 0;
            if (transaction.ILType[1] == InvoicingLineType.IL_Posting) itemPosition++;

            List<TaxTotal> taxTotals = new List<TaxTotal>(acombaTaxes.Count);

            // for each item line
            for (int itemIndex = 0; itemIndex < request.Transaction.Items.Count; itemIndex++)
            {
                // The n-th item reads its selling price from position n, or n + 1 after a posting
                // line. The trailing transport item has no written line and uses TransportFee
                // instead.
                itemPosition++;
                TransactionItem transactionItem = request.Transaction.Items[itemIndex];
                LOG.Debug("compute taxTotals " + transactionItem.Label + " " + transactionItem.Taxable.ToString());

                decimal taxableAmount = new Decimal();
                decimal unitTaxableAmount = new Decimal();

                if (transactionItem.Label.Equals("____TRANSPORT____"))
                {
                    taxableAmount = Decimal.Round(new Decimal(request.Transaction.TransportFee), 2, MidpointRounding.AwayFromZero);
                    unitTaxableAmount = Decimal.Round(new Decimal(request.Transaction.TransportFee), 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    LOG.Debug(string.Format("transaction.ILSellingPrice[{0}] = {1}", itemPosition, transaction.ILSellingPrice[itemPosition]));
                    // set the taxable amount as the total of the line
                    taxableAmount = Decimal.Round(new Decimal(transaction.ILSellingPrice[itemPosition] * transactionItem.Quantity), 2, MidpointRounding.AwayFromZero);
                    // Both the line total (selling price × quantity) and the unit amount are
                    // rounded to cents before tax: a selling price of 17 with quantity 3 gives
                    // 51.00 and 17.00.
                    unitTaxableAmount = Decimal.Round(new Decimal(transaction.ILSellingPrice[itemPosition]), 2, MidpointRounding.AwayFromZero);
                }

                LOG.Debug(string.Format("    taxableAmount = {0}", taxableAmount));
                LOG.Debug(string.Format("    unitTaxableAmount = {0}", unitTaxableAmount));
                int transactionTaxIndex = 0;

                // for each taxes in tax group
                for (int x = 0; x < acombaTaxes.Count; x++)
                {
                    transactionTaxIndex++;
                    LOG.Debug("        tax # " + transactionTaxIndex);

                    // An untaxed item gets the tax's zero-rate line and a zero unit amount for
                    // each tax and adds nothing to the totals. If every item is untaxed, taxTotals
                    // stays empty and Finalize writes no tax lines.
                    if (transactionItem.Taxable == false)
                    {
                        transaction.ILTaxLineRate[itemPosition, transactionTaxIndex] = GetZeroTaxLine(acombaTaxes[x]);
                        transaction.ILUnitTaxAmount[itemPosition, transactionTaxIndex] = 0;
                        continue;
                    }

                    Decimal amount = new Decimal(0);
                    Decimal unitAmount = new Decimal(0);
                    Boolean taxOnTax = false;

                    // si la taxe est par défaut
                    if (transactionItem.UsesDefaultTaxRate())
                    {
                        // With the default rate, the group's tax type decides tax-on-tax, and the
                        // rate comes from the tax's value at the group's default rate line.
                        taxOnTax = acombaTaxGroup.TGTaxType[transactionTaxIndex] == TaxType.TT_TaxableTax;
                        Decimal rate = new Decimal(GetTaxRate(acombaTaxes[x], acombaTaxGroup.TGDefaultTaxRate[transactionTaxIndex]));
                        amount += taxableAmount * rate;
                        unitAmount += unitTaxableAmount * rate;
                        transaction.ILTaxLineRate[itemPosition, transactionTaxIndex] = acombaTaxGroup.TGDefaultTaxRate[transactionTaxIndex];
                    }
                    // sinon on utilise les exceptions de la ligne
                    else if (transactionItem.Taxes != null)
                    {
                        // Explicit line taxes are read in group order, so Taxes needs at least as
                        // many entries as the group has taxes.
                        Decimal rate = new Decimal(transactionItem.Taxes[transactionTaxIndex - 1].Rate);
                        amount += taxableAmount * rate;
                        unitAmount += unitTaxableAmount * rate;
                        transaction.ILTaxLineRate[itemPosition, transactionTaxIndex] = transactionItem.Taxes[transactionTaxIndex - 1].TaxRateLine;
                    }
                    // sinon on prend l'exception soit par client, soit for given item line
                    else
                    {
                        LOG.Info("    ComputingTax " + transactionItem.Label + " - exceptionCP : " + transactionItem.TaxException);

                        // get taxrate from taxexception
                        decimal taxRate = new Decimal();
                        int taxCp = acombaTaxes[x].CardPos;

                        Tax taxFromException = null;
                        // For a customer exempted from this tax, no exception is looked up, and
                        // the default group rate below then applies.
                        if (!Client.IsTaxExempted(customer, taxCp))
                            taxFromException = GetTaxFromTaxException(transactionItem.TaxException, taxCp);

                        // A fixed-amount exception adds the same amount to the line and unit
                        // totals whatever the quantity, and leaves the line's rate field
                        // unwritten.
                        if ((taxFromException?.FixedAmount ?? 0) != 0)
                        {
                            amount += new decimal(taxFromException.FixedAmount);
                            unitAmount += new decimal(taxFromException.FixedAmount);
                        }
                        else
                        {
                            if (taxFromException == null)
                            {
                                taxRate = new Decimal(GetTaxRate(acombaTaxes[x], acombaTaxGroup.TGDefaultTaxRate[transactionTaxIndex]));
                            }
                            else
                            {
                                taxRate = (decimal)taxFromException.Rate;
                            }

                            amount += taxableAmount * taxRate;
                            unitAmount += unitTaxableAmount * taxRate;

                            LOG.Debug(string.Format("        rate (exception de taxes) = {0}", taxRate));

                            // The rate line comes from the exception, or is 0 when none was found.
                            transaction.ILTaxLineRate[itemPosition, transactionTaxIndex] = taxFromException?.TaxRateLine ?? 0;
                        }

                        // Tax-on-tax in this branch follows the exception and is false when there
                        // is none.
                        taxOnTax = taxFromException?.Taxable ?? false;

                    }

                    // creation ou mise à jour du taxTotal correspondant à la taxe actuellement étudiée s'il y en a une sur la ligne
                    if (x == taxTotals.Count)
                    {
                        // The first taxable item creates one entry per tax, in group order; later
                        // items find the entry at index x and add to it. The amount added is
                        // unrounded, since rounding happens below.
                        taxTotals.Add(
                            new TaxTotal
                            {
                                tax = acombaTaxes[x], // this is custom Acomba object. It will have holders
                                total = amount
                            }
                        );
                    }
                    else
                    {
                        taxTotals[x].total += amount;
                    }

                    // Rounding to cents applies only to what follows: the compounded base and the
                    // unit tax amount stored on the line.
                    amount = Decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
                    unitAmount = Decimal.Round(unitAmount, 2, MidpointRounding.AwayFromZero);

                    // calcul du taxable ici car le calcul de taxable utilise juste la quantité (pas d'autre taxe dans le calcul)
                    if (taxOnTax)
                    {
                        // A tax-on-tax adds its rounded amount to the base of the taxes after it.
                        // With a base of 100, a 5% taxable tax gives 5, and a following 9.975% tax
                        // is computed on 105, giving 10.47375, rounded to 10.47.
                        taxableAmount += amount;
                        unitTaxableAmount += unitAmount;
                    }
                    LOG.Debug(string.Format("        amount = {0}", amount));
                    LOG.Debug(string.Format("        unitAmount = {0}", unitAmount));
                    transaction.ILUnitTaxAmount[itemPosition, transactionTaxIndex] = (double)unitAmount;
                }

            }

            return taxTotals;
        }

        private Tax GetTaxFromTaxException(BaseEntity entityRef, Int32 taxCp)
        {
            // The exception is found by CP and unique field from the item's TaxException
            // reference. Its slots, from 1 to MAX_TAXES, are scanned for the one holding taxCp,
            // and a null result means the exception does not cover that tax.
            AcoSDK.TaxException taxException = (AcoSDK.TaxException)TaxExceptionDAO.Instance.GetAcombaEntityByCpAndUnique(entityRef);
            for (int i = 1; i <= Model.Taxes.TaxGroup.MAX_TAXES; i++)
            {
                if (taxException[i] == taxCp)
                {
                    Tax tax = Tax.CreateFromAcoSDK(taxException, i);
                    // Both fixed-amount types, taxable or not, set only FixedAmount on the
                    // returned tax.
                    if (taxException.TETaxType[i] == TaxType.TT_FixedAmount || taxException.TETaxType[i] == TaxType.TT_TaxableFixedAmount)
                    {
                        tax.FixedAmount = taxException.TETaxAmount[i];
                    }
                    else
                    {
                        tax.Taxable = taxException.TETaxType[i] == TaxType.TT_TaxableTax;
                        tax.TaxRateLine = taxException.TETaxRateLine[i];
                        Tax029 tax029 = new Tax029();
                        // Rate types read the rate through Tax029 whatever the SDK version,
                        // dividing the value at the exception's rate line by 100: a value of 5
                        // gives 0.05. If the tax card cannot be read, null is returned and the
                        // caller uses the default group rate.
                        int status = tax029.GetCard(taxCp);

                        if (status == AcombaStatus.SUCCESS)
                        {
                            LOG.Debug("taxException.TETaxRateLine[i] = " + taxException.TETaxRateLine[i]);
                            tax.Rate = (double)tax029[taxException.TETaxRateLine[i]] / 100;
                            LOG.Debug(string.Format("tax.value = {0}", tax.Rate));
                        }
                        else
                        {
                            tax = null;
                        }
                    }

                    return tax;
                }
            }

            return null;
        }

        private int GetZeroTaxLine(ITax tax)
        {
            // Returns the first rate-line index, counting from 0, whose rate is zero; untaxed
            // items point to it. A tax with no zero line among MAX_LINE_RATES fails the save.
            for (int taxLineIndex = 0; taxLineIndex < Tax.MAX_LINE_RATES; taxLineIndex++)
            {
                if (tax[taxLineIndex] == 0)
                    return taxLineIndex;
            }
            throw new Exception(I18n.Get("zeroTaxLineNotFound"));
        }

        private double GetTaxRate(ITax tax, int index)
        {
            double value = 0;

            // Rates are stored in different units depending on the SDK version. Below 29 a stored
            // 500 gives 0.05 (divided by 10000); from 29 on a stored 5 gives 0.05 (divided by
            // 100). The ITax must be the matching concrete type for the cast to succeed.
            if (SDKWrapper.Instance.GetSDKVersion() < 29)
            {
                value = ((AcoSDK.Tax)tax)[index] / 10000.0;
            }
            else
            {
                value = ((Tax029)tax)[index] / 100.0;
            }

            LOG.Debug(string.Format("        rate (par défaut) = {0}", value));

            return value;
        }

        protected void ClearItemFields(ITransaction transaction, Int32 start)
        {
            LOG.Debug("ClearItemFields start:" + start);
            // Resets every line from start + 1 through 100, including each tax column, so values
            // left in unused lines are not saved with the transaction. TANumLines is then set back
            // to start.
            for (int i = start + 1; i <= 100; i++)
            {
                transaction.ILType[i] = 0;
                transaction.ILLineNumber[i] = 0;
                transaction.ILDescription[i] = "";
                transaction.ILSellingPrice[i] = 0;
                transaction.ILPriceBeforeDiscount[i] = 0;
                transaction.ILOrderedQty[i] = 0;
                transaction.ILInvoicedQty[i] = 0;
                transaction.ILProductNumber[i] = "";
                transaction.ILProductCP[i] = 0;
                transaction.ILProductGroupCP[i] = 0;
                transaction.ILCharterCP[i] = 0;
                transaction.ILTotalAmount[i] = 0;

                transaction.ILProjectCP[i] = 0;
                transaction.ILProjectNumber[i] = "";

                transaction.ILProductNumber[i] = "";
                for (int k = 1; k <= Model.Taxes.TaxGroup.MAX_TAXES; k++)
                {
                    transaction.ILTaxLineRate[i, k] = 0;
                    transaction.ILUnitTaxAmount[i, k] = 0;
                }
            }
            transaction.TANumLines = start;
        }

        private void LogItemFields(ITransaction transaction)
        {
            // Does nothing unless debug logging is on. It logs five lines past TANumLines so the
            // log shows that the lines after the last one were cleared.
            if (!LOG.IsDebugEnabled) return;
            LOG.Debug("transaction.TANumLines = " + transaction.TANumLines);
            for (int i = 1; i <= transaction.TANumLines + 5; i++)
            {
                LOG.Debug("-----------------------------------------------------------------------------------");

                LOG.Debug("     transaction.ILType[ " + i + "] = " + transaction.ILType[i]);
                LOG.Debug("     transaction.ILLineNumber[" + i + "] = " + transaction.ILLineNumber[i]);
                LOG.Debug("     transaction.ILDescription[" + i + "] = " + transaction.ILDescription[i]);
                LOG.Debug("     transaction.ILSellingPrice[" + i + "] = " + transaction.ILSellingPrice[i]);
                LOG.Debug("     transaction.ILPriceBeforeDiscount[" + i + "] = " + transaction.ILPriceBeforeDiscount[i]);
                LOG.Debug("     transaction.ILOrderedQty[" + i + "] = " + transaction.ILOrderedQty[i]);
                LOG.Debug("     transaction.ILInvoicedQty[" + i + "] = " + transaction.ILInvoicedQty[i]);
                LOG.Debug("     transaction.ILProductNumber[" + i + "] = " + transaction.ILProductNumber[i]);
                LOG.Debug("     transaction.ILProductCP[" + i + "] = " + transaction.ILProductCP[i]);
                LOG.Debug("     transaction.ILProductGroupCP[" + i + "] = " + transaction.ILProductGroupCP[i]);
                LOG.Debug("     transaction.ILCharterCP[" + i + "] = " + transaction.ILCharterCP[i]);
                LOG.Debug("     transaction.ILTotalAmount[" + i + "] = " + transaction.ILTotalAmount[i]);
                LOG.Debug("     transaction.ILProjectCP[" + i + "] = " + transaction.ILProjectCP[i]);
                LOG.Debug("     transaction.ILProjectNumber[" + i + "] = " + transaction.ILProjectNumber[i]);
                LOG.Debug("-----------------------------------------------------------------------------------");
            }
        }
    }
}
