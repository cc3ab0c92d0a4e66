/*
 * Result of saving an order: it echoes the Cp and number from the request and records the Cp and
 * number of the created invoice.
 */
namespace AcombaService.Responses
{
    public class SaveOrderResponse : SaveTransactionResponse
    {
        #region Attribute from Request
        public int CpFromRequest { get; set; }

        public string NumberFromRequest { get; set; }
        #endregion Attribute from Request
        #region Attribute from Invoice
        public int InvoiceCP { get; set; }

        public string InvoiceNumber { get; set; }
        #endregion Attribute from Invoice

    }
}
