/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace AcombaService.Exceptions {
    public class CreateClientInvalidRelatedEntityException : Exception {

        public CreateClientInvalidRelatedEntityException(string message) : base(message) {
        }
    }
}
