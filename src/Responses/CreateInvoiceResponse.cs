/*
 * An invoice save response adds no fields to the transaction save response.
 */
namespace AcombaService.Responses
{
    public class CreateInvoiceResponse : SaveTransactionResponse
    {
    }
}
