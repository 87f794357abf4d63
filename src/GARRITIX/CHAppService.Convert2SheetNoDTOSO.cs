using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService
    {
        /// <summary>单号列表 of the wholesale sales (SO) a review sheet can be made for, in the shape the sheet-number picker takes.</summary>
        private List<object> Convert2SheetNoDTOSO(IQueryable<t_wm_sheet_master> masters)
        {
            return Convert2SheetNoDTO(masters);
        }
    }
}
