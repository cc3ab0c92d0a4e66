/*
 * Builds an Order model from an SDK transaction and its invoicing record. It copies the header
 * fields, resolves the client, sales rep and tax group through the DAO singletons, and takes the
 * client address from either the invoicing or the ship-to fields. It then loads the transaction
 * card and walks its lines, turning item lines into TransactionItems and a shipping line into the
 * transport fee. Tax cards are read through one of two SDK types chosen by the SDK version (below
 * 29 or not), and that choice also changes the scale of the rates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AcombaService.Model.Clients;
using AcombaService.Model.Products;
using AcombaService.Model.Taxes;
using AcombaService.SDK;
using log4net;
using static AcoSDK.InvoicingLineType;
using static AcoSDK.PhoneType;

namespace AcombaService.Model.Transactions
{
    public class Order : Transaction
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(Order));

        /// <summary>
        /// Returns null when the transaction card at invoicing.CardPos is not found, and throws
        /// with the SDK error text for any other non-success status; the client, sales rep and tax
        /// group lookups have already run by then.
        /// </summary>
        public static Order CreateFromAcomba(AcoSDK.Transaction transaction, AcoSDK.Invoicing invoicing, string language)
        {
            Order order = new Order
            {
                Cp = invoicing.CardPos,
                Reference = invoicing.InReference,
                Items = new List<TransactionItem>(),
                Description = invoicing.InDescription,
                Number = invoicing.InInvoiceNumber,
                Date = invoicing.InDate,
                Client = Client.CreateFromAcomba(AcombaService.DAO.ClientDAO.Instance.GetAcombaCustomerByNumber(invoicing.InCustomerSupplierNumber), language)
            };
            // A customer that can't be resolved still gets an empty Client, so the address
            // assignments below have a target instead of throwing.
            if(order.Client == null)
            {
                order.Client = new Client();
            }
            order.SalesRep = SalesRep.CreateFromAcomba((global::AcoSDK.SalesRep)AcombaService.DAO.SalesRepDAO.Instance.GetAcombaEntityByCp(invoicing.InSalesRepCP));
            // The raw SDK tax group is kept because GetTaxes needs its tax-card positions; the
            // model copy is what goes on the order.
            AcoSDK.TaxGroup acoTaxGroup = (AcoSDK.TaxGroup)AcombaService.DAO.TaxGroupDAO.Instance.GetAcombaEntityByCp(invoicing.InTaxGroupCP);
            order.TaxGroup = AcombaService.Model.Taxes.TaxGroup.CreateFromAcomba(acoTaxGroup);

            // With no invoiced-to party, the invoicing address fills the client and any ship-to
            // data becomes ShippingInfo. Otherwise the ship-to address and phones fill the client,
            // and ShippingInfo stays null.
            if(order.Client.InvoicedTo == null)
            {
                order.Client.Address = invoicing.InAddress;
                order.Client.City = invoicing.InCity;
                order.Client.PostalCode = invoicing.InPostalCode;
                order.Client.IsoCountry = invoicing.InISOCountryCode;
                order.Client.PhoneMain = invoicing[Ph_Number];
                order.Client.Fax = invoicing[Ph_Fax];
                order.ShippingInfo = GetShippingInfo(invoicing);
            }
            else
            {
                order.Client.Address = invoicing.InShipAddress;
                order.Client.City = invoicing.InShipCity;
                order.Client.PostalCode = invoicing.InShipPostalCode;
                order.Client.IsoCountry = invoicing.InShipISOCountryCode;
                order.Client.PhoneMain = invoicing.InShipPhoneNumber[Ph_Number];
                order.Client.Fax = invoicing.InShipPhoneNumber[Ph_Fax];
            }

            int status = transaction.GetCard(invoicing.CardPos);
            if(status == AcombaStatus.NOT_FOUND)
            {
                return null;
            }
            if(status != AcombaStatus.SUCCESS)
            {
                throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
            }
            // Stays null when there is no tax group, which makes IsTaxable return false for every
            // line.
            List<object> taxes = null;
            if(acoTaxGroup != null)
            {
                taxes = GetTaxes(acoTaxGroup, new List<object>());
            }

            for(int i = 1; i <= transaction.TANumLines; i++)
            {
                if(transaction.get_ILLineNumber(i) < MAX_ITEM_LINE_NUMBER && transaction.get_ILStatus(i) == 0)
                {
                    var item = new TransactionItem();

                    Product product = AcombaService.DAO.ProductDAO.Instance.GetProductByNumber(transaction.get_ILProductNumber(i), language);
                    // An unknown product number keeps only the line's product group number, so the
                    // line is still recorded.
                    if(product != null)
                    {
                        item.Product = product;
                    }
                    else
                    {
                        item.ProductGroupNumber = transaction.get_ILProductGroupNumber(i);
                    }

                    item.Label = transaction.get_ILDescription(i);
                    item.Quantity = transaction.get_ILOrderedQty(i);
                    item.Price = transaction.get_ILPriceBeforeDiscount(i);
                    LOG.Debug($"transaction.ILPriceBeforeDiscount[{i}] = {transaction.get_ILPriceBeforeDiscount(i)}");
                    LOG.Debug($"transaction.ILDiscountPercent[{i}] = {transaction.get_ILDiscountPercent(i)}");
                    // The raw discount is divided by 100 twice: a raw 1500 gives 0.15.
                    item.Rebate = (float)(transaction.get_ILDiscountPercent(i) / 100.0 / 100.0);
                    item.Taxable = IsTaxable(transaction, i, taxes);
                    item.Taxes = GetItemTaxes(transaction, i, order.TaxGroup);
                    order.Items.Add(item);
                }
                // This check is separate from the item filter, so a shipping line can also become
                // an item, and a later shipping line overwrites the fee set by an earlier one.
                if(transaction.get_ILType(i) == AcoSDK.InvoicingLineType.IL_Shipping)
                {
                    order.TransportFee = transaction.get_ILTotalAmount(i);
                }
            }

            LOG.Info($"Sync order : {order} TaNumLines= {transaction.TANumLines}");

            return order;
        }

        /// <summary>
        /// Reads the group's tax-card positions 1..MAX_TAXES, stops at the first zero and loads one
        /// card per position, throwing on any failed load. For example, positions 12, 15, 0 give
        /// two cards.
        /// </summary>
        private static List<object> GetTaxes(AcoSDK.TaxGroup taxGroup, List<object> taxes)
        {
            if(taxGroup == null) return taxes;

            for(int i = 1; i <= TaxGroup.MAX_TAXES; i++)
            {
                if(taxGroup[i] == 0)
                {
                    break;
                }
                object tax;
                int status;
                // The list holds plain objects so either card type fits; readers must cast using
                // the same version test.
                if(SDKWrapper.Instance.GetSDKVersion() < 29)
                {
                    tax = new AcoSDK.Tax();
                    status = ((AcoSDK.Tax)tax).GetCard(taxGroup[i]);
                }
                else
                {
                    tax = new AcoSDK.Tax029();
                    status = ((AcoSDK.Tax029)tax).GetCard(taxGroup[i]);
                }
                if(status != AcombaStatus.SUCCESS) throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
                taxes.Add(tax);
            }
            return taxes;
        }

        /// <summary>
        /// A line is taxable when any tax card (taxes[i-1], SDK slot i) has a positive value at
        /// that line's rate index. A null list means not taxable.
        /// </summary>
        private static bool IsTaxable(AcoSDK.ITransaction transaction, int idx, List<object> taxes)
        {
            if(taxes == null) return false;
            for(int i = 1; i <= taxes.Count; i++)
            {
                if(SDKWrapper.Instance.GetSDKVersion() < 29)
                {
                    if(((AcoSDK.Tax)taxes[i - 1])[transaction.get_ILTaxLineRate(idx, i)] > 0) return true;
                }
                else
                {
                    if(((AcoSDK.Tax029)taxes[i - 1])[transaction.get_ILTaxLineRate(idx, i)] > 0) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clones each group tax, sets the line's rate index on it and looks up the matching rate.
        /// Returns null when every index equals the group default, so the whole list is kept only
        /// if at least one slot differs.
        /// </summary>
        private static List<Tax> GetItemTaxes(AcoSDK.Transaction transaction, int itemIdx, TaxGroup taxGroup)
        {
            if(taxGroup == null) return null;

            List<Tax> taxes = new List<Tax>();
            bool useDefaultValue = true;
            for(int i = 0; i < taxGroup.Taxes.Count; i++)
            {
                Tax tax = taxGroup.Taxes[i];
                Tax taxLine = tax.Clone();
                taxLine.TaxRateLine = transaction.get_ILTaxLineRate(itemIdx, i + 1);
                if(useDefaultValue && taxLine.TaxRateLine != tax.TaxRateLine) useDefaultValue = false;
                taxLine.Rate = GetTaxRate(tax.Cp, taxLine.TaxRateLine);
                taxes.Add(taxLine);
            }
            return useDefaultValue ? null : taxes;
        }

        private static double GetTaxRate(int taxCp, int taxRateLine)
        {
            double rate = 0;
            if(SDKWrapper.Instance.GetSDKVersion() < 29)
            {
                AcoSDK.Tax tax = new AcoSDK.Tax();
                int status = tax.GetCard(taxCp);
                if(status != AcombaStatus.SUCCESS) throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
                // The raw value is divided by 10000: for example, 1500 gives 0.15.
                rate = tax[taxRateLine] / 10000.0;
            }
            else
            {
                AcoSDK.Tax029 tax = new AcoSDK.Tax029();
                int status = tax.GetCard(taxCp);
                if(status != AcombaStatus.SUCCESS) throw new Exception(SDKWrapper.Instance.GetErrorMessage(status));
                // The raw value is divided by 100: for example, 1500 gives 15.0.
                rate = tax[taxRateLine] / 100.0;
            }
            LOG.Debug($"        rate (par défaut) = {rate}");
            return rate;
        }

        /// <summary>
        /// Returns null when every ship-to string checked is null or empty; extensions and
        /// descriptions are not part of that check.
        /// </summary>
        private static ShippingInfo GetShippingInfo(AcoSDK.Invoicing invoicing)
        {
            if(string.IsNullOrEmpty(invoicing.InShipAddress)
                && string.IsNullOrEmpty(invoicing.InShipCareOf)
                && string.IsNullOrEmpty(invoicing.InShipCity)
                && string.IsNullOrEmpty(invoicing.InShipName)
                && string.IsNullOrEmpty(invoicing.InShipPostalCode)
                && string.IsNullOrEmpty(invoicing.InShipPhoneNumber[Ph_Number])
                && string.IsNullOrEmpty(invoicing.InShipPhoneNumber[Ph_Fax])) return null;

            ShippingInfo shippingInfo = new ShippingInfo
            {
                Address = invoicing.InShipAddress,
                CareOf = invoicing.InShipCareOf,
                City = invoicing.InShipCity,
                Name = invoicing.InShipName,
                PostalCode = invoicing.InShipPostalCode,
                PhoneMain = invoicing.InShipPhoneNumber[Ph_Number],
                PhoneMainExt = invoicing.InShipPhoneExtention[Ph_Number],
                PhoneMainDesc = invoicing.InShipPhoneDescription[Ph_Number],
                Fax = invoicing.InShipPhoneNumber[Ph_Fax],
                FaxExt = invoicing.InShipPhoneExtention[Ph_Fax],
                FaxDesc = invoicing.InShipPhoneDescription[Ph_Fax]
            };

            return shippingInfo;
        }
    }
}
