/*
 * Severity of a message: error, warning or information.
 */
namespace Utilities
{
    public enum MessageType
    {
        ERROR,
        WARNING,
        INFO
    }
}
