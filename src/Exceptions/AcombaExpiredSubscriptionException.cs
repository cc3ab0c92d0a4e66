/*
 * Exception type with only a parameterless constructor, carrying no message or data.
 */
using System;

namespace AcombaService.Exceptions {
    public class AcombaExpiredSubscriptionException : Exception {
        public AcombaExpiredSubscriptionException() : base() { }
    }
}
