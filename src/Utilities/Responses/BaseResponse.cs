using System;

namespace Utilities.Responses
{
    /// <summary>
    /// A response is an error when Exception is set.
    /// </summary>
    public class BaseResponse
    {
        public BaseResponse()
        {
        }

        public BaseResponse(Exception e)
        {
            SetException(e);
        }

        public string Exception { get; set; }

        public string ExceptionClassName { get; set; }

        /// <summary>
        /// Keeps the exception's message (readable by a user) and its class name.
        /// </summary>
        public void SetException(Exception e)
        {
            Exception = e.Message;
            ExceptionClassName = e.GetType().Name;
        }
    }
}
