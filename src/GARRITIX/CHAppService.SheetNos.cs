using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService
    {
        /// <summary>The sales orders (SO) of the page as sheet-number rows a CH sheet can take as voucher.</summary>
        private List<object> Convert2SheetNoDTOSO(IQueryable<t_wm_sheet_master> masters)
        {
            return SheetNoLists.Of<GARRITIXSheetNoDTO1>(Repository, masters);
        }
    }
}
