/*
 * Request and reply classes exchanged over the network, most replies carrying an ErrorCode. They
 * are plain property bags that NetProtoTool turns into JSON. The class name is sent in front of
 * the JSON and Application uses it to pick the handler, so renaming a class changes what peers
 * must send.
 */
namespace Proto
{
    /// <summary>
    /// Success is the first member and so has the default value 0, which means a reply whose Code
    /// was never set reads as Success. Members are serialized as numbers, so inserting a member
    /// anywhere but the end shifts the values on the wire.
    /// </summary>
    public enum ErrorCode
    {
        Success,
        ErrorServerVersion,
        ParameterError,
        NotFoundUser,
        RepeatedUserName,
        ErrorSession,
        NotFoundGameServer,
        RepeatedServerReg,
        NotFoundBattleServer,
        NotFoundBattle
    }

    public static class ProtoTool
    {
        public const int Version = 1;

        /// <summary>
        /// Only an exact match passes; a peer one version ahead is refused just like one behind, as
        /// the registration test checks.
        /// </summary>
        public static bool CompareVersion(int version)
        {
            return version == Version;
        }
    }

    public class GameServerInfo
    {
        public int ServerID { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// BattleManager compares MaxServiceCount against the number of users currently assigned to
        /// the server.
        /// </summary>
        public int MaxServiceCount { get; set; }
    }

    public class C2S_Reg
    {
        public int Version { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class S2C_Reg
    {
        public ErrorCode Code { get; set; }
        public GameServerInfo Server { get; set; }
        public string Session { get; set; }
        public int UserID { get; set; }
    }

    public class C2S_Login
    {
        public int Version { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class S2C_Login
    {
        public ErrorCode Code { get; set; }
        public GameServerInfo Server { get; set; }
        public string Session { get; set; }
        public int UserID { get; set; }
    }

    public class G2L_Reg
    {
        public int Version { get; set; }
        public int ServerID { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string ServiceHost { get; set; }
        public int ServicesProt { get; set; }
    }

    public class L2G_Reg
    {
        public ErrorCode Code { get; set; }
    }

    public class G2L_CheckUserSession
    {
        public int UserID { get; set; }
        public string Session { get; set; }
    }

    public class L2G_CheckUserSession
    {
        public ErrorCode Code { get; set; }
    }

    public class G2L_BeginBattle
    {
        public int UserID { get; set; }
        public int MapID { get; set; }
    }

    public class L2G_BeginBattle
    {
        public ErrorCode Code { get; set; }
        public GameServerInfo BattleServer { get; set; }
    }

    public class G2L_GetLastBattle
    {
        public int UserID { get; set; }
    }

    public class L2G_GetLastBattle
    {
        public ErrorCode Code { get; set; }
        public GameServerInfo BattleServer { get; set; }
        public int MapID { get; set; }
    }

    public class B2L_RegBattleServer
    {
        public string ServiceHost { get; set; }
        public int ServicePort { get; set; }
        public int MaxBattleCount { get; set; }
    }

    public class L2B_RegBattleServer
    {
        public ErrorCode Code { get; set; }
        public int ServiceServerID { get; set; }
    }

    public class B2L_CheckSession
    {
        public int UserID { get; set; }
        public string SessionKey { get; set; }
    }

    public class L2B_CheckSession
    {
        public ErrorCode Code { get; set; }
    }

    public class B2L_EndBattle
    {
        public int UserID { get; set; }
    }

    public class L2B_EndBattle
    {
        public ErrorCode Code { get; set; }
    }

    /// <summary>
    /// Has no matching reply class. The login test reads it from a battle server's connection after
    /// the user logs in again.
    /// </summary>
    public class Task_L2B_ExitUser
    {
        public int UserID { get; set; }
    }
}
