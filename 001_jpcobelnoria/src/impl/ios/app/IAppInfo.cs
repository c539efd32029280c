/*
 * Describes one backed-up application through five read-only strings, and supplies a plain
 * implementation whose values are fixed once by its constructor.
 */
namespace jp.co.belnoria.impl.ios.app
{
    /// <summary>One application of a backed-up device (an entry of its Applications.xml).</summary>
    public interface IAppInfo
    {
        string BundleIdentifier { get; }
        string DisplayName { get; }
        string Executable { get; }
        string Version { get; }
        string ShortVersion { get; }
    }

    public class DefaultAppInfo : IAppInfo
    {
        /// <summary>
        /// Stores each argument exactly as given; nothing is checked, so a null or empty value is
        /// exposed unchanged through the matching property.
        /// </summary>
        public DefaultAppInfo(string bundleIdentifier, string displayName, string executable, string version, string shortVersion)
        {
            BundleIdentifier = bundleIdentifier;
            DisplayName = displayName;
            Executable = executable;
            Version = version;
            ShortVersion = shortVersion;
        }

        public string BundleIdentifier { get; private set; }
        public string DisplayName { get; private set; }
        public string Executable { get; private set; }
        public string Version { get; private set; }
        public string ShortVersion { get; private set; }
    }
}
