using System;
using System.Text;

public class MultiplayMessageProtocol
{
    /// <summary>
    /// One message: its event, its body as bytes, when it was made, and which fragment of how many
    /// it is (1 of 1 for a message sent whole). Strings travel as UTF-16, byte arrays as they are,
    /// everything else through BinarySerializer.
    /// </summary>
    [Serializable]
    public class DataFormat
    {
        public int EventId;
        public byte[] Body;
        public long Timestamp;
        public int FlagmentSize = 1;
        public int FlagmentSequence = 1;

        public DataFormat(int eventId)
        {
            EventId = eventId;
            Body = new byte[0];
            Timestamp = DateTime.UtcNow.Ticks;
        }

        public DataFormat(int eventId, byte[] body) : this(eventId)
        {
            Body = body;
        }

        public DataFormat(int eventId, string body) : this(eventId, Encoding.Unicode.GetBytes(body))
        {
        }

        public DataFormat(int eventId, object body) : this(eventId, BinarySerializer.Serialize(body))
        {
        }

        public DataFormat(int eventId, int body) : this(eventId, (object)body)
        {
        }

        public DataFormat(int eventId, bool body) : this(eventId, (object)body)
        {
        }

        public DataFormat(int eventId, long body) : this(eventId, (object)body)
        {
        }
    }
}
