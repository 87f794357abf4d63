// Stand-in for the maker's older library: namespaces of it that the program names in `using`
// lines but takes nothing from.
namespace EVMETOR.ISHOP4.BLL.Backup { }
namespace EVMETOR.ISHOP4.BLL.Controllers { }
namespace EVMETOR.ISHOP4.BLL.Core { }
namespace EVMETOR.ISHOP4.BLL.Master { }
namespace EVMETOR.ISHOP4.BLL.Model { }
namespace EVMETOR.ISHOP4.BLL.Shop.Model { }
namespace EVMETOR.ISHOP4.BLL.Shop.Services { }
namespace EVMETOR.ISHOP4.BLL.Utility { }
namespace EVMETOR.ISHOP4.BLL.Wsm { }
namespace EVMETOR.ISHOP4.Common.Utility { }
namespace EVMETOR.ISHOP4.DalFactory { }
namespace EVMETOR.ISHOP4.Model { }
namespace EVMETOR.ISHOP4.Pay.Beans.Back { }
namespace EVMETOR.ISHOP4.Utility { }
