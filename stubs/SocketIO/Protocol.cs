// Replacement of the Unity socket.io client's protocol classes (namespace SocketIO): engine.io
// protocol 3 / socket.io protocol 4 text packets, their encoder and decoder, and acks.
// websocket-sharp itself is the real package (WebSocketSharp-netstandard).
using System;
using System.Text;
using WebSocketSharp;

namespace SocketIO
{
    public enum EnginePacketType { UNKNOWN = -1, OPEN = 0, CLOSE = 1, PING = 2, PONG = 3, MESSAGE = 4, UPGRADE = 5, NOOP = 6 }

    public enum SocketPacketType { UNKNOWN = -1, CONNECT = 0, DISCONNECT = 1, EVENT = 2, ACK = 3, ERROR = 4, BINARY_EVENT = 5, BINARY_ACK = 6, CONTROL = 7 }

    public class SocketIOException : Exception
    {
        public SocketIOException(string message) : base(message) { }
        public SocketIOException(string message, Exception inner) : base(message, inner) { }
    }

    public class Packet
    {
        public EnginePacketType enginePacketType;
        public SocketPacketType socketPacketType;
        public int attachments;
        public string nsp;
        public int id;
        /// <summary>The raw JSON text.</summary>
        public string data;

        public Packet() : this(EnginePacketType.UNKNOWN) { }

        public Packet(EnginePacketType enginePacketType) : this(enginePacketType, SocketPacketType.UNKNOWN, -1, "/", -1, null) { }

        public Packet(EnginePacketType enginePacketType, SocketPacketType socketPacketType, int attachments, string nsp, int id, string data)
        {
            this.enginePacketType = enginePacketType;
            this.socketPacketType = socketPacketType;
            this.attachments = attachments;
            this.nsp = nsp;
            this.id = id;
            this.data = data;
        }

        public override string ToString() => string.Format("[Packet: enginePacketType={0}, socketPacketType={1}, nsp={2}, id={3}, data={4}]", enginePacketType, socketPacketType, nsp, id, data);
    }

    public class Encoder
    {
        public string Encode(Packet packet)
        {
            try
            {
                var sb = new StringBuilder();
                sb.Append((int)packet.enginePacketType);
                if (packet.enginePacketType != EnginePacketType.MESSAGE)
                {
                    return sb.Append(packet.data).ToString();
                }
                // Attachments is never written here, unlike socket.io protocol 4, which puts that
                // count and a dash right after the type digit of a BINARY_EVENT or BINARY_ACK
                // packet.
                sb.Append((int)packet.socketPacketType);
                if (!string.IsNullOrEmpty(packet.nsp) && packet.nsp != "/")
                {
                    sb.Append(packet.nsp).Append(',');
                }
                if (packet.id >= 0)
                {
                    sb.Append(packet.id);
                }
                return sb.Append(packet.data).ToString();
            }
            catch (Exception ex)
            {
                throw new SocketIOException("Packet encoding failed: " + packet, ex);
            }
        }
    }

    public class Decoder
    {
        public Packet Decode(MessageEventArgs e) => Decode(e.Data);

        public Packet Decode(string text)
        {
            var packet = new Packet();
            if (string.IsNullOrEmpty(text) || text[0] < '0' || text[0] > '6')
            {
                return packet;
            }
            packet.enginePacketType = (EnginePacketType)(text[0] - '0');
            if (packet.enginePacketType != EnginePacketType.MESSAGE)
            {
                packet.data = text.Substring(1);
                return packet;
            }
            int i = 1;
            if (i < text.Length && char.IsDigit(text[i]))
            {
                packet.socketPacketType = (SocketPacketType)(text[i] - '0');
                i++;
            }
            if (i < text.Length && text[i] == '/')
            {
                int comma = text.IndexOf(',', i);
                int end = comma < 0 ? text.Length : comma;
                packet.nsp = text.Substring(i, end - i);
                i = comma < 0 ? text.Length : comma + 1;
            }
            int start = i;
            while (i < text.Length && char.IsDigit(text[i]))
            {
                i++;
            }
            if (i > start)
            {
                packet.id = int.Parse(text.Substring(start, i - start));
            }
            packet.data = i < text.Length ? text.Substring(i) : null;
            return packet;
        }
    }

    /// <summary>The client makes one and calls nothing on it.</summary>
    public class Parser
    {
    }

    public class Ack
    {
        public int packetId;
        public DateTime time;
        readonly Action<string> action;

        public Ack(int packetId, Action<string> action)
        {
            this.packetId = packetId;
            this.action = action;
            time = DateTime.Now;
        }

        public void Invoke(string json) => action?.Invoke(json);

        public override string ToString() => string.Format("[Ack: packetId={0}, time={1}]", packetId, time);
    }
}

namespace WebSocketSharp
{
    /// <summary>websocket-sharp keeps WebSocket.IsConnected internal in its NuGet build; this gives the project's call its meaning.</summary>
    public static class WebSocketConnectedExtension
    {
        extension(WebSocket ws)
        {
            public bool IsConnected => ws.ReadyState == WebSocketState.Open || ws.ReadyState == WebSocketState.Closing;
        }
    }
}
