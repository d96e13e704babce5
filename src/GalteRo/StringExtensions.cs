/*
 * Extension methods on string that check IP addresses and port numbers, percent-encode and decode,
 * convert to and from Base64 through UTF-8, and build hex digests with MD5, SHA-1 and SHA-256.
 * Most of them catch exceptions and fall back to null, false or the input string, so callers must
 * check results rather than catch errors. PercentDecode undoes PercentEncode's extra replacements
 * before unescaping, and PercentEncodeUTF8 ends in PercentEncode.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GalteRo
{
    /// <summary>
    /// Various Extensions for String Objects
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Validates a specified IP address string
        /// </summary>
        /// <param name="ip">IP address string</param>
        /// <returns>The validated IP address, otherwise null</returns>
        public static string GetValidIPAddress(this string ip)
        {
            // Returns the parsed address as IPAddress.ToString renders it, not the input text. For
            // example, "::0001" comes back as "::1", and a short form such as "1" parses as
            // 0.0.0.1.
            System.Net.IPAddress ipAddress;
            string ipString = null;
            try
            {
                // Try parsing to IPAdress
                if (System.Net.IPAddress.TryParse(ip, out ipAddress))
                {
                    // IP type handling
                    switch (ipAddress.AddressFamily)
                    {

                        case System.Net.Sockets.AddressFamily.InterNetwork:
                            // IPv4
                            ipString = ipAddress.ToString();
                            break;
                        case System.Net.Sockets.AddressFamily.InterNetworkV6:
                            // IPv6
                            ipString = ipAddress.ToString();
                            break;
                        // Any other address family leaves ipString null, so the caller gets null,
                        // just as for text that does not parse.
                        default:
                            // IPX not supported
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // parsing failed, fallback to null
            }
            return ipString;
        }

        /// <summary>
        /// Accepts 0 through 65535 inclusive: "8080" gives true, while "65536" and "abc" give
        /// false. Convert.ToInt32 turns a null string into 0, which passes.
        /// </summary>
        public static bool IsValidPort(this string portString)
        {
            int port = 0;
            bool retVal = false;
            try
            {
                // parse integer from string
                port = Convert.ToInt32(portString);

                // check range
                if (port >= 0 && port < 65536)
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // exception during parsing, default to imvalid port
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same range test but also rejects one value chosen by the caller. With
        /// invalidPort 0, "0" gives false and "1" gives true.
        /// </summary>
        public static bool IsValidPort(this string portString, int invalidPort)
        {
            int port = 0;
            bool retVal = false;
            try
            {
                // Parse integer from string
                port = Convert.ToInt32(portString);

                // Check range
                if (port >= 0 && port < 65536 && port != invalidPort)
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
                // exception during parsing, default to invalid port
            }
            return retVal;
        }

        /// <summary>
        /// Percent-encodes the specified string
        /// </summary>
        /// <param name="source">String to percent-encode</param>
        /// <returns>A percent-encoded string or null</returns>
        public static string PercentEncode(this string source)
        {
            // EscapeDataString does the main escaping. The replacements below then escape nine
            // more characters it can leave as they are, so "a-b.c" ends as "a%2Db%2Ec".
            string encodedString = System.Uri.EscapeDataString(source);
            try
            {
                encodedString = encodedString.Replace("~", "%7E")
                    .Replace("'", "%27")
                    .Replace("-", "%2D")
                    .Replace("_", "%5F")
                    .Replace(".", "%2E")
                    .Replace("!", "%21")
                    .Replace("*", "%2A")
                    .Replace("(", "%28")
                    .Replace(")", "%29");
            }
            catch (Exception)
            {
                // Could not replace some escaped chars
            }
            return encodedString;
        }

        /// <summary>
        /// Turns the nine extra escapes back into characters, then UnescapeDataString decodes every
        /// remaining %XX sequence. For example, "a%2Db%20c" gives "a-b c".
        /// </summary>
        public static string PercentDecode(this string source)
        {
            string decodedString = source;
            try
            {
                // These replacements act on the escaped text before it is unescaped, so "%252D"
                // becomes "%2D" and not "-".
                decodedString = decodedString.Replace("%7E", "~")
                    .Replace("%27", "'")
                    .Replace("%2D", "-")
                    .Replace("%5F", "_")
                    .Replace("%2E", ".")
                    .Replace("%21", "!")
                    .Replace("%2A", "*")
                    .Replace("%28", "(")
                    .Replace("%29", ")");
            }
            catch (Exception)
            {
                // Could not replace some escaped chars
            }
            return System.Uri.UnescapeDataString(decodedString);
        }

        /// <summary>
        /// Round-trips the text through UTF-8 bytes and back before PercentEncode; if that throws,
        /// the original string is encoded instead.
        /// </summary>
        public static string PercentEncodeUTF8(this string source)
        {
            string str = source;
            try
            {
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(source);
                str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // Percent encoding failed
            }
            return str.PercentEncode();
        }

        public static string EncodeBase64(this string source)
        {
            // An empty string is returned unchanged. Otherwise the UTF-8 bytes are Base64-encoded,
            // so "abc" gives "YWJj".
            if (source.Length <= 0) return source;
            try
            {
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(source));
            }
            catch (Exception)
            {
                return source;
            }
        }

        public static string DecodeBase64(this string strBase64)
        {
            // Text that is not valid Base64 is returned as is, so the result alone cannot tell a
            // failed decode from a decoded string. "YWJj" gives "abc", while "abc!" gives "abc!".
            if (strBase64.Length <= 0) return strBase64;
            try
            {
                byte[] decbuff = Convert.FromBase64String(strBase64);
                //从base64编码的字节数组中得到新的字符串
                return Encoding.UTF8.GetString(decbuff);
            }
            catch (Exception)
            {
                return strBase64;
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, giving 32
        /// characters; byte 0x0A becomes "0a". The uppercase flag converts the whole string. On an
        /// exception the input string is returned.
        /// </summary>
        public static string ComputeMD5(this string source, bool uppercase = false)
        {
            string str = source;
            try
            {
                MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(source);
                byte[] hash = md5.ComputeHash(bytes);
                StringBuilder strInBytes = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    strInBytes.Append(hash[i].ToString("x2"));
                }
                str = strInBytes.ToString();
                if (uppercase)
                {
                    str = str.ToUpper();
                }
                
            }
            catch (Exception)
            {
                
            }
            return str;
        }
        /// <summary>
        /// Same steps as ComputeMD5 but with SHA-1, so the result has 40 hex characters.
        /// </summary>
        public static string ComputeSHA1(this string source, bool uppercase = false)
        {
            string str = source;
            try
            {
                SHA1 sha1 = System.Security.Cryptography.SHA1.Create();
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(source);
                byte[] hash = sha1.ComputeHash(bytes);
                StringBuilder strInBytes = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    strInBytes.Append(hash[i].ToString("x2"));
                }
                str = strInBytes.ToString();
                if (uppercase)
                {
                    str = str.ToUpper();
                }

            }
            catch (Exception)
            {

            }
            return str;
        }
        /// <summary>
        /// Same steps but with SHA-256, giving 64 hex characters.
        /// </summary>
        public static string ComputeSHA256(this string source, bool uppercase = false)
        {
            string str = source;
            try
            {
                SHA256 sha256 = System.Security.Cryptography.SHA256.Create();
                byte[] bytes = UTF8Encoding.UTF8.GetBytes(source);
                byte[] hash = sha256.ComputeHash(bytes);
                StringBuilder strInBytes = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    strInBytes.Append(hash[i].ToString("x2"));
                }
                str = strInBytes.ToString();
                if (uppercase)
                {
                    str = str.ToUpper();
                }

            }
            catch (Exception)
            {

            }
            return str;
        }
    }
}
