/*
 * Lets a gate server check a user's session by comparing the session string in the request with
 * the one stored for that user ID at login or registration, returning Success on a match and
 * ErrorSession otherwise.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using XNet.Libs.Net;

namespace LoginServer
{
    [HandleType(typeof(G2L_CheckUserSession))]
    public class GServerCheckUserSession : Responser<G2L_CheckUserSession, L2G_CheckUserSession>
    {
        public GServerCheckUserSession()
        {
            NeedAccess = true;
        }

        public override L2G_CheckUserSession DoResponse(G2L_CheckUserSession request, Client client)
        {
            if (Application.Current.GetSession(request.UserID) == request.Session)
            {
                return new L2G_CheckUserSession() { Code = ErrorCode.Success };
            }
            else
            {
                return new L2G_CheckUserSession() { Code = ErrorCode.ErrorSession };
            }
        }
    }
}
