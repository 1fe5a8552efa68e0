/*
 * Defines a timestamped, typed text message and serializes it to and from an IpcChannel with
 * BinaryWriter and BinaryReader. The wire form is the Int64 timestamp, then type and data as
 * length-prefixed UTF-8 strings. ReadMessage must read the fields in that same order.
 */
using System;
using System.IO;
using System.Text;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class IpcMessage
    {
        public long Timestamp { get; }
        public string Type { get; }
        public string Data { get; }

        public IpcMessage(long timestamp, string type, string data)
        {
            this.Timestamp = timestamp;
            this.Type = type ?? throw new ArgumentNullException(nameof(type));
            this.Data = data;
        }

        /// <summary>
        /// Stamps the message with the current time in Unix milliseconds.
        /// </summary>
        public IpcMessage(string type, string data)
            : this(DateTimeOffset.Now.ToUnixTimeMilliseconds(), type, data)
        {
        }
    }

    public static class IpcMessageExtensions
    {
        public static void WriteMessage(this IpcChannel channel, IpcMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            using var memory = new MemoryStream();
            using var writer = new BinaryWriter(memory, Encoding.UTF8);

            writer.Write(message.Timestamp);
            writer.Write(message.Type);
            // Null data is written as an empty string, so a reader gets "" back, never null.
            writer.Write(message.Data ?? string.Empty);

            channel.WriteBytes(memory.ToArray());
        }

        public static IpcMessage ReadMessage(this IpcChannel channel, int timeout = -1)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            var bytes = channel.ReadBytes(timeout);
            // An empty buffer, such as a prefix of 0, is reported as null instead of a message.
            if (bytes.Length == 0)
            {
                return null;
            }

            using var stream = new MemoryStream(bytes);
            using var reader = new BinaryReader(stream, Encoding.UTF8);

            // Fields are read back in exactly the order WriteMessage wrote them.
            var ts = reader.ReadInt64();
            var type = reader.ReadString();
            var data = reader.ReadString();

            return new IpcMessage(ts, type, data);
        }
    }
}
