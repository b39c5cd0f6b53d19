/*
 * Registers a battle server connection with the login server. Its advertised host, port and battle
 * capacity go to ServerManager, which returns a server ID. That ID is stored in the connection's
 * UserState so later handlers, such as the end-battle one, can find it. A disconnect handler is
 * also attached; on disconnect it closes the server's battles in BattleManager and then removes
 * the server from ServerManager.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using System;
using XNet.Libs.Net;

namespace LoginServer.Responsers
{
    [HandleType(typeof(B2L_RegBattleServer))]
    public class BattleServerRegResponser : Responser<B2L_RegBattleServer, L2B_RegBattleServer>
    {
        public BattleServerRegResponser()
        {
            NeedAccess = false;
        }

        public override L2B_RegBattleServer DoResponse(B2L_RegBattleServer request, Client client)
        {
            // ServerID starts at -1 and is replaced with the ID that ServerManager assigns.
            GameServerInfo server = new GameServerInfo() { Host = request.ServiceHost, Port = request.ServicePort, ServerID = -1,
                MaxServiceCount=request.MaxBattleCount };

            int serviceServerID = XSingleton<ServerManager>.Singleton.AddBattleServer(client.ID, server );
            server.ServerID = serviceServerID;

            client.UserState = serviceServerID;
            client.HaveAdmission = true; //强行设置位true
            client.OnDisconnect += UnRegWhenDisconnect;

            return new L2B_RegBattleServer() { Code = ErrorCode.Success, ServiceServerID = serviceServerID };
        }
        public static void UnRegWhenDisconnect(object sender, EventArgs e)
        {
            var client = sender as Client;

            int serviceServerID = (int)client.UserState;
            XSingleton<BattleManager>.Singleton.ServerClose(serviceServerID);
            //注销服务器
            XSingleton<ServerManager>.Singleton.RemoveBattleServer(serviceServerID);
        }
    }
}
