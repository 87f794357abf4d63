using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Builds the text sent to a 58 mm Bluetooth receipt printer: 32 columns a line, a character
    /// outside ASCII taking two columns. The pieces are UTF-8 bytes; the sheet services join them
    /// and hand the text to the phone client.
    /// </summary>
    public class BluetoothPrintHelper
    {
        /// <summary>Columns of one printed line.</summary>
        public const int LineWidth = 32;

        /// <summary>A full line of '-', with its line break.</summary>
        public string DashLine
        {
            get { return new string('-', LineWidth) + "\n"; }
        }

        /// <summary>A full line of '=', with its line break (separates a header block).</summary>
        public string DashLine2
        {
            get { return new string('=', LineWidth) + "\n"; }
        }

        public byte[] GetText(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        /// <summary>
        /// One line with <paramref name="left"/> at the start and <paramref name="right"/> at the
        /// end, spaces between. A line break ending the right text is kept at the end. When the
        /// two do not fit on one line, the right text goes right-aligned on the next line.
        /// </summary>
        public byte[] GetTwoColumn(string left, string right)
        {
            left = left ?? string.Empty;
            right = right ?? string.Empty;
            var lineBreak = right.EndsWith("\n") ? "\n" : string.Empty;
            right = right.TrimEnd('\n');
            var gap = LineWidth - Width(left) - Width(right);
            var text = gap >= 1 || left.Length == 0
                ? left + new string(' ', gap < 0 ? 0 : gap) + right
                : left + "\n" + new string(' ', System.Math.Max(0, LineWidth - Width(right))) + right;
            return GetText(text + lineBreak);
        }

        private static int Width(string text)
        {
            var width = 0;
            foreach (var c in text) width += c > 0x7F ? 2 : 1;
            return width;
        }
    }
}
