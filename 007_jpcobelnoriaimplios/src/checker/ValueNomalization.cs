/*
 * Brings a value into the form used for comparing items: null becomes empty, every value is
 * trimmed, and phone, IMEI, serial and address items get their own rules.
 */
using System.Text.RegularExpressions;

namespace jp.co.belnoria.impl.ios.checker
{
    /// <summary>The form in which the values of an item are compared.</summary>
    public static class ValueNomalization
    {
        public static string Do(string name, string value)
        {
            if (value == null)
            {
                return "";
            }
            value = value.Trim();
            switch (name)
            {
                case "Tel":
                    // 090-1234-5678, 090 1234 5678 and +81 90 1234 5678 are one number
                    value = Regex.Replace(value, @"[\s-]", "");
                    // "+81 90-1234-5678" becomes "+819012345678" above, then "09012345678" here.
                    return value.StartsWith("+81") ? "0" + value.Substring(3) : value;
                case "IMEI":
                    // Only spaces are removed: "35 123456 789012 3" gives "351234567890123".
                    return value.Replace(" ", "");
                case "Serial":
                case "AppleID":
                case "EmailAddress":
                    return value.ToUpperInvariant();
            }
            return value;
        }
    }
}
