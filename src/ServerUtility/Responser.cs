/*
 * Handlers derive from Responser. Its explicit IResponser.DoResponse decodes the message into
 * TRequest, calls the typed override and wraps the result as a Normal message, so Application only
 * ever deals with Message.
 */
using XNet.Libs.Net;

namespace ServerUtility
{
    public interface IResponser
    {
        bool NeedAccess { get; }

        Message DoResponse(Message message, Client client);
    }

    public abstract class Responser<TRequest, TResponse> : IResponser
    {
        public bool NeedAccess { get; set; }

        public abstract TResponse DoResponse(TRequest request, Client client);

        Message IResponser.DoResponse(Message message, Client client)
        {
            TResponse response = DoResponse(NetProtoTool.GetProto<TRequest>(message), client);
            return NetProtoTool.ToNetMessage(MessageClass.Normal, response);
        }
    }
}
