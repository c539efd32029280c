/*
 * Validates one CSV cell by its column name. Email-like columns must parse as a MailAddress, and
 * Tel must match a Japanese mobile number pattern. Two setting columns must be one of fixed words,
 * and address columns must parse as an IP address; unknown columns pass.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace jp.co.belnoria.impl.ios.checker
{
    class CsvValidation
    {
        public static bool Do(string name, string value)
        {
            bool valid = true;
            switch (name)
            {
                case "AppleID":
                case "EmailAddress":
                    try
                    {
                        MailAddress address = new MailAddress(value);
                    }
                    catch (Exception)
                    {
                        valid = false;
                    }
                    break;
                case "Tel":
                    // Matches, for example, 09012345678 or +81 90-1234-5678: an 070, 080 or 090
                    // prefix followed by two groups of four digits.
                    valid = Regex.IsMatch(value, @"^(\+81[\s-]*|0)[789]0[\s-]*\d{4}[\s-]*\d{4}$");
                    break;
                case "NetworkConfigMethod":
                    valid = Regex.IsMatch(value, @"^(DHCP|BOOTP|Manual)$");
                    break;
                case "HTTPproxy":
                    valid = Regex.IsMatch(value, @"^(Off|Auto|Manual)$");
                    break;
                case "IP":
                case "Subnet":
                case "Router":
                case "DNS":
                    try
                    {
                        // IPAddress.Parse accepts both IPv4 and IPv6 text.
                        IPAddress ipaccess = IPAddress.Parse(value);
                    }
                    catch (Exception)
                    {
                        valid = false;
                    }
                    break;
            }
            // A lone "#" is accepted for any column, overriding the checks above.
            if (string.Compare(value, "#", true) == 0)
            {
                valid = true;
            }
            // Blank or whitespace-only values are always rejected, including for unknown columns.
            if (string.IsNullOrWhiteSpace(value))
            {
                valid = false;
            }
            return valid;
        }
    }
}
