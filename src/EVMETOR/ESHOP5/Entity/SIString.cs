using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// Lenient conversions of loosely typed values (query conditions, data row cells, split strings), handed on to
    /// <see cref="SIConverter"/>: a null, empty or unreadable value gives the default. And the DES decryption of the
    /// hex text that <c>Application.Timingtask.EvmetorDES.TEncrypt</c> writes.
    /// </summary>
    public static class SIString
    {
        public static int TryInt(object value, int defaultValue = 0)
        {
            return value.TryInt(defaultValue);
        }

        public static decimal TryDec(object value, decimal defaultValue = 0m)
        {
            return value.TryDec(defaultValue);
        }

        public static string TryStr(object value, string defaultValue = "")
        {
            return value.TryStr(defaultValue);
        }

        public static DateTime TryDateTime(object value, DateTime defaultValue)
        {
            return value.TryDateTime() ?? defaultValue;
        }

        /// <summary>
        /// Decrypts hex DES text written by EvmetorDES.TEncrypt with its default key; text that is not such a cipher
        /// gives an empty string.
        /// </summary>
        public static string DESDecrypt(string text)
        {
            if (string.IsNullOrEmpty(text) || text.Length % 2 != 0)
            {
                return string.Empty;
            }
            try
            {
                byte[] input = new byte[text.Length / 2];
                for (int i = 0; i < input.Length; i++)
                {
                    input[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
                }
                string hash = FormsAuthentication.HashPasswordForStoringInConfigFile("YOUR_DES_KEY", "md5").Substring(0, 8);
                using (var des = new DESCryptoServiceProvider())
                {
                    des.Key = Encoding.ASCII.GetBytes(hash);
                    des.IV = Encoding.ASCII.GetBytes(hash);
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(input, 0, input.Length);
                            cs.FlushFinalBlock();
                        }
                        return Encoding.Default.GetString(ms.ToArray());
                    }
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }
    }
}
