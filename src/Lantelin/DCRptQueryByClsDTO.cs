/*
 * Report row type for DCRptQueryByClsAppService; declared partial, so further members can be
 * declared elsewhere.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCRptQueryByClsDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }



        public decimal? sheet_amt { get; set; }

        public decimal? pricemoney { get; set; }

    }
}
