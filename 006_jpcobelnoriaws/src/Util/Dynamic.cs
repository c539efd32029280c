namespace Util
{
    public static class Dynamic
    {
        /// <summary>The value of obj's public property name; null when it has none.</summary>
        public static object GetProperty(object obj, string name)
        {
            var property = obj.GetType().GetProperty(name);
            return property == null ? null : property.GetValue(obj, null);
        }
    }
}
