using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Encoding of the stored-value card balances (t_rm_vip_info.residual_amt), which are not kept
    /// as plain numbers. An encoded amount is the amount's text with its characters in reverse
    /// order, written as two upper-case hex digits per character. It holds no key: encoding and
    /// decoding only have to agree with each other.
    /// </summary>
    public static class LockOper
    {
        /// <summary>The separator of the amounts given together to <see cref="BatchAmountDecrypt"/>.</summary>
        private const string BatchSeparator = "'\n'";

        public static string AmountEncrypt(decimal amount)
        {
            return AmountEncrypt(amount.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Encodes the text as it is (the caller passes an amount's text).</summary>
        public static string AmountEncrypt(string amount)
        {
            var chars = (amount ?? string.Empty).ToCharArray();
            Array.Reverse(chars);
            var hex = new StringBuilder(chars.Length * 2);
            foreach (var b in Encoding.UTF8.GetBytes(chars))
                hex.Append(b.ToString("X2", CultureInfo.InvariantCulture));
            return hex.ToString();
        }

        /// <summary>
        /// The amount of an encoded balance; an empty balance is 0. Text that is not an encoded
        /// amount throws a FormatException.
        /// </summary>
        public static decimal AmountDecrypt(string encrypted)
        {
            var text = Decode(encrypted);
            if (text.Length == 0) return 0m;
            decimal amount;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
                throw new FormatException("储值余额不是有效的加密金额！");
            return amount;
        }

        /// <summary>
        /// Decodes several balances at once. The input is the encoded balances joined with
        /// <see cref="BatchSeparator"/>; the result holds the amounts' texts in the same order.
        /// </summary>
        public static IEnumerable<string> BatchAmountDecrypt(string encrypted)
        {
            return (encrypted ?? string.Empty)
                .Split(new[] { BatchSeparator }, StringSplitOptions.None)
                .Select(e => AmountDecrypt(e).ToString(CultureInfo.InvariantCulture))
                .ToList();
        }

        private static string Decode(string encrypted)
        {
            encrypted = (encrypted ?? string.Empty).Trim();
            if (encrypted.Length % 2 != 0) throw new FormatException("储值余额不是有效的加密金额！");
            var bytes = new byte[encrypted.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                if (!byte.TryParse(encrypted.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out bytes[i]))
                    throw new FormatException("储值余额不是有效的加密金额！");
            }
            var chars = Encoding.UTF8.GetChars(bytes);
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
