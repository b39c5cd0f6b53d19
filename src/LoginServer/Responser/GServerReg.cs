/*
 * Registers a gate server connection after checking its protocol version. The connection is given
 * admission and its UserState is set to the server's own ID. The server's host, port and service
 * address are then added to ServerManager, and a repeated registration is refused. Only after a
 * successful add is the disconnect handler attached, which removes the gate server from
 * ServerManager by that same ID.
 */
using LoginServer.Managers;
using Proto;
using ServerUtility;
using System;
using XNet.Libs.Net;

namespace LoginServer
{
    [HandleType(typeof(G2L_Reg))]
    public class GServerReg : Responser<G2L_Reg, L2G_Reg>
    {
        public GServerReg()
        {
            NeedAccess = false;
        }
        public override L2G_Reg DoResponse(G2L_Reg request, Client client)
        {
            if (!ProtoTool.CompareVersion(request.Version))
            {
                return new L2G_Reg() { Code = ErrorCode.ErrorServerVersion };
            }

            //配置基本信息
            client.HaveAdmission = true;
            client.UserState = request.ServerID;

            //封装服务器对象
            GameServerInfo server = new GameServerInfo() { ServerID = request.ServerID, Host = request.Host, Port = request.Port };

            bool isSuccess = XSingleton<ServerManager>.Singleton.AddGateServer(client.ID, server, request.ServiceHost, request.ServicesProt);

            if (!isSuccess)
            {
                return new L2G_Reg() { Code = ErrorCode.RepeatedServerReg };
            }

            // This is attached only on success, so when a rejected duplicate disconnects it does
            // not remove the server already registered under that ID.
            client.OnDisconnect += OnDisconnect;

            return new L2G_Reg() { Code = ErrorCode.Success };
        }

        /// <summary>
        /// 当GameServer退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnDisconnect(object sender, EventArgs e)
        {
            var client = sender as Client;

            //注销服务器
            XSingleton<ServerManager>.Singleton.RemoveGateServer((int)client.UserState);
        }
    }
}
