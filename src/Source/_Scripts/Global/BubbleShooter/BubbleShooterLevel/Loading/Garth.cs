// LogIt's "Garth" developer channel as a class (LogItExtensions.Garth.LogFormat), for code that imports LogItExtensions.
namespace LogItExtensions
{
    public static class Garth
    {
        public static void LogFormat(object source, string format, params object[] args)
        {
            global::LogIt.Garth(source, string.Format(format, args));
        }
    }
}
