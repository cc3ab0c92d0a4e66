/*
 * Exception type with only a parameterless constructor, carrying no message or data.
 */
using System;

namespace AcombaService.Exceptions {
    public class OrderIllegalClientUpdateException : Exception {
        public OrderIllegalClientUpdateException() : base() {}
    }
}
