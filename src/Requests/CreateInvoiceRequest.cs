/*
 * An invoice save request adds nothing to the transaction save request.
 */
namespace AcombaService.Requests
{
    public class CreateInvoiceRequest : SaveTransactionRequest
    {
    }
}
