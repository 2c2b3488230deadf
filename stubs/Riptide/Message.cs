// Stand-in for Riptide's Message: a message id and its fields, read back in the order they were
// added. On the wire a message is one frame: an int length, then the id, then the fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Riptide
{
    /// <summary>
    /// Add methods append bytes that the Get methods consume through a read cursor, in the same
    /// order.
    /// </summary>
    public enum MessageSendMode : byte { Unreliable, Reliable }

    public class Message
    {
        private readonly List<byte> _data = new List<byte>();
        private int _read;

        public ushort Id { get; private set; }

        /// <summary>
        /// The send mode is ignored and every message is framed the same way, while Riptide uses it
        /// to choose reliable or unreliable delivery.
        /// </summary>
        public static Message Create(MessageSendMode sendMode, ushort id) => new Message { Id = id };

        public static Message Create(MessageSendMode sendMode, Enum id) => Create(sendMode, Convert.ToUInt16(id));

        public Message AddBool(bool value) { _data.Add(value ? (byte)1 : (byte)0); return this; }
        public Message AddInt(int value) { _data.AddRange(BitConverter.GetBytes(value)); return this; }
        public Message AddLong(long value) { _data.AddRange(BitConverter.GetBytes(value)); return this; }
        public Message AddBytes(byte[] value) { AddInt(value.Length); _data.AddRange(value); return this; }
        public Message AddString(string value) => AddBytes(Encoding.UTF8.GetBytes(value ?? ""));

        public bool GetBool() => Take(1)[0] != 0;
        public int GetInt() => BitConverter.ToInt32(Take(4), 0);
        public long GetLong() => BitConverter.ToInt64(Take(8), 0);
        public byte[] GetBytes() => Take(GetInt());
        public string GetString() => Encoding.UTF8.GetString(GetBytes());

        private byte[] Take(int count)
        {
            // Reading past the end throws here; Riptide logs an error and returns a default value
            // instead.
            if (count < 0 || _read + count > _data.Count)
                throw new InvalidOperationException($"Message {Id}: not enough bytes left to read {count}.");
            byte[] part = _data.GetRange(_read, count).ToArray();
            _read += count;
            return part;
        }

        /// <summary>Writes the message as one frame.</summary>
        public void WriteFrame(Stream stream)
        {
            var frame = new byte[6 + _data.Count];
            BitConverter.GetBytes(2 + _data.Count).CopyTo(frame, 0);
            BitConverter.GetBytes(Id).CopyTo(frame, 4);
            _data.CopyTo(frame, 6);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one frame; null when the stream has ended.</summary>
        public static Message ReadFrame(Stream stream)
        {
            byte[] head = ReadExactly(stream, 4);
            byte[] body = head == null ? null : ReadExactly(stream, BitConverter.ToInt32(head, 0));
            if (body == null || body.Length < 2)
                return null;
            var message = new Message { Id = BitConverter.ToUInt16(body, 0) };
            message._data.AddRange(new ArraySegment<byte>(body, 2, body.Length - 2));
            return message;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0, n; done < count; done += n)
                if ((n = stream.Read(buffer, done, count - done)) <= 0)
                    return null;
            return buffer;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MessageHandlerAttribute : Attribute
    {
        public ushort MessageId { get; }

        public MessageHandlerAttribute(ushort messageId) => MessageId = messageId;
    }
}
