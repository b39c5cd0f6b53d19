/*
 * Handles a client login. After the version check, the account is looked up by user name and the
 * password is verified against the stored hash; an unknown name and a wrong password both return
 * NotFoundUser. On success a random session is stored, the login time and count are saved, and the
 * account's gate server is looked up for the reply. If BattleManager still records the user in a
 * battle, an exit-user message is sent to that battle server first.
 */
using DataBaseContext;
using LoginServer.Managers;
using Microsoft.AspNetCore.Identity;
using Proto;
using ServerUtility;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using XNet.Libs.Net;

namespace LoginServer.Responsers
{
    /// <summary>
    /// LoginServer 接收 向其发送的 C2S_Login的协议
    /// 然后调用 DoResponse获取回复
    /// </summary>
    [HandleType(typeof(C2S_Login))]
    public class LoginResponser : Responser<C2S_Login,S2C_Login>
    {
        public LoginResponser()
        {//不需要權限就可以訪問的
            NeedAccess = false;
        }

        public override S2C_Login DoResponse(C2S_Login request, Client client)
        {
            if (!ProtoTool.CompareVersion(request.Version))
            {
                return new S2C_Login() { Code = ErrorCode.ErrorServerVersion };
            }

            using (GameAccountDb db = new GameAccountDb(Application.Current.Connection))
            {
                // SingleOrDefault yields null when no row has this name and throws if more than
                // one row does.
                TbaCCount user = (from t in db.TbaCCount
                                  where t.UserName == request.UserName
                                  select t).SingleOrDefault();

                // A null password is passed to the hasher as an empty string. Only Failed is
                // rejected, so SuccessRehashNeeded also logs in, and the stored hash is left as it
                // is.
                if (user == null || new PasswordHasher<TbaCCount>().VerifyHashedPassword(null, user.Password, request.Password ?? "") == PasswordVerificationResult.Failed)
                {
                    return new S2C_Login() { Code = ErrorCode.NotFoundUser };
                }
                else
                {//创建一个Session写入数据库
                    // The 16 random bytes become a 32-character uppercase hex session:
                    // BitConverter writes each byte as two hex digits joined by dashes, and the
                    // dashes are then removed.
                    byte[] sessionBytes = new byte[16];
                    using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                    {
                        rng.GetBytes(sessionBytes);
                    }
                    string session = BitConverter.ToString(sessionBytes).Replace("-", "");
                    // The session stored here is what the session checks from gate and battle
                    // servers compare against.
                    Application.Current.SetSession(user.ID, session);
                    //刷新登录时间和计数
                    user.LastLoginDateTime = DateTime.UtcNow;
                    user.LoginCount += 1;
                    // The session and the database update are committed before the gate server
                    // lookup, so a NotFoundGameServer reply still leaves both in place.
                    db.SubmitChanges();
                    //顺便返回服务器列表
                    ServerMapping mapping = XSingleton<ServerManager>.Singleton.GetGateServerMappingByServerID(user.ServerID);

                    if (mapping == null)
                    {
                        return new S2C_Login() { Code = ErrorCode.NotFoundGameServer };
                    }


                    UserServerInfo battleServerInfo;
                    //也顺便登出战斗服
                    if (XSingleton<BattleManager>.Singleton.GetBattleServerByUserID(user.ID, out battleServerInfo))
                    {
                        //请求登出
                        Task_L2B_ExitUser c = new Task_L2B_ExitUser() { UserID = user.ID };
                        //发送到战斗服
                        ServerMapping battleMapping = XSingleton<ServerManager>.Singleton.GetBattleServerMappingByServerID(battleServerInfo.BattleServerID);
                        // If the battle server mapping or its connection is gone, no exit message
                        // is sent and the login still succeeds.
                        if (battleMapping != null)
                        {
                            Client battleClient = Application.Current.GetServerConnectByClientID(battleMapping.ClientID);
                            if (battleClient != null)
                            {
                                XNet.Libs.Net.Message message = NetProtoTool.ToNetMessage(MessageClass.Normal, c);
                                battleClient.SendMessage(message);
                            }
                        }


                    }

                    return new S2C_Login()
                    {
                        Code = ErrorCode.Success,
                        Server = mapping.ServerInfo,
                        Session = session,
                        UserID = user.ID
                    };
                }
            }
        }
    }
}
