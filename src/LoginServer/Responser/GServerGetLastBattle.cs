/*
 * Tells a gate server which battle, if any, a user was last in. BattleManager is asked first for
 * the user's battle server ID and map, then ServerManager resolves that server ID to its
 * connection info.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using XNet.Libs.Net;

namespace LoginServer
{
    [HandleType(typeof(G2L_GetLastBattle))]
    public class GServerGetLastBattle : Responser<G2L_GetLastBattle, L2G_GetLastBattle>
    {
        public GServerGetLastBattle()
        {
            NeedAccess = true;
        }
        public override L2G_GetLastBattle DoResponse(G2L_GetLastBattle request, Client client)
        {
            UserServerInfo userMappingInfo;
            if (XSingleton<BattleManager>.Singleton.GetBattleServerByUserID(request.UserID, out userMappingInfo))
            {//先去BattlManager找， 强行指向战斗服，然后 C2B_BeginBattle会去找BattlManager，找不到就会失败并循环回来
                ServerMapping mapping = XSingleton<ServerManager>.Singleton.GetBattleServerMappingByServerID(userMappingInfo.BattleServerID);
                // The user may still be recorded in a battle whose server is no longer registered
                // with ServerManager; that case returns NotFoundBattleServer rather than
                // NotFoundBattle.
                if (mapping == null)
                {
                    return new L2G_GetLastBattle() { Code = ErrorCode.NotFoundBattleServer };
                }
                else
                {
                    return new L2G_GetLastBattle() { BattleServer = mapping.ServerInfo, MapID = userMappingInfo.MapID, Code = ErrorCode.Success };
                }

            }

            return new L2G_GetLastBattle() { Code = ErrorCode.NotFoundBattle };
        }
    }
}
