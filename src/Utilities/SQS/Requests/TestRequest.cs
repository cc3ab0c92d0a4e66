/*
 * A request that carries only the BaseRequest fields.
 */
namespace Utilities.SQS.Requests
{
    public class TestRequest : BaseRequest
    {
    }
}
