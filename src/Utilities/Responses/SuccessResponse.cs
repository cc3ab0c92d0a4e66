/*
 * Adds nothing to BaseResponse; with no exception set, it reads as a success.
 */
namespace Utilities.Responses
{
    public class SuccessResponse : BaseResponse
    {
    }
}
