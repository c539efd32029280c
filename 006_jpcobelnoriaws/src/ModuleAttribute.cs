using System;

namespace jp.co.belnoria.ws
{
    /// <summary>Marks a module class with the name PluginManager finds it by.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ModuleAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
