/*
 * Reads and writes customer cards through the accounting SDK. A lazily created single instance
 * streams matching customers to a response queue in batches, looks customers up by card position
 * or number, creates new cards after checking each related entity, and links a customer to the
 * customer it is invoiced to. Every SDK status other than success or not-found becomes an
 * exception carrying the localized error text. Creating a card runs the related-entity checks
 * before AddCard. Updating the invoiced-to link reserves the card and frees it afterward, whether
 * or not the change succeeds.
 */
using AcombaService.Model.Clients;
using Utilities.SQS.Requests;
using System;
using System.Collections.Generic;
using log4net;
using Utilities.SQS;
using AcombaService.SQS;
using AcoSDK;
using AcombaService.Exceptions;
using AcombaService.SDK;

namespace AcombaService.DAO
{
    public class ClientDAO : BaseDAO, DAOStreaming
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(ClientDAO));

        /// <summary>
        /// Set on the first read of Instance and reused after that.
        /// </summary>
        private static ClientDAO instance = null;

        private ClientDAO()
        {
        }

        public static ClientDAO Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ClientDAO();
                }
                return instance;
            }
        }

        /// <summary>
        /// Walks every customer in key-1 order. In FULL mode it keeps all of them; otherwise it
        /// keeps only those modified at or after LastSync. Each kept card is converted in the
        /// request language and sent as soon as BATCH_SIZE have gathered. Returns the total number
        /// kept across all batches.
        /// </summary>
        public int StreamToProgression(SyncRequest syncRequest)
        {
            AcoSDK.Customer customer = new AcoSDK.Customer();
            int counter = 0;
            int status = customer.FirstKey(1, true);
            var resultList = new List<object>();
            while (status == AcombaStatus.SUCCESS)
            {
                if (syncRequest.Mode == SyncMode.FULL || (customer.CuTimeModified >= syncRequest.LastSync))
                {
                    counter++;
                    resultList.Add(Client.CreateFromAcomba(customer, syncRequest.Lang));
                    if (resultList.Count == BATCH_SIZE)
                    {
                        SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, resultList);
                        // Clearing after each send keeps every batch at most BATCH_SIZE long and
                        // stops a card from being sent twice.
                        resultList.Clear();
                    }
                }
                status = customer.NextKey(1, true);
            }

            // Flushes the last partial batch: 25 matches with a batch size of 10 go out as 10,
            // 10, 5. With no matches nothing is sent.
            if (resultList.Count > 0)
                SQSSender.Instance.SendEntities(syncRequest.ResponseQueueUrl, resultList);
            return counter;
        }


        /// <summary>
        /// Card position 0 is treated as no card and answers null without touching the SDK. A
        /// missing card also answers null, with a warning, and any other status throws.
        /// </summary>
        public override object GetAcombaEntityByCp(int cp)
        {
            LOG.Debug(string.Format("GetAcombaEntityByCp({0})", cp));
            if (cp == 0)
                return null;
            AcoSDK.Customer customer = new AcoSDK.Customer();
            int rCode = customer.GetCard(cp);
            if (rCode == AcombaStatus.SUCCESS)
            {
                return customer;
            }
            else if (rCode == AcombaStatus.NOT_FOUND)
            {
                LOG.Warn(string.Format("CP : {0} not found", cp));
                return null;
            }
            throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(rCode));
        }

        /// <summary>
        /// Throws InvalidCastException if given anything other than a customer card.
        /// </summary>
        protected override int GetUnique(object acombaEntity)
        {
            AcoSDK.Customer customer = (AcoSDK.Customer)acombaEntity;
            return customer.CuUnique;
        }

        /// <summary>
        /// Looks the customer up by exact number on key 1. Returns null when no card has that
        /// number and throws for any other failing status.
        /// </summary>
        public AcoSDK.Customer GetAcombaCustomerByNumber(string number)
        {
            AcoSDK.Customer customer = new AcoSDK.Customer();
            customer.PKey_CuNumber = number;
            int rCode = customer.FindKey(1, true);
            if (rCode == AcombaStatus.SUCCESS)
            {
                return customer;
            } else if (rCode == AcombaStatus.NOT_FOUND)
                return null;
            throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(rCode));
        }

        /// <summary>
        /// Adds a customer card made from the client; a blank number gets the next free one. Each
        /// related entity is checked first and refused with its own message.
        /// </summary>
        public AcoSDK.Customer CreateCustomer(Client client)
        {
            AcoSDK.Customer customer = new AcoSDK.Customer();
            customer.BlankCard();
            customer.CuNumber = client.Number;
            customer.CuName = client.Label;
            customer.CuActive = 1;
            customer.CuCareOf = client.CareOf;
            customer.CuAddress = client.Address;
            customer.CuCity = client.City;
            customer.CuPostalCode = client.PostalCode;
            customer.CuProvince = client.Province;
            customer.CuISOCountryCode = client.IsoCountry;
            SetPhone(customer, PhoneType.Ph_Number, client.PhoneMain, client.PhoneMainExt, client.PhoneMainDesc);
            SetPhone(customer, PhoneType.Ph_Fax, client.Fax, client.FaxExt, client.FaxDesc);
            SetPhone(customer, PhoneType.Ph_User1, client.PhoneUser1, client.PhoneUser1Ext, client.PhoneUser1Desc);
            SetPhone(customer, PhoneType.Ph_User2, client.PhoneUser2, client.PhoneUser2Ext, client.PhoneUser2Desc);
            customer.CuEMail[EMailType.EMail_One] = client.Email;
            customer.CuEMail[EMailType.EMail_Two] = client.EmailPersonal;
            customer.CuEMail[EMailType.EMail_Three] = client.EmailOther;
            customer.CuLanguage = client.Language;
            customer.CuComment = client.Comment;
            customer.CuPrintCommentInTransactions = client.PrintCommentInTransactions ? 1 : 0;
            customer.CuShowComment = client.ShowComment ? 1 : 0;
            // A missing relation becomes 0 and passes unchecked. These checks run before AddCard,
            // so one bad relation stops the card from being added at all.
            customer.CuTaxGroupCP = ValidateRelatedEntity(TaxGroupDAO.Instance, client.TaxGroup?.Cp ?? 0, "invalidTaxGroup");
            customer.CuTerritoryCP = ValidateRelatedEntity(TerritoryDAO.Instance, client.Territory?.Cp ?? 0, "invalidTerritory");
            customer.CuProjectCP = ValidateRelatedEntity(ProjectDAO.Instance, client.Project?.Cp ?? 0, "invalidProject");
            customer.CuTermCP = ValidateRelatedEntity(PaymentTermDAO.Instance, client.PaymentTerm?.Cp ?? 0, "invalidPaymentTerm");
            customer.CuSalesRepCP = ValidateRelatedEntity(SalesRepDAO.Instance, client.SalesRep?.Cp ?? 0, "invalidSalesRep");

            int rCode = customer.AddCard();
            if (rCode != AcombaStatus.SUCCESS)
            {
                throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(rCode));
            }
            LOG.Info(string.Format("Customer {0} created. CP = {1}", customer.CuNumber, customer.CardPos));
            return customer;
        }

        private static void SetPhone(AcoSDK.Customer customer, PhoneType type, string number, string extension, string description)
        {
            customer.CuPhoneNumber[type] = number;
            customer.CuPhoneExtention[type] = extension;
            customer.CuPhoneDescription[type] = description;
        }

        /// <summary>
        /// Points the customer's invoiced-to fields at the other card's position and number, then
        /// saves with ModifyCard. The finally block frees the card and its number whether the save
        /// works or throws. Failures while freeing are only logged, so they don't replace the
        /// exception that is already in flight.
        /// </summary>
        public AcoSDK.Customer UpdateInvoicedTo(AcoSDK.Customer customer, AcoSDK.Customer invoicedToCustomer)
        {
            // The language is read before ReserveCard; if the reserved card then reports 3, this
            // earlier value is put back.
            int language = customer.CuLanguage;
            int rCode = customer.ReserveCard(customer.CardPos);
            try
            {
                if (customer.CuLanguage == 3)
                    customer.CuLanguage = language;
                customer.CuInvoicedToCP = invoicedToCustomer.CardPos;
                LOG.Debug("updating Customer.CuInvoicedToCp to " + invoicedToCustomer.CardPos);
                customer.CuInvoicedToNumber = invoicedToCustomer.CuNumber;
                LOG.Debug("updating Customer.CuInvoicedToNumber to " + invoicedToCustomer.CuNumber);
                // A failed reservation throws here, so ModifyCard is not reached, though the
                // finally block still frees the card.
                if (rCode != AcombaStatus.SUCCESS)
                {
                    throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(rCode));
                }
                rCode = customer.ModifyCard(true);
                if (rCode != AcombaStatus.SUCCESS)
                {
                    throw new Exception(I18n.Get("error") + ": " + SDKWrapper.Instance.GetErrorMessage(rCode));
                }
            }
            finally
            {
                try
                {
                    customer.FreeCard();
                }
                catch (Exception e)
                {
                    LOG.Error("Unable to free card", e);
                }
                try
                {
                    customer.FreeCardNumber();
                }
                catch (Exception e)
                {
                    LOG.Error("Unable to free card number", e);
                }
            }

            return customer;
        }

        /// <summary>
        /// Returns cp unchanged when the entity exists, and 0 passes straight through as no
        /// relation. A missing entity throws inside the try and so lands in the catch along with
        /// any lookup error. Both cases are logged and rethrown as
        /// CreateClientInvalidRelatedEntityException with the given message key; for example, a tax
        /// group cp of 42 that is not found yields the invalidTaxGroup text.
        /// </summary>
        private int ValidateRelatedEntity(BaseDAO dao, int cp, string errorMessageKey)
        {
            if (cp == 0)
                return cp;
            try
            {
                if (dao.GetAcombaEntityByCp(cp) == null)
                {
                    throw new Exception(I18n.Get(errorMessageKey));
                }
            }
            catch (Exception e)
            {
                LOG.Error($"Unable to read cp # {cp} in dao :{dao.GetType().Name}", e);
                throw new CreateClientInvalidRelatedEntityException(I18n.Get(errorMessageKey));
            }
            return cp;
        }
    }
}
