/*
 * Answers a battle server's check of a user's session by comparing the key it sends with the one
 * the login server stored for that user ID, returning Success on a match and ErrorSession
 * otherwise.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using XNet.Libs.Net;

namespace LoginServer.Responsers
{
    [HandleType(typeof(B2L_CheckSession))]
    public class BattleServerCheckSessionResponser : Responser<B2L_CheckSession, L2B_CheckSession>
    {
        public BattleServerCheckSessionResponser()
        {
            NeedAccess = true;
        }
        public override L2B_CheckSession DoResponse(B2L_CheckSession request, Client client)
        {
            if (Application.Current.GetSession(request.UserID) == request.SessionKey)
            {
                return new L2B_CheckSession() { Code = ErrorCode.Success };
            }
            else
            {
                return new L2B_CheckSession() { Code = ErrorCode.ErrorSession };
            }
        }
    }
}
