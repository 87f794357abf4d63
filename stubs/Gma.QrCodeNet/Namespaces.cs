// Stand-in for the Gma.QrCodeNet library: namespaces of it that the program names in `using`
// lines but takes nothing from.
namespace Gma.QrCodeNet.Encoding.Internal { }
namespace Gma.QrCodeNet.Encoding.Net35 { }
namespace Gma.QrCodeNet.Encoding.Net35.Windows.Forms { }
namespace Gma.QrCodeNet.Encoding.Web { }
