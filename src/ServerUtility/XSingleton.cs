/*
 * Gives one shared T per type argument, created when the type is initialized.
 */
namespace ServerUtility
{
    public class XSingleton<T> where T : new()
    {
        public static T Singleton { get; } = new T();
    }
}
