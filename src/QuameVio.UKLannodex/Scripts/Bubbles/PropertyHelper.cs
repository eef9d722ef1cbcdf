namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Reads a property of an object by its name.
    /// </summary>
    public static class PropertyHelper
    {
        public static object GetPropertyValue(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName).GetValue(target, null);
        }
    }
}
