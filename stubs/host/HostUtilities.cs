// Stand-in for the host's utility library: date binder, string helpers, the info manager and the
// host's common resource strings.
using System;
using System.IO;

namespace AutoMate.Plugins.Utilities
{
    /// <summary>A date parameter as the host's date picker holds it: the expression text.</summary>
    public class DateTimeBinder
    {
        public string DateTimeExpression { get; set; }
    }
}

namespace AutoMate.Utilities.v10
{
    public static class StringUtilities
    {
        /// <summary>Parses enum text ignoring case; null, empty or unknown text gives the default.</summary>
        public static T StringToEnum<T>(this string value, T defaultValue) where T : struct
        {
            T result;
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out result) ? result : defaultValue;
        }
    }

    public static class InfoManager
    {
        /// <summary>The e-mail settings file, in the folder named by the AM_SETTINGS_DIR setting (default: a temp folder).</summary>
        public static string GetEmailSettingFilePath()
        {
            string folder = Environment.GetEnvironmentVariable("AM_SETTINGS_DIR");
            if (string.IsNullOrEmpty(folder)) folder = Path.Combine(Path.GetTempPath(), "amemail-settings");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "EmailSettings.txt");
        }
    }
}

namespace AutoMate.Resources.Plugins.Common
{
    /// <summary>The host's common strings that the plug-in's enum labels name.</summary>
    public static class R
    {
        public static string EnumLabelProxyDefault { get { return "Default"; } }
        public static string EnumLabelProxyNone { get { return "None"; } }
        public static string EnumLabelProxySocks4 { get { return "SOCKS4"; } }
        public static string EnumLabelProxySocks4a { get { return "SOCKS4A"; } }
        public static string EnumLabelProxySocks5 { get { return "SOCKS5"; } }
        public static string EnumLabelProxyHttp { get { return "HTTP"; } }
    }
}
