using System;
using System.Reflection;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public static class GanttUtils
    {
        public static bool A(string key, out string errorMessage)
        {
            string sourceUri = Application.Current.Host.Source.AbsoluteUri;
            errorMessage = string.Empty;
            sourceUri = sourceUri.ToLower();
            // IndexOf returning 0 means the lowercased URI starts with this text, so such sources
            // pass before the key is even parsed.
            if (sourceUri.IndexOf("file") == 0)
            {
                return true;
            }
            if (sourceUri.IndexOf("http://localhost") == 0)
            {
                return true;
            }
            string host = Application.Current.Host.Source.DnsSafeHost;
            host = host.ToLower();
            ulong tokenValue = StringToLong(GetPublicKeyToken());
            ulong hostValue = StringToLong(host);
            ulong keyValue;
            // Empty, non-numeric, negative or too-large keys fail parsing and get the format
            // message instead of the mismatch message.
            if (!ulong.TryParse(key, out keyValue))
            {
                errorMessage = "The license key specified is not well formed. The characters should all be numeric.";
                return false;
            }
            if (keyValue - tokenValue == hostValue)
            {
                return true;
            }
            errorMessage = string.Format("The license key specified {0} does not match the host {1}", key, host);
            return false;
        }

        private static string GetPublicKeyToken()
        {
            string fullName = Assembly.GetExecutingAssembly().FullName;
            fullName = fullName.ToLower();
            string marker = "publickeytoken=";
            string token = fullName.Substring(fullName.IndexOf(marker) + marker.Length);
            return token.ToLower();
        }

        /// <summary>
        /// Builds a number from the first decimal digit of each character code, cut or padded to
        /// exactly ten digits so it always fits a ulong. For example, "ab" gives 9 and 9 (codes 97
        /// and 98) and is padded with eight 9s to 9999999999.
        /// </summary>
        private static ulong StringToLong(string token)
        {
            string digits = string.Empty;
            for (int i = 0; i < token.Length; i++)
            {
                char c = token[i];
                int code = (int)c;
                digits += code.ToString().Substring(0, 1);
            }
            if (digits.Length > 10)
            {
                digits = digits.Substring(0, 10);
            }
            if (digits.Length < 10)
            {
                int padding = 10 - digits.Length;
                for (int j = 0; j < padding; j++)
                {
                    digits += "9";
                }
            }
            return ulong.Parse(digits);
        }
    }
}
