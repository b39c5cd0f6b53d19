/*
 * Puts the runtime type name in front of the JSON when encoding, so the receiver can choose a
 * handler from the first word before decoding the rest as the expected type.
 */
using System.Text.Json;
using XNet.Libs.Net;

namespace ServerUtility
{
    /// <summary>
    /// 消息内容: "<协议类型名> <JSON>"
    /// </summary>
    public static class NetProtoTool
    {
        public static Message ToNetMessage(MessageClass messageClass, object proto)
        {
            return new Message(messageClass, proto.GetType().Name + " " + JsonSerializer.Serialize(proto, proto.GetType()));
        }

        public static string GetTypeName(Message message)
        {
            return message.Content.Split(' ')[0];
        }

        public static T GetProto<T>(Message message)
        {
            // The substring keeps the separating space, which the JSON parser skips as whitespace.
            return JsonSerializer.Deserialize<T>(message.Content.Substring(GetTypeName(message).Length));
        }
    }
}
