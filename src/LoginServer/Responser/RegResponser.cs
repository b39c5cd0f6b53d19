/*
 * Creates an account and logs it in as one step. After the version check, a blank user name or
 * password is rejected and an existing name returns RepeatedUserName. Otherwise the password is
 * hashed, the row is inserted with gate server 1, and a random session is stored under the new
 * user ID. The reply carries that session and the gate server's info, or NotFoundGameServer if
 * server 1 is not registered.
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
    /// LoginServer 接收 向其发送的 C2S_Reg的协议
    /// 然后调用 DoResponse获取回复
    /// </summary>
    [HandleType(typeof(C2S_Reg))]
    public class RegResponser : Responser<C2S_Reg, S2C_Reg>
    {
        public RegResponser()
        {//不需要權限就可以訪問的
            NeedAccess = false;
        }
        public override S2C_Reg DoResponse(C2S_Reg request, Client client)
        {
            //验证版本
            if (!ProtoTool.CompareVersion(request.Version))
            {
                return new S2C_Reg() { Code = ErrorCode.ErrorServerVersion };
            }

            if (string.IsNullOrWhiteSpace(request.UserName) || string.IsNullOrWhiteSpace(request.Password))
            {
                return new S2C_Reg() { Code = ErrorCode.ParameterError };
            }

            using (GameAccountDb db = new GameAccountDb(Application.Current.Connection))
            {
                int count = (from t in db.TbaCCount
                             where t.UserName == request.UserName
                             select t).Count();
                if (count > 0)
                {
                    return new S2C_Reg() { Code = ErrorCode.RepeatedUserName };
                }

                TbaCCount user = new TbaCCount()
                {
                    UserName = request.UserName,
                    Password = new PasswordHasher<TbaCCount>().HashPassword(null, request.Password),
                    CreateDateTime = DateTime.UtcNow,
                    LoginCount = 0,
                    LastLoginDateTime = DateTime.UtcNow,
                    ServerID = 1 //强行设置位1
                };
                db.TbaCCount.InsertOnSubmit(user);
                // The session below is keyed by user.ID, so it is created only after the insert
                // has been submitted.
                db.SubmitChanges();

                //登录的同时创建一个UserSession
                byte[] sessionBytes = new byte[16];
                using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(sessionBytes);
                }
                // This uses the same 16-byte, 32-hex-character session format as LoginResponser.
                string session = BitConverter.ToString(sessionBytes).Replace("-", "");
                Application.Current.SetSession(user.ID, session);

                ServerMapping mapping = XSingleton<ServerManager>.Singleton.GetGateServerMappingByServerID(user.ServerID);

                // The account and its session are already stored at this point, so a
                // NotFoundGameServer reply leaves both in place.
                if (mapping == null)
                {
                    return new S2C_Reg() { Code = ErrorCode.NotFoundGameServer };
                }
                else
                {
                    return new S2C_Reg()
                    {
                        Code = ErrorCode.Success,
                        Session = session,
                        UserID = user.ID,
                        Server = mapping.ServerInfo
                    };
                }
            }
        }
    }
}
