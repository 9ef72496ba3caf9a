// Stand-in for the M2Mqtt library: a small MQTT 3.1.1 client over TCP port 1883 (CONNECT, SUBSCRIBE,
// PUBLISH with QoS 0 and 1, PINGREQ, DISCONNECT) with a background reader thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// An MQTT client: Connect opens a TCP link to port 1883, sends CONNECT and waits for CONNACK,
    /// then starts a keep-alive timer and a background reader thread. That thread raises the
    /// received, published and closed events. Subscribe, Publish and Disconnect write their packets
    /// on the same stream. Unlike M2Mqtt, which also supports QoS 2, this stub handles only QoS
    /// levels 0 and 1.
    /// </summary>
    public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);
    public delegate void MqttMsgPublishedEventHandler(object sender, MqttMsgPublishedEventArgs e);
    public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

    public class MqttClient
    {
        private const int Port = 1883;
        private const int KeepAliveSeconds = 60;
        private const int ConnackTimeoutMilliseconds = 30000;

        private readonly string brokerHostName;
        private readonly object stateLock = new object();
        private readonly Dictionary<ushort, byte[]> unacknowledged = new Dictionary<ushort, byte[]>();
        private TcpClient tcpClient;
        private NetworkStream stream;
        private Timer keepAliveTimer;
        private int lastSentTick;
        private ushort lastMessageId;

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;
        public event MqttMsgPublishedEventHandler MqttMsgPublished;
        public event ConnectionClosedEventHandler ConnectionClosed;

        public MqttClient(string brokerHostName)
        {
            this.brokerHostName = brokerHostName;
        }

        public bool IsConnected { get; private set; }

        public byte Connect(string clientId, string username)
        {
            var client = new TcpClient();
            try
            {
                client.Connect(brokerHostName, Port);
            }
            catch (SocketException x)
            {
                client.Close();
                throw new MqttConnectionException("Cannot connect to " + brokerHostName + ":" + Port, x);
            }
            lock (stateLock)
            {
                tcpClient = client;
                stream = client.GetStream();
            }
            lock (unacknowledged)
                unacknowledged.Clear();

            var body = new List<byte>();
            AddString(body, "MQTT");
            body.Add(4);    // protocol level 3.1.1
            body.Add(0x82); // user name flag, clean session
            AddUInt16(body, KeepAliveSeconds);
            AddString(body, clientId);
            AddString(body, username);
            byte header;
            byte[] connack;
            try
            {
                Send(0x10, body);
                if (!client.Client.Poll(ConnackTimeoutMilliseconds * 1000, SelectMode.SelectRead))
                    throw new MqttTimeoutException("No CONNACK from " + brokerHostName + " in time");
                connack = ReadPacket(stream, out header);
                if (header != 0x20 || connack.Length != 2)
                    throw new MqttCommunicationException("Expected CONNACK, got packet type " + (header >> 4));
                // A refused connection throws here, so Connect only ever returns 0. M2Mqtt instead
                // returns the CONNACK return code without throwing.
                if (connack[1] != 0)
                    throw new MqttClientException("Connection refused by the broker, return code " + connack[1]);
            }
            catch (IOException x)
            {
                client.Close();
                throw new MqttCommunicationException("Reading CONNACK failed", x);
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }

            lock (stateLock)
            {
                IsConnected = true;
                int period = KeepAliveSeconds * 500;
                keepAliveTimer = new Timer(_ => KeepAlive(client), null, period, period);
            }
            new Thread(() => ReadLoop(client)) { IsBackground = true }.Start();
            return connack[1];
        }

        public void Disconnect()
        {
            TcpClient client = tcpClient;
            try
            {
                Send(0xE0, new List<byte>());
            }
            finally
            {
                Close(client);
            }
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort messageId = NextMessageId();
            var body = new List<byte>();
            AddUInt16(body, messageId);
            for (int i = 0; i < topics.Length; i++)
            {
                AddString(body, topics[i]);
                body.Add(qosLevels[i]);
            }
            Send(0x82, body);
            return messageId;
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            ushort messageId = NextMessageId();
            var body = new List<byte>();
            AddString(body, topic);
            if (qosLevel == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
            {
                AddUInt16(body, messageId);
                // A QoS 1 message waits here for its PUBACK and is never sent again. M2Mqtt
                // retries unacknowledged messages.
                lock (unacknowledged)
                    unacknowledged[messageId] = message;
            }
            body.AddRange(message);
            Send((byte)(0x30 | qosLevel << 1 | (retain ? 1 : 0)), body);
            if (qosLevel != MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
                RaisePublished(message);
            return messageId;
        }

        private void ReadLoop(TcpClient client)
        {
            try
            {
                NetworkStream input = client.GetStream();
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(input, out header);
                    Handle(header, body);
                }
            }
            catch (Exception)
            {
                // the connection is over
            }
            Close(client);
        }

        private void Handle(byte header, byte[] body)
        {
            switch (header >> 4)
            {
                case 3: // PUBLISH
                    int topicLength = body[0] << 8 | body[1];
                    string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                    byte qosLevel = (byte)((header >> 1) & 3);
                    int offset = 2 + topicLength;
                    if (qosLevel == MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
                    {
                        Send(0x40, new List<byte> { body[offset], body[offset + 1] });
                        offset += 2;
                    }
                    byte[] message = new byte[body.Length - offset];
                    Array.Copy(body, offset, message, 0, message.Length);
                    MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message));
                    break;
                case 4: // PUBACK
                    ushort messageId = (ushort)(body[0] << 8 | body[1]);
                    byte[] published;
                    lock (unacknowledged)
                    {
                        if (unacknowledged.TryGetValue(messageId, out published))
                            unacknowledged.Remove(messageId);
                    }
                    if (published != null)
                        RaisePublished(published);
                    break;
                // SUBACK and PINGRESP need no answer
            }
        }

        private void RaisePublished(byte[] message)
        {
            MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(true, Encoding.UTF8.GetString(message)));
        }

        private void KeepAlive(TcpClient client)
        {
            if (unchecked(Environment.TickCount - lastSentTick) < KeepAliveSeconds * 500)
                return;
            try
            {
                Send(0xC0, new List<byte>());
            }
            catch (MqttCommunicationException)
            {
                Close(client);
            }
        }

        private void Close(TcpClient client)
        {
            bool wasConnected;
            lock (stateLock)
            {
                wasConnected = IsConnected && client == tcpClient;
                if (client == tcpClient)
                {
                    IsConnected = false;
                    keepAliveTimer?.Dispose();
                    keepAliveTimer = null;
                }
            }
            client?.Close();
            if (wasConnected)
                ConnectionClosed?.Invoke(this, EventArgs.Empty);
        }

        private ushort NextMessageId()
        {
            lock (unacknowledged)
            {
                lastMessageId++;
                if (lastMessageId == 0)
                    lastMessageId = 1;
                return lastMessageId;
            }
        }

        private void Send(byte fixedHeader, List<byte> body)
        {
            var packet = new List<byte> { fixedHeader };
            int length = body.Count;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                if (length > 0)
                    digit |= 0x80;
                packet.Add(digit);
            }
            while (length > 0);
            packet.AddRange(body);

            NetworkStream output = stream;
            if (output == null)
                throw new MqttCommunicationException("Not connected");
            try
            {
                lock (output)
                {
                    output.Write(packet.ToArray(), 0, packet.Count);
                    lastSentTick = Environment.TickCount;
                }
            }
            catch (Exception x) when (x is IOException || x is ObjectDisposedException)
            {
                throw new MqttCommunicationException("Sending to " + brokerHostName + " failed", x);
            }
        }

        private static byte[] ReadPacket(Stream input, out byte header)
        {
            header = ReadBytes(input, 1)[0];
            int length = 0;
            int multiplier = 1;
            byte digit;
            do
            {
                digit = ReadBytes(input, 1)[0];
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            }
            while ((digit & 0x80) != 0);
            return ReadBytes(input, length);
        }

        private static byte[] ReadBytes(Stream input, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = input.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("Connection closed by the broker");
                read += n;
            }
            return buffer;
        }

        private static void AddUInt16(List<byte> body, int value)
        {
            body.Add((byte)(value >> 8));
            body.Add((byte)value);
        }

        private static void AddString(List<byte> body, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            AddUInt16(body, bytes.Length);
            body.AddRange(bytes);
        }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// Only the QoS 1 constant exists here, while M2Mqtt's MqttMsgBase also defines the constants
    /// for levels 0 and 2.
    /// </summary>
    public static class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 1;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        /// <summary>
        /// Only topic and payload are passed. M2Mqtt's event arguments also carry the duplicate
        /// flag, the QoS level and the retain flag.
        /// </summary>
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }
        public byte[] Message { get; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        /// <summary>
        /// M2Mqtt's version carries the message id. This one has none and carries the payload as
        /// UTF-8 text instead.
        /// </summary>
        public MqttMsgPublishedEventArgs(bool isPublished, string paket)
        {
            IsPublished = isPublished;
            Paket = paket;
        }

        public bool IsPublished { get; }
        public string Paket { get; }
    }
}

namespace uPLibrary.Networking.M2Mqtt.Exceptions
{
    public class MqttConnectionException : Exception
    {
        public MqttConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message) : base(message) { }
        public MqttCommunicationException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class MqttTimeoutException : Exception
    {
        public MqttTimeoutException(string message) : base(message) { }
    }

    public class MqttClientException : Exception
    {
        public MqttClientException(string message) : base(message) { }
    }
}
