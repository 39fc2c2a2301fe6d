// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), which no package registry serves
// here. It holds only the members the program calls and speaks MQTT 3.1.1 over plain TCP:
// CONNECT (client id, optional user name and password), CONNACK, PUBLISH at QoS 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols { None, SSLv3, TLSv1_0, TLSv1_1, TLSv1_2 }

    public class MqttClient
    {
        private readonly IPAddress address;
        private readonly int port;
        private TcpClient tcp;
        private NetworkStream stream;

        public MqttClient(IPAddress brokerIpAddress, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            address = brokerIpAddress;
            port = brokerPort;
        }

        public bool IsConnected { get; private set; }

        /// <summary>Connects and returns the CONNACK return code (0 is accepted).</summary>
        public byte Connect(string clientId, string username, string password)
        {
            tcp = new TcpClient(address.AddressFamily);
            tcp.Connect(address, port);
            stream = tcp.GetStream();
            var body = new List<byte>();
            AddString(body, "MQTT");
            body.Add(4); // protocol level 3.1.1
            byte flags = 0x02; // clean session
            if (!string.IsNullOrEmpty(username)) flags |= 0x80;
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password)) flags |= 0x40;
            body.Add(flags);
            body.Add(0); body.Add(0); // keep alive 0: no ping is sent, so the broker keeps a quiet link open
            AddString(body, clientId);
            if ((flags & 0x80) != 0) AddString(body, username);
            if ((flags & 0x40) != 0) AddString(body, password);
            Send(0x10, body);
            byte[] ack = new byte[4];
            int read = 0;
            while (read < 4)
            {
                int n = stream.Read(ack, read, 4 - read);
                if (n <= 0) throw new IOException("The broker closed the connection before CONNACK.");
                read += n;
            }
            IsConnected = ack[0] == 0x20 && ack[3] == 0;
            if (!IsConnected) tcp.Close();
            return ack[3];
        }

        /// <summary>Publishes at QoS 0; returns 0, as no message id is used at that level.</summary>
        public ushort Publish(string topic, byte[] message)
        {
            var body = new List<byte>();
            AddString(body, topic);
            body.AddRange(message);
            try
            {
                Send(0x30, body);
            }
            catch
            {
                IsConnected = false;
                throw;
            }
            return 0;
        }

        private void Send(byte header, List<byte> body)
        {
            var packet = new List<byte> { header };
            int length = body.Count;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.AddRange(body);
            stream.Write(packet.ToArray(), 0, packet.Count);
            stream.Flush();
        }

        private static void AddString(List<byte> body, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)(bytes.Length & 0xFF));
            body.AddRange(bytes);
        }
    }
}
