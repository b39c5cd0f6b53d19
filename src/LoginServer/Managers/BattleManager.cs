/*
 * Records which battle server and map each user is in, using one dictionary keyed by user ID and
 * guarded by locking that dictionary. BeginBattle picks a battle server from ServerManager and
 * records the user on it, replacing any earlier entry. ExitBattle removes an entry only when the
 * caller names the server the user is on, and ServerClose drops every entry for a closed server.
 */
using Proto;
using ServerUtility;
using System.Collections.Generic;
using System.Linq;

namespace LoginServer.Managers
{
    public class UserServerInfo
    {
        public int BattleServerID { get; set; }
        public int MapID { get; set; }
    }

    /// <summary>
    /// 用户在哪个BattleServer战斗
    /// </summary>
    public class BattleManager
    {
        private readonly Dictionary<int, UserServerInfo> battles = new Dictionary<int, UserServerInfo>();

        public ErrorCode BeginBattle(int userID, int mapID, int gateServerID, out GameServerInfo battleServer)
        {
            // Capacity is counted from this dictionary under the same lock, so two concurrent
            // calls cannot both take a last slot. For example, with servers 3 and 2 each at
            // MaxServiceCount 1 and a user already on 3, the next user goes to 2. A server with
            // MaxServiceCount 0 is never chosen.
            lock (battles)
            {
                //优先最新注册且未满的战斗服
                ServerMapping mapping = XSingleton<ServerManager>.Singleton.GetBattleServers()
                    .OrderByDescending(t => t.ServerInfo.ServerID)
                    .FirstOrDefault(t => battles.Values.Count(b => b.BattleServerID == t.ServerInfo.ServerID) < t.ServerInfo.MaxServiceCount);
                battleServer = mapping?.ServerInfo;
                if (mapping == null)
                {
                    return ErrorCode.NotFoundBattleServer;
                }
                battles[userID] = new UserServerInfo() { BattleServerID = battleServer.ServerID, MapID = mapID };
                return ErrorCode.Success;
            }
        }

        public bool GetBattleServerByUserID(int userID, out UserServerInfo info)
        {
            lock (battles)
            {
                return battles.TryGetValue(userID, out info);
            }
        }

        public void ExitBattle(int userID, int battleServerID)
        {
            lock (battles)
            {
                UserServerInfo info;
                if (battles.TryGetValue(userID, out info) && info.BattleServerID == battleServerID)
                {
                    battles.Remove(userID);
                }
            }
        }

        public void ServerClose(int battleServerID)
        {
            lock (battles)
            {
                foreach (int userID in battles.Where(t => t.Value.BattleServerID == battleServerID).Select(t => t.Key).ToList())
                {
                    battles.Remove(userID);
                }
            }
        }
    }
}
