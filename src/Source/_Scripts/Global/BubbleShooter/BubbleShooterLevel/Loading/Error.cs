// LogIt's error channel as a class (LogItExtensions.Error.Log / LogFormat), for code that imports LogItExtensions.
namespace LogItExtensions
{
    public static class Error
    {
        public static void Log(object source, object message)
        {
            global::LogIt.Error(source, message);
        }

        public static void LogFormat(object source, string format, params object[] args)
        {
            global::LogIt.Error(source, string.Format(format, args));
        }
    }
}
