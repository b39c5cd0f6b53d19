/*
 * Marks a handler class with its request type. Application.Start creates one instance per marked
 * class and routes messages by that type's name.
 */
using System;

namespace ServerUtility
{
    /// <summary>
    /// 标明Responser处理的请求类型
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HandleTypeAttribute : Attribute
    {
        public HandleTypeAttribute(Type handleType)
        {
            HandleType = handleType;
        }

        public Type HandleType { get; private set; }
    }
}
