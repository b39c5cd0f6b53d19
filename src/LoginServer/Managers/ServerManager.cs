/*
 * Holds the connected gate and battle servers, each paired with the client connection ID it
 * registered on. Both are kept in concurrent dictionaries, so connection threads can change them
 * without a lock. Gate servers are keyed by the ServerID they report; battle servers are keyed by
 * an ID handed out here.
 */
using Proto;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace LoginServer.Managers
{
    public class ServerMapping
    {
        public int ClientID { get; set; }
        public GameServerInfo ServerInfo { get; set; }
    }

    /// <summary>
    /// 已注册的GateServer和BattleServer
    /// </summary>
    public class ServerManager
    {
        private readonly ConcurrentDictionary<int, ServerMapping> gateServers = new ConcurrentDictionary<int, ServerMapping>();
        private readonly ConcurrentDictionary<int, ServerMapping> battleServers = new ConcurrentDictionary<int, ServerMapping>();
        private int lastBattleServerID;

        public bool AddGateServer(int clientID, GameServerInfo server, string serviceHost, int servicePort)
        {
            // TryAdd returns false for a ServerID that is already present and keeps the first
            // mapping, so a gate ID stays taken until RemoveGateServer is called.
            return gateServers.TryAdd(server.ServerID, new ServerMapping() { ClientID = clientID, ServerInfo = server });
        }

        public void RemoveGateServer(int serverID)
        {
            gateServers.TryRemove(serverID, out _);
        }

        public ServerMapping GetGateServerMappingByServerID(int serverID)
        {
            return gateServers.GetValueOrDefault(serverID);
        }

        public int AddBattleServer(int clientID, GameServerInfo server)
        {
            // Interlocked.Increment hands out 1, 2, 3 and so on with no repeats, so a battle
            // server that registers again gets a new, larger ID.
            int serverID = Interlocked.Increment(ref lastBattleServerID);
            battleServers[serverID] = new ServerMapping() { ClientID = clientID, ServerInfo = server };
            return serverID;
        }

        public void RemoveBattleServer(int serverID)
        {
            battleServers.TryRemove(serverID, out _);
        }

        public ServerMapping GetBattleServerMappingByServerID(int serverID)
        {
            return battleServers.GetValueOrDefault(serverID);
        }

        public ICollection<ServerMapping> GetBattleServers()
        {
            return battleServers.Values;
        }
    }
}
