using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService
    {
        /// <summary>An item of the lookup as the sheet takes it (the list conversion of one item).</summary>
        private DOItemDTO Convert2ItemDTO_New(DOItemDTO item)
        {
            return Convert2ItemDTO_New(new List<DOItemDTO> { item }).First();
        }
    }
}
