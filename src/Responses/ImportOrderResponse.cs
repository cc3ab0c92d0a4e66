/*
 * Reports one imported order by its number; the single-argument constructor leaves Order null, so
 * only the number is returned.
 */
using AcombaService.Model.Transactions;
using Utilities.Responses;

namespace AcombaService.Responses
{
    public class ImportOrderResponse : BaseResponse
    {

        public ImportOrderResponse(string number)
        {
            Number = number;
        }

        public ImportOrderResponse(string number, Order order)
        {
            Number = number;
            Order = order;
        }

        public string Number { get; set; }

        public Order Order { get; set; }
    }
}
