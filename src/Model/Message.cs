/*
 * Pairs a message type with a detail text; the parameterless constructor leaves both unset.
 */
using Utilities;

namespace AcombaService.Model
{
    public class Message
    {
        public Message()
        {
        }

        public Message(MessageType type, string detail)
        {
            MessageType = type;
            Detail = detail;
        }

        public MessageType MessageType { get; set; }
        public string Detail { get; set; }
    }
}
