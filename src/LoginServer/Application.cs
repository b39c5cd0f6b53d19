/*
 * Runs the login server. Start makes sure the account database exists, then creates one instance
 * of every class in this assembly marked with HandleTypeAttribute and keys it by the simple name
 * of its request type. Only after that does it start listening. Each message is routed by the
 * first word of its content to that handler, and the handler's reply goes back on the same
 * connection; a type name with no handler gets no reply. Current points to the last constructed
 * instance, and sessions holds one string per user ID.
 */
using DataBaseContext;
using ServerUtility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using XNet.Libs.Net;

namespace LoginServer
{
    public class Application
    {
        private readonly SocketServer server;
        private readonly Dictionary<string, IResponser> responsers = new Dictionary<string, IResponser>();
        /// <summary>
        /// SetSession overwrites any earlier session for the same user, and GetSession gives null
        /// for an ID that was never set.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> sessions = new ConcurrentDictionary<int, string>();

        public Application(int port, string connection)
        {
            Connection = connection;
            server = new SocketServer(port);
            server.OnMessage += OnMessage;
            Current = this;
        }

        public static Application Current { get; private set; }
        public string Connection { get; private set; }
        public int Port { get { return server.Port; } }

        public string GetSession(int userID)
        {
            return sessions.GetValueOrDefault(userID);
        }

        public void SetSession(int userID, string session)
        {
            sessions[userID] = session;
        }

        public Client GetServerConnectByClientID(int clientID)
        {
            return server.GetClientByID(clientID);
        }

        public void Start()
        {
            using (GameAccountDb db = new GameAccountDb(Connection))
            {
                db.Database.EnsureCreated();
            }
            // The handler table is filled here, before server.Start; after that, message handling
            // only reads it.
            foreach (Type type in typeof(Application).Assembly.GetTypes())
            {
                HandleTypeAttribute attribute = type.GetCustomAttribute<HandleTypeAttribute>();
                if (attribute != null)
                {
                    // If two classes name the same request type, only the later one found is kept.
                    responsers[attribute.HandleType.Name] = (IResponser)Activator.CreateInstance(type);
                }
            }
            server.Start();
        }

        private void OnMessage(Client client, Message message)
        {
            IResponser responser;
            if (!responsers.TryGetValue(NetProtoTool.GetTypeName(message), out responser))
            {
                return;
            }
            if (responser.NeedAccess && !client.HaveAdmission)
            {//没有权限，断开连接
                client.Close();
                return;
            }
            client.SendMessage(responser.DoResponse(message, client));
        }
    }
}
