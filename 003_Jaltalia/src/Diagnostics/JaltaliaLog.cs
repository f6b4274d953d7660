namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Each T gets its own static Log, created once per type argument.
    /// </summary>
    public static class JaltaliaLog<T>
    {
        public static JaltaliaLog Log { get; } = new JaltaliaLog(typeof(T));
    }
}
