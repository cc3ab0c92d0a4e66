/*
 * Shared model for orders and invoices: header data, client, optional shipping info, tax group,
 * sales rep, item lines and transport fee, printed as JSON through BaseEntity.
 */
using System;
using System.Collections.Generic;
using AcombaService.Model.Clients;
using AcombaService.Model.Taxes;

namespace AcombaService.Model.Transactions
{
    public class Transaction : BaseEntity
    {
        /// <summary>
        /// Lines numbered below this value are item lines; Order.CreateFromAcomba skips every line
        /// at or above it.
        /// </summary>
        public static readonly int MAX_ITEM_LINE_NUMBER = 990;
        public static readonly int FIRST_TAX_LINE_NUMBER = 991;

        public Client Client { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; }

        public string Reference { get; set; }

        /// <summary>
        /// Ignore if null
        /// </summary>
        public ShippingInfo ShippingInfo { get; set; }

        public TaxGroup TaxGroup { get; set; }

        public SalesRep SalesRep { get; set; }

        public List<TransactionItem> Items { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// Set from the total amount of the shipping line when an order is read.
        /// </summary>
        public double TransportFee { get; set; }

    }
}
