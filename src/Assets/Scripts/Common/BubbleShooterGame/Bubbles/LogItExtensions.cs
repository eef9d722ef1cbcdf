// LogIt in extension form, so an object can log under its own name: this.Error("...").
namespace QuameVio.BubbleShooter
{
    public static class LogItExtensions
    {
        public static void Error(this object source, object message)
        {
            global::LogIt.Error(source, message);
        }
    }
}
