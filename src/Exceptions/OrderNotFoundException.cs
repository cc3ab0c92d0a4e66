/*
 * Exception type that can keep an order number in a private property, while its message stays the
 * default one.
 */
using System;

namespace AcombaService.Exceptions {
    public class OrderNotFoundException : Exception {
        public OrderNotFoundException() : base() { }

        public OrderNotFoundException(string orderNumber) {
            OrderNumber = orderNumber;
        }

        private string OrderNumber { get; set; }
    }
}
