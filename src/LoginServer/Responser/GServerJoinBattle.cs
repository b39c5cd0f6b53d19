/*
 * Forwards a gate server's request to start a battle to BattleManager, passing the user, the map
 * and the gate server's ID, and returns either the chosen battle server on success or
 * BattleManager's error code unchanged.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using XNet.Libs.Net;

namespace LoginServer.Responsers
{
    /// <summary>
    /// 这个请求的位置是GateServer
    /// </summary>
    [HandleType(typeof(G2L_BeginBattle))]
    public class GServerJoinBattle : Responser<G2L_BeginBattle, L2G_BeginBattle>
    {
        public GServerJoinBattle()
        {
            NeedAccess = true;//必须登录才能访问
        }
        public override L2G_BeginBattle DoResponse(G2L_BeginBattle request, Client client)
        {
             GameServerInfo battle;
            // UserState holds the server ID that GServerReg set when this gate server registered.
            var result = XSingleton<BattleManager>.Singleton.BeginBattle(request.UserID, request.MapID,(int)client.UserState,out battle);
            if (result == ErrorCode.Success)
            {
                return new L2G_BeginBattle() { Code = ErrorCode.Success , BattleServer = battle};
            }

            return new L2G_BeginBattle() { Code = result };
        }
    }
}
