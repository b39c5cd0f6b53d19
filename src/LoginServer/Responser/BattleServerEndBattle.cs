/*
 * When a battle server reports that a battle has ended, the user is removed from BattleManager's
 * records for that server, and Success is always returned.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using XNet.Libs.Net;

namespace LoginServer
{
    [HandleType(typeof(B2L_EndBattle))]
    public class BattleServerEndBattle : Responser<B2L_EndBattle, L2B_EndBattle>
    {
        public BattleServerEndBattle()
        {
            NeedAccess = true;
        }
        public override L2B_EndBattle DoResponse(B2L_EndBattle request, Client client)
        {
            // UserState holds the server ID that BattleServerRegResponser stored when this
            // connection registered.
            int serviceServerID = (int)client.UserState;
            XSingleton<BattleManager>.Singleton.ExitBattle(request.UserID, serviceServerID);
            return new L2B_EndBattle() { Code = ErrorCode.Success };
        }
    }
}
