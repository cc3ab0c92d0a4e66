/*
 * Builds the Client model from an SDK customer record. CreateFromAcomba copies address, phone and
 * email text through XmlUtils.CleanInvalidXmlChars and resolves the tax group, territory, project,
 * payment term and sales rep through their DAO singletons into EntityRef values. It also turns a
 * discount number into a fractional rebate and builds the invoiced-to client recursively. The
 * customer passed in is freed with FreeCard whether conversion succeeds or throws, so callers must
 * not read it afterwards.
 */
using AcombaService.Model.Taxes;
using AcombaService.SDK;
using System;
using Utilities;

namespace AcombaService.Model.Clients
{
    /// <summary>
    /// Flat customer model; related records are held as EntityRef values except InvoicedTo, which
    /// is a full nested Client.
    /// </summary>
    public class Client : BaseEntity
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(Client));

        public long IdProgression { get; set; }
        public String Label { get; set; }
        public String Number { get; set; }
        public String CareOf { get; set; }
        public String Address { get; set; }
        public String City { get; set; }
        public String PostalCode { get; set; }
        public String Province { get; set; }
        public String IsoCountry { get; set; }

        public String PhoneMain { get; set; }
        public String PhoneMainExt { get; set; }
        public String PhoneMainDesc { get; set; }
        public String Fax { get; set; }
        public String FaxExt { get; set; }
        public String FaxDesc { get; set; }
        public String PhoneUser1 { get; set; }
        public String PhoneUser1Ext { get; set; }
        public String PhoneUser1Desc { get; set; }
        public String PhoneUser2 { get; set; }
        public String PhoneUser2Ext { get; set; }
        public String PhoneUser2Desc { get; set; }

        public String Email { get; set; }
        public String EmailPersonal { get; set; }
        public String EmailOther { get; set; }

        public String Index { get; set; }
        public int Language { get; set; }

        public EntityRef TaxGroup { get; set; }
        public EntityRef Territory { get; set; }
        public EntityRef Project { get; set; }
        public EntityRef PaymentTerm { get; set; }
        public EntityRef SalesRep { get; set; }

        public String Comment { get; set; }
        public bool PrintCommentInTransactions { get; set; }
        public bool ShowComment { get; set; }
        public float Rebate { get; set; }

        /// <summary>
        /// Set only when CuInvoicedToCP is above zero and that customer is found; otherwise left
        /// null.
        /// </summary>
        public Client InvoicedTo { get; set; }

        public int MarginType { get; set; }

        /// <summary>
        /// Reads customer indexes 1 through TaxGroup.MAX_TAXES inclusive and returns true on the
        /// first one equal to taxCp, false if none match.
        /// </summary>
        public static bool IsTaxExempted(AcoSDK.Customer customer, int taxCp)
        {
            for (int i = 1; i <= Taxes.TaxGroup.MAX_TAXES; i++)
            {
                if (customer[i] == taxCp) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null for a null customer without calling FreeCard. The language argument is only
        /// handed on to the recursive call for the invoiced-to customer.
        /// </summary>
        public static Client CreateFromAcomba(AcoSDK.Customer acombaCustomer, string language)
        {
            if (acombaCustomer == null) return null;

            Client client = new Client();

            // Every read sits inside the try so the finally can release the card even when a DAO
            // lookup or the discount search throws.
            try
            {
                client.Cp = acombaCustomer.CardPos;
                client.Unique = acombaCustomer.CuUnique;
                client.Active = acombaCustomer.CuActive != 0;
                client.Label = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuName);
                client.Number = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuNumber);
                client.CareOf = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuCareOf);
                client.Address = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuAddress);

                client.City = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuCity);
                client.PostalCode = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuPostalCode);
                client.Province = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuProvince);
                client.IsoCountry = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuISOCountryCode);

                // The three email slots map in order to Email, EmailPersonal and EmailOther.
                client.Email = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuEMail(AcoSDK.EMailType.EMail_One));
                client.EmailPersonal = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuEMail(AcoSDK.EMailType.EMail_Two));
                client.EmailOther = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuEMail(AcoSDK.EMailType.EMail_Three));

                client.PhoneUser1 = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneNumber(AcoSDK.PhoneType.Ph_User1));
                client.PhoneUser1Ext = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneExtention(AcoSDK.PhoneType.Ph_User1));
                client.PhoneUser1Desc = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneDescription(AcoSDK.PhoneType.Ph_User1));

                client.PhoneMain = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneNumber(AcoSDK.PhoneType.Ph_Number));
                client.PhoneMainExt = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneExtention(AcoSDK.PhoneType.Ph_Number));
                client.PhoneMainDesc = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneDescription(AcoSDK.PhoneType.Ph_Number));

                client.Fax = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneNumber(AcoSDK.PhoneType.Ph_Fax));
                client.FaxExt = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneExtention(AcoSDK.PhoneType.Ph_Fax));
                client.FaxDesc = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneDescription(AcoSDK.PhoneType.Ph_Fax));

                client.PhoneUser2 = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneNumber(AcoSDK.PhoneType.Ph_User2));
                client.PhoneUser2Ext = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneExtention(AcoSDK.PhoneType.Ph_User2));
                client.PhoneUser2Desc = XmlUtils.CleanInvalidXmlChars(acombaCustomer.get_CuPhoneDescription(AcoSDK.PhoneType.Ph_User2));

                client.Language = acombaCustomer.CuLanguage;

                AcoSDK.TaxGroup acoTaxGroup;

                // With a CuTaxGroupCP of 0, the tax group Cp is read instead from control customer
                // card 1, indexed by the customer's CuReceivable value.
                if (acombaCustomer.CuTaxGroupCP == 0)
                {
                    AcoSDK.ControlCustomer controlCustomer = new AcoSDK.ControlCustomer();
                    controlCustomer.GetCard(1);

                    acoTaxGroup = (AcoSDK.TaxGroup)DAO.TaxGroupDAO.Instance.GetAcombaEntityByCp(controlCustomer[acombaCustomer.CuReceivable]);
                }
                else
                {
                    acoTaxGroup = (AcoSDK.TaxGroup)DAO.TaxGroupDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuTaxGroupCP);
                }

                // A lookup that returns null still gives a reference built from 0 and 0 rather
                // than a null TaxGroup; territory, project, payment term and sales rep below
                // follow the same pattern.
                client.TaxGroup = EntityRef.CreateRef(acoTaxGroup?.CardPos ?? 0, acoTaxGroup?.TGUnique ?? 0);

                client.Comment = XmlUtils.CleanInvalidXmlChars(acombaCustomer.CuComment);
                client.PrintCommentInTransactions = (acombaCustomer.CuPrintCommentInTransactions != 0);
                client.ShowComment = (acombaCustomer.CuShowComment != 0);
                client.MarginType = (int)acombaCustomer.CuMarginType;

                // These lookups call GetAcombaEntityByCp directly, so no unique check is made on
                // the referenced records.
                AcoSDK.Territory acoTerritory = (AcoSDK.Territory)DAO.TerritoryDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuTerritoryCP);
                client.Territory = EntityRef.CreateRef(acoTerritory?.CardPos ?? 0, acoTerritory?.TeUnique ?? 0);

                AcoSDK.Project acoProject = (AcoSDK.Project)DAO.ProjectDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuProjectCP);
                client.Project = EntityRef.CreateRef(acoProject?.CardPos ?? 0, acoProject?.PrUnique ?? 0);

                AcoSDK.CustomerTerm acoCustomerTerm = (AcoSDK.CustomerTerm)DAO.PaymentTermDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuTermCP);
                client.PaymentTerm = EntityRef.CreateRef(acoCustomerTerm?.CardPos ?? 0, acoCustomerTerm?.CTUnique ?? 0);

                AcoSDK.SalesRep acoSalesRep = (AcoSDK.SalesRep)DAO.SalesRepDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuSalesRepCP);
                client.SalesRep = EntityRef.CreateRef(acoSalesRep?.CardPos ?? 0, acoSalesRep?.SRUnique ?? 0);

                // Rebate stays 0 unless the customer allows discounts and has a nonzero discount
                // number.
                client.Rebate = 0;
                if (acombaCustomer.CuDiscountAllowed != 0 && acombaCustomer.CuDiscountNumber != 0)
                {
                    var discount = GetAcoDiscountByNumber(acombaCustomer.CuDiscountNumber);
                    // The stored value is scaled by 10000, so a stored 1250 becomes 0.125f. A
                    // discount number that is not found leaves the rebate at 0.
                    client.Rebate = discount != null ? ((float)discount[0]) / 10000.0f : 0;
                }

                // The nested conversion frees the invoiced-to card in its own finally and follows
                // that customer's own invoiced-to link in turn, walking the chain until a customer
                // has none.
                if (acombaCustomer.CuInvoicedToCP > 0)
                {
                    AcoSDK.Customer customerInvoicedTo = (AcoSDK.Customer)DAO.ClientDAO.Instance.GetAcombaEntityByCp(acombaCustomer.CuInvoicedToCP);
                    client.InvoicedTo = CreateFromAcomba(customerInvoicedTo, language);
                }
            }
            catch (Exception e)
            {
                // A bare throw rethrows the same exception, keeping its original stack trace after
                // logging.
                LOG.Error("Unable to convert customer", e);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, so the caller's Customer is released by the
                // time this method returns or throws.
                acombaCustomer.FreeCard();
            }

            return client;
        }

        /// <summary>
        /// Looks a territory up through its number as primary key and returns its description, or
        /// null for any status other than SUCCESS.
        /// </summary>
        private static string GetTerritoryDescription(int number)
        {
            AcoSDK.Territory territory = new AcoSDK.Territory();
            territory.PKey_TeNumber = number;
            int status = territory.GetFromPrimaryKey();
            if (status == AcombaStatus.SUCCESS)
                return territory.TeDescription;
            return null;
        }

        /// <summary>
        /// Searches discounts by number; returns the filled record on SUCCESS and null on
        /// NOT_FOUND.
        /// </summary>
        private static AcoSDK.Discount GetAcoDiscountByNumber(int search)
        {
            LOG.Debug($"GetAcoDiscountByNumber({search})");
            int status;

            AcoSDK.Discount acoDiscount = new AcoSDK.Discount();
            acoDiscount.PKey_DiNumber = search;

            status = acoDiscount.FindKey(1, true);

            if (status == AcombaStatus.SUCCESS)
            {
                LOG.Debug($"Discount {search} found");
                return acoDiscount;
            }
            else if (status == AcombaStatus.NOT_FOUND)
            {
                LOG.Debug($"Discount {search} NOT found");
            }
            else
            {
                // Any other status throws with the SDK's error text, which CreateFromAcomba then
                // logs and rethrows.
                throw new Exception("Erreur : " + SDKWrapper.Instance.GetErrorMessage(status));
            }
            return null;
        }
    }

}
