using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// AES (CBC, PKCS7, Base64 text) and RSA signature check, as the licence requests and the web
    /// users' passwords use them.
    /// </summary>
    public static class SignatureTool
    {
        public static string AESEncrypt(string content, string charset, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.GetEncoding(charset).GetBytes(content);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string AESDecrypt(string content, string charset, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(content);
                return Encoding.GetEncoding(charset).GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>
        /// Checks the Base64 signature of the content with an RSA public key (PEM text, or a PEM
        /// file when keyFromFile), hash named by signType (e.g. "SHA1").
        /// </summary>
        public static bool RSACheckContent(string signContent, string sign, string publicKeyPem, string charset, string signType, bool keyFromFile)
        {
            if (string.IsNullOrEmpty(sign))
                return false;
            string pem = keyFromFile ? File.ReadAllText(publicKeyPem) : publicKeyPem;
            byte[] der = Convert.FromBase64String(Regex.Replace(pem, @"-----[^-]+-----|\s", ""));
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(ReadSubjectPublicKeyInfo(der));
                return rsa.VerifyData(Encoding.GetEncoding(charset).GetBytes(signContent), signType, Convert.FromBase64String(sign));
            }
        }

        /// <summary>
        /// Key and IV are the UTF-8 bytes of the texts; a key of another length than 16, 24 or 32
        /// bytes is zero-padded (or cut) to the next of these sizes, the IV to 16 bytes.
        /// </summary>
        private static Aes CreateAes(string key, string iv)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            int keySize = keyBytes.Length <= 16 ? 16 : keyBytes.Length <= 24 ? 24 : 32;
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Resize(keyBytes, keySize);
            aes.IV = Resize(Encoding.UTF8.GetBytes(iv), 16);
            return aes;
        }

        private static byte[] Resize(byte[] bytes, int size)
        {
            Array.Resize(ref bytes, size);
            return bytes;
        }

        // SubjectPublicKeyInfo: SEQUENCE { SEQUENCE { OID, NULL }, BIT STRING { SEQUENCE { INTEGER n, INTEGER e } } }
        private static RSAParameters ReadSubjectPublicKeyInfo(byte[] der)
        {
            int pos = 0;
            ReadHeader(der, ref pos, 0x30);
            int algorithmLength = ReadHeader(der, ref pos, 0x30);
            pos += algorithmLength;
            ReadHeader(der, ref pos, 0x03);
            pos++; // unused-bits byte of the BIT STRING
            ReadHeader(der, ref pos, 0x30);
            return new RSAParameters
            {
                Modulus = ReadInteger(der, ref pos),
                Exponent = ReadInteger(der, ref pos)
            };
        }

        private static byte[] ReadInteger(byte[] der, ref int pos)
        {
            int length = ReadHeader(der, ref pos, 0x02);
            int start = pos;
            pos += length;
            while (length > 1 && der[start] == 0)
            {
                start++;
                length--;
            }
            var value = new byte[length];
            Array.Copy(der, start, value, 0, length);
            return value;
        }

        private static int ReadHeader(byte[] der, ref int pos, byte tag)
        {
            if (der[pos++] != tag)
                throw new CryptographicException("RSA公钥格式错误");
            int length = der[pos++];
            if (length > 0x80)
            {
                int count = length & 0x7f;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = (length << 8) | der[pos++];
            }
            return length;
        }
    }
}
