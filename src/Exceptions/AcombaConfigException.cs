/*
 * Signals a configuration error, either by wrapping a cause with a message or by carrying a
 * message key, a detail and optional extra text.
 */
using System;
namespace AcombaService.Exceptions
{
    public class AcombaConfigException : Exception
    {
        public AcombaConfigException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public AcombaConfigException(string messageKey, string detail, string extraMessage = null)
        {
            MessageKey = messageKey;
            Detail = detail;
            ExtraMessage = extraMessage;
        }
        public string MessageKey { get; }
        public string Detail { get;  }
        public string ExtraMessage { get; set; }
        /// <summary>
        /// ExtraMessage takes priority over Message when set, and the base text is the last
        /// fallback.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(ExtraMessage))
                return ExtraMessage;
            else if (!string.IsNullOrEmpty(Message))
                return Message;
            return base.ToString();
        }
    }
}
