/*
 * Integration tests that start one real login server on a free port with a fresh temporary SQLite
 * file, and talk to it over TCP through Peer. Peer writes the lines the server reads and parses
 * its replies. The server and gate server 1 are static and shared by all tests, so each test uses
 * its own user names, user IDs and gate IDs. Battle servers left by other tests may still be
 * registered.
 */
using DataBaseContext;
using Proto;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace LoginServer.Tests
{
    public class LoginServerTests
    {
        /// <summary>
        /// Static fields initialize in textual order, so App exists before Gate's Peer connects to
        /// App.Port. Port 0 lets the system pick a free port.
        /// </summary>
        private static readonly Application App = StartServer();
        private static readonly Peer Gate = RegisterGate(1);

        [Fact]
        public void Registration()
        {
            S2C_Reg reg = Register("reg");
            Assert.Equal(ErrorCode.Success, reg.Code);
            // Every gate registered in these tests uses Host "gate", so this holds whichever gate
            // is named.
            Assert.Equal("gate", reg.Server.Host);
            Assert.Equal(ErrorCode.RepeatedUserName, Register("reg").Code);
            Assert.Equal(ErrorCode.ParameterError, Register(" ").Code);
            Assert.Equal(ErrorCode.ErrorServerVersion, Register("reg2", ProtoTool.Version + 1).Code);
        }

        [Fact]
        public void LoginSendsExitUserToTheUsersBattleServer()
        {
            int userID = Register("login").UserID;
            using (Peer battle = RegisterBattle(1, out _))
            {
                // The battle server just registered has the highest ID and a free slot, so the
                // newest-first choice puts the user there. That is why its connection is the one
                // that receives Task_L2B_ExitUser on login.
                BeginBattle(userID, 1);
                S2C_Login login = Login("pw");
                Assert.Equal(ErrorCode.Success, login.Code);
                Assert.Equal(userID, login.UserID);
                Assert.Equal("gate", login.Server.Host);
                Assert.Equal(userID, battle.Read<Task_L2B_ExitUser>().UserID);
                using (GameAccountDb db = new GameAccountDb(App.Connection))
                {
                    // Expects LoginCount to be 1 after the single successful Login, and the stored
                    // Password to differ from the plain text that was sent.
                    Assert.Equal(1, db.TbaCCount.Single(t => t.UserName == "login").LoginCount);
                    Assert.NotEqual("pw", db.TbaCCount.Single(t => t.UserName == "login").Password);
                }
                Assert.Equal(ErrorCode.NotFoundUser, Login("bad").Code);
            }
        }

        [Fact]
        public void GateServerRegistersOnceUntilItsConnectionCloses()
        {
            // Gate 7 is not in a using because the test closes it midway; other then registers the
            // same ID from a different connection.
            Peer gate = RegisterGate(7);
            using (Peer other = new Peer())
            {
                G2L_Reg again = new G2L_Reg() { Version = ProtoTool.Version, ServerID = 7 };
                Assert.Equal(ErrorCode.RepeatedServerReg, other.Ask<L2G_Reg>(again).Code);
                gate.Dispose();
                // Removal depends on the server noticing the closed connection, which is not
                // immediate, so the registration is retried for up to five seconds.
                Assert.True(SpinWait.SpinUntil(() => other.Ask<L2G_Reg>(again).Code == ErrorCode.Success, 5000));
            }
        }

        [Fact]
        public void GateServerChecksUserSession()
        {
            S2C_Reg reg = Register("gatesession");
            G2L_CheckUserSession check = new G2L_CheckUserSession() { UserID = reg.UserID, Session = reg.Session };
            Assert.Equal(ErrorCode.Success, Gate.Ask<L2G_CheckUserSession>(check).Code);
            check.Session = "AB";
            Assert.Equal(ErrorCode.ErrorSession, Gate.Ask<L2G_CheckUserSession>(check).Code);
        }

        [Fact]
        public void BattleServerGetsNewIDAndItsBattlesEndWhenItCloses()
        {
            int firstID, secondID;
            Peer first = RegisterBattle(1, out firstID);
            using (RegisterBattle(0, out secondID))
            {
                Assert.True(secondID > firstID);
                // The second server has capacity 0 and is skipped, so user 501 goes to first;
                // closing first must then drop that battle.
                BeginBattle(501, 1);
                first.Dispose();
                Assert.True(SpinWait.SpinUntil(() => GetLastBattle(501).Code == ErrorCode.NotFoundBattle, 5000));
            }
        }

        [Fact]
        public void BeginBattleUntilEveryBattleServerIsFull()
        {
            int battleServerID;
            using (RegisterBattle(1, out battleServerID))
            {
                L2G_BeginBattle begin = BeginBattle(601, 1);
                Assert.Equal(ErrorCode.Success, begin.Code);
                Assert.Equal("battle", begin.BattleServer.Host);
                Assert.Equal(3000, begin.BattleServer.Port);
                //其他测试的战斗服的空位也会先被占满
                SpinWait.SpinUntil(() => (begin = BeginBattle(602, 1)).Code != ErrorCode.Success || begin.BattleServer.ServerID == battleServerID, 5000);
                // Each retry re-records 602, and its previous entry counts against the server it
                // sits on, so it steps down to the next lower-ID server with room. For example,
                // with one older free one-slot server X, the first retry puts 602 on X and the
                // second finds no server left.
                Assert.Equal(ErrorCode.NotFoundBattleServer, begin.Code);
            }
        }

        [Fact]
        public void LastBattleGivesServerAndMap()
        {
            using (RegisterBattle(1, out _))
            {
                // The map ID given here must come back from GetLastBattle, and user 702, who never
                // began a battle, gets NotFoundBattle.
                BeginBattle(701, 9);
                L2G_GetLastBattle last = GetLastBattle(701);
                Assert.Equal(3000, last.BattleServer.Port);
                Assert.Equal(9, last.MapID);
                Assert.Equal(ErrorCode.NotFoundBattle, GetLastBattle(702).Code);
            }
        }

        [Fact]
        public void BattleServerChecksSession()
        {
            S2C_Reg reg = Register("battlesession");
            using (Peer battle = RegisterBattle(0, out _))
            {
                B2L_CheckSession check = new B2L_CheckSession() { UserID = reg.UserID, SessionKey = reg.Session };
                Assert.Equal(ErrorCode.Success, battle.Ask<L2B_CheckSession>(check).Code);
                check.SessionKey = "AB";
                Assert.Equal(ErrorCode.ErrorSession, battle.Ask<L2B_CheckSession>(check).Code);
            }
        }

        [Fact]
        public void EndBattleRemovesLastBattle()
        {
            using (Peer battle = RegisterBattle(1, out _))
            using (Peer other = RegisterBattle(0, out _))
            {
                BeginBattle(901, 1);
                B2L_EndBattle end = new B2L_EndBattle() { UserID = 901 };
                // User 901 is on battle, because other is newer but has capacity 0. An EndBattle
                // sent by other must leave the entry in place; only the one from battle removes
                // it.
                other.Ask<L2B_EndBattle>(end);
                Assert.Equal(ErrorCode.Success, GetLastBattle(901).Code);
                Assert.Equal(ErrorCode.Success, battle.Ask<L2B_EndBattle>(end).Code);
                Assert.Equal(ErrorCode.NotFoundBattle, GetLastBattle(901).Code);
            }
        }

        [Fact]
        public void UnregisteredConnectionIsClosedOnRequestThatNeedsAccess()
        {
            using (Peer stranger = new Peer())
            {
                // The test expects the server to close a connection that never registered when it
                // sends this request, so ReadLine returns null at end of stream instead of a
                // reply.
                stranger.Send(new G2L_GetLastBattle() { UserID = 1 });
                Assert.Null(stranger.ReadLine());
            }
        }

        private static Application StartServer()
        {
            Application app = new Application(0, "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            app.Start();
            return app;
        }

        private static Peer RegisterGate(int serverID)
        {
            Peer gate = new Peer();
            G2L_Reg reg = new G2L_Reg() { Version = ProtoTool.Version, ServerID = serverID, Host = "gate" };
            Assert.Equal(ErrorCode.Success, gate.Ask<L2G_Reg>(reg).Code);
            return gate;
        }

        private static Peer RegisterBattle(int maxBattleCount, out int serverID)
        {
            Peer battle = new Peer();
            B2L_RegBattleServer reg = new B2L_RegBattleServer() { ServiceHost = "battle", ServicePort = 3000, MaxBattleCount = maxBattleCount };
            // The Peer is returned still open; disposing it is how these tests end a battle
            // server's registration.
            serverID = battle.Ask<L2B_RegBattleServer>(reg).ServiceServerID;
            return battle;
        }

        private static S2C_Reg Register(string userName, int version = ProtoTool.Version)
        {
            return new Peer().Ask<S2C_Reg>(new C2S_Reg() { Version = version, UserName = userName, Password = "pw" });
        }

        private static S2C_Login Login(string password)
        {
            return new Peer().Ask<S2C_Login>(new C2S_Login() { Version = ProtoTool.Version, UserName = "login", Password = password });
        }

        private static L2G_BeginBattle BeginBattle(int userID, int mapID)
        {
            return Gate.Ask<L2G_BeginBattle>(new G2L_BeginBattle() { UserID = userID, MapID = mapID });
        }

        private static L2G_GetLastBattle GetLastBattle(int userID)
        {
            return Gate.Ask<L2G_GetLastBattle>(new G2L_GetLastBattle() { UserID = userID });
        }

        private sealed class Peer : IDisposable
        {
            /// <summary>
            /// If no reply arrives, ReadLine fails after 5000 ms instead of hanging the test.
            /// </summary>
            private readonly TcpClient tcp = new TcpClient() { ReceiveTimeout = 5000 };
            private readonly StreamReader reader;

            public Peer()
            {
                tcp.Connect(IPAddress.Loopback, App.Port);
                reader = new StreamReader(tcp.GetStream());
            }

            public void Send(object request)
            {
                tcp.GetStream().Write(Encoding.UTF8.GetBytes("Normal " + request.GetType().Name + " " + JsonSerializer.Serialize(request) + "\n"));
            }

            public string ReadLine()
            {
                return reader.ReadLine();
            }

            public T Read<T>()
            {
                // Splitting into at most three parts keeps spaces inside the JSON intact. The
                // first two words must be Normal and the expected type name, or the test fails.
                string[] parts = ReadLine().Split(' ', 3);
                Assert.Equal("Normal " + typeof(T).Name, parts[0] + " " + parts[1]);
                return JsonSerializer.Deserialize<T>(parts[2]);
            }

            public T Ask<T>(object request)
            {
                // Replies are read in order from one stream, so any pushed message must be read
                // before the next Ask on that Peer.
                Send(request);
                return Read<T>();
            }

            public void Dispose()
            {
                tcp.Close();
            }
        }
    }
}
