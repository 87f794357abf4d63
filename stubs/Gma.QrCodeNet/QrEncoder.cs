// Stand-in for the Gma.QrCodeNet library (QrCode.Net), which no package registry serves: the
// members this program calls, with the encoding handed on to QRCoder.
using QRCoder;
using QRCoder.Exceptions;

namespace Gma.QrCodeNet.Encoding
{
    public enum ErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }

    /// <summary>
    /// The modules of an encoded symbol, without quiet zone; true is a dark module.
    /// </summary>
    public class BitMatrix
    {
        private readonly bool[,] _modules;

        internal BitMatrix(bool[,] modules)
        {
            _modules = modules;
        }

        public bool this[int i, int j]
        {
            get { return _modules[i, j]; }
        }

        public int Width
        {
            get { return _modules.GetLength(0); }
        }
    }

    public class QrCode
    {
        public QrCode()
        {
        }

        internal QrCode(BitMatrix matrix)
        {
            Matrix = matrix;
        }

        /// <summary>
        /// Null when the encoding failed.
        /// </summary>
        public BitMatrix Matrix { get; private set; }
    }

    public class QrEncoder
    {
        private readonly ErrorCorrectionLevel _level;

        public QrEncoder(ErrorCorrectionLevel errorCorrectionLevel)
        {
            _level = errorCorrectionLevel;
        }

        /// <summary>
        /// Encodes the content; false, with an empty code, when it is too long for any symbol.
        /// </summary>
        public bool TryEncode(string content, out QrCode qrCode)
        {
            QRCodeData data;
            try
            {
                using (var generator = new QRCodeGenerator())
                    data = generator.CreateQrCode(content, (QRCodeGenerator.ECCLevel)(int)_level);
            }
            catch (DataTooLongException)
            {
                qrCode = new QrCode();
                return false;
            }

            // QRCoder's matrix carries a quiet zone of 4 modules on each side; the renderer adds its own.
            const int quiet = 4;
            int size = data.ModuleMatrix.Count - 2 * quiet;
            var modules = new bool[size, size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    modules[x, y] = data.ModuleMatrix[y + quiet][x + quiet];
            qrCode = new QrCode(new BitMatrix(modules));
            return true;
        }
    }
}
