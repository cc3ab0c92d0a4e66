/*
 * Configuration error exception that carries a message and its underlying cause.
 */
using System;
namespace AcombaService.Exceptions
{
    public class PlConfigException : Exception
    {
        public PlConfigException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
