// Stand-in for the XNet.Libs network library (the maker's, not to be had here): only what the LoginServer calls.
// One TCP connection per Client, one UTF-8 line per message: "<MessageClass> <content>".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace XNet.Libs.Net
{
    public enum MessageClass
    {
        Normal
    }

    public class Message
    {
        public Message(MessageClass messageClass, string content)
        {
            Class = messageClass;
            Content = content;
        }

        public MessageClass Class { get; private set; }
        public string Content { get; private set; }
    }

    public class Client
    {
        private static int lastID;
        private readonly StreamWriter writer;
        private int closed;

        internal Client(TcpClient tcp)
        {
            Tcp = tcp;
            writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true };
        }

        public int ID { get; } = Interlocked.Increment(ref lastID);
        public object UserState { get; set; }
        public bool HaveAdmission { get; set; }
        public event EventHandler OnDisconnect;
        internal TcpClient Tcp { get; private set; }

        public void SendMessage(Message message)
        {
            lock (writer)
            {
                writer.WriteLine(message.Class + " " + message.Content);
            }
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref closed, 1) == 0)
            {
                Tcp.Close();
                OnDisconnect?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class SocketServer
    {
        private readonly TcpListener listener;
        private readonly ConcurrentDictionary<int, Client> clients = new ConcurrentDictionary<int, Client>();

        public SocketServer(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
        }

        public event Action<Client, Message> OnMessage;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public Client GetClientByID(int id)
        {
            return clients.GetValueOrDefault(id);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Client client = new Client(listener.AcceptTcpClient());
                    clients[client.ID] = client;
                    client.OnDisconnect += (sender, e) => clients.TryRemove(client.ID, out _);
                    new Thread(() => Receive(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Receive(Client client)
        {
            try
            {
                StreamReader reader = new StreamReader(client.Tcp.GetStream());
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ', 2);
                    MessageClass messageClass;
                    if (parts.Length == 2 && Enum.TryParse(parts[0], out messageClass))
                    {
                        OnMessage?.Invoke(client, new Message(messageClass, parts[1]));
                    }
                }
            }
            catch (Exception)
            {//连接断开或消息无法处理
            }
            client.Close();
        }
    }
}
