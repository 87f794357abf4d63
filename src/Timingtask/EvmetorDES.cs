/*
 * Turns text into uppercase hexadecimal strings in two ways. TEncrypt runs DES over the text's
 * bytes, with a key and IV both taken from an MD5 hex digest of a key string. simEncrypt and
 * simDecrypt only reverse the character order and convert through gb2312 bytes, and each undoes
 * the other.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    public class EvmetorDES
    {
        /// <summary> 
        /// DES加密方法 
        /// </summary> 
        /// <param name="Text">要加密的字符串</param> 
        /// <returns>加密后的字符串</returns> 
        public static string TEncrypt(string Text)
        {
            // Reads the key string from the DesKey app setting and passes it to the two-argument
            // overload.
            return TEncrypt(Text, System.Configuration.ConfigurationManager.AppSettings["DesKey"]);
        }
        /// <summary> 
        /// DES加密方法 
        /// </summary> 
        /// <param name="Text">要加密的字符串</param> 
        /// <param name="sKey">加密使用的密钥</param> 
        /// <returns>加密后的字符串</returns> 
        public static string TEncrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Encoding.Default follows the machine's code page, so the same text can give
            // different bytes on another machine.
            byte[] inputByteArray = Encoding.Default.GetBytes(Text);
            // The MD5 digest is a hex string; its first 8 characters become 8 ASCII bytes, the
            // length DES requires. The IV uses the same bytes, so equal key and text always give
            // equal output.
            des.Key = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Pads and writes the final block. Output is a multiple of 8 bytes, e.g. 5 input bytes
            // give 8 bytes, or 16 hex characters.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }
        /// <summary>
        /// 简单快速加密
        /// </summary>
        /// <param name="strSource"></param>
        /// <returns></returns>
        public static string simEncrypt(string strSource)
        {
            //密钥是对文件中的文本进行首尾按字节交换加密：
            if (strSource.Length == 0) return "";
            char[] myCharArray = strSource.ToCharArray();
            for (int i = 0; i < myCharArray.Length; i++)
            {
                // Only the first half swaps with its mirror, so the array is reversed once;
                // "abcde" becomes "edcba", and the middle character stays put.
                if (i <= myCharArray.Length / 2 - 1)
                {
                    char tmp = myCharArray[i];
                    myCharArray[i] = myCharArray[myCharArray.Length - 1 - i];
                    myCharArray[myCharArray.Length - 1 - i] = tmp;
                }
            }

            StringBuilder hexStr = new StringBuilder();
            string strTMP = new string(myCharArray);
            byte[] buffer = Encoding.GetEncoding("gb2312").GetBytes(strTMP);
            for (int i = 0; i < buffer.Length; i++)
            {
                hexStr.AppendFormat("{0:X2}", buffer[i]);
            }
            return hexStr.ToString();
        }

        /// <summary>
        /// 简单快速解密
        /// </summary>
        /// <param name="strSource"></param>
        /// <returns></returns>
        public static string simDecrypt(string strSource)
        {
            if (strSource.Length == 0) return "";
            int len_str = strSource.Length;
            StringBuilder out_str = new StringBuilder();
            int i;

            // Each pair of hex digits makes one byte. An odd trailing digit is dropped, and a
            // non-hex pair makes Convert.ToInt32 throw.
            len_str = strSource.Length / 2;
            byte[] buffer = new byte[len_str];
            for (i = 0; i < len_str; i++)
            {
                int result = Convert.ToInt32(strSource.Substring(i * 2, 2), 16);
                buffer[i] = (byte)result;
            }
            char[] myCharArray = Encoding.GetEncoding("gb2312").GetChars(buffer);
            for (i = 0; i < myCharArray.Length; i++)
            {
                // Reverses the decoded characters back into their original order.
                if (i <= myCharArray.Length / 2 - 1)
                {
                    char tmp = myCharArray[i];
                    myCharArray[i] = myCharArray[myCharArray.Length - 1 - i];
                    myCharArray[myCharArray.Length - 1 - i] = tmp;
                }
            }
            String strTMP = new String(myCharArray);
            return strTMP;
        }
    }
}
