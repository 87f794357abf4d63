using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>An item of the lookup as the sheet takes it (the list conversion of one item).</summary>
        private DYItemDTO Convert2ItemDTO_New(DYItemDTO item)
        {
            return Convert2ItemDTO_New(new List<DYItemDTO> { item }).First();
        }
    }
}
