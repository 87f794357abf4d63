// Stand-in for the Gma.QrCodeNet library (QrCode.Net), which no package registry serves: the
// renderer this program calls, drawing a QR matrix with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Gma.QrCodeNet.Encoding;

namespace Gma.QrCodeNet.Encoding.Windows.Render
{
    public enum QuietZoneModules
    {
        Zero = 0,
        Two = 2,
        Four = 4
    }

    /// <summary>
    /// Each module drawn as a square of a fixed number of pixels, with a quiet zone around the symbol.
    /// </summary>
    public class FixedModuleSize
    {
        public FixedModuleSize(int moduleSizeInPixels, QuietZoneModules quietZoneModules)
        {
            ModuleSize = moduleSizeInPixels;
            QuietZoneModules = quietZoneModules;
        }

        public int ModuleSize { get; private set; }

        public QuietZoneModules QuietZoneModules { get; private set; }
    }

    public class GraphicsRenderer
    {
        private readonly FixedModuleSize _size;
        private readonly Brush _darkBrush;
        private readonly Brush _lightBrush;

        public GraphicsRenderer(FixedModuleSize fixedModuleSize, Brush darkBrush, Brush lightBrush)
        {
            _size = fixedModuleSize;
            _darkBrush = darkBrush;
            _lightBrush = lightBrush;
        }

        /// <summary>
        /// Writes the matrix as an image of the given format to the stream.
        /// </summary>
        public void WriteToStream(BitMatrix matrix, ImageFormat imageFormat, Stream stream)
        {
            if (matrix == null)
                throw new ArgumentNullException("matrix");
            int module = _size.ModuleSize;
            int quiet = (int)_size.QuietZoneModules;
            int pixels = (matrix.Width + 2 * quiet) * module;
            using (var bitmap = new Bitmap(pixels, pixels))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(_lightBrush, 0, 0, pixels, pixels);
                    for (int x = 0; x < matrix.Width; x++)
                        for (int y = 0; y < matrix.Width; y++)
                            if (matrix[x, y])
                                g.FillRectangle(_darkBrush, (x + quiet) * module, (y + quiet) * module, module, module);
                }
                bitmap.Save(stream, imageFormat);
            }
        }
    }
}
