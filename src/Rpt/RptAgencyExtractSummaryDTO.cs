using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 旅行社返佣合计表
    /// </summary>
    public class RptAgencyExtractSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 旅行社编号
        /// </summary>
        public string agency_no { get; set; }
        /// <summary>
        /// 旅行社名称
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 返佣金额
        /// </summary>
        public decimal? sale_extract_amt { get; set; }
        /// <summary>
        /// 接待人数
        /// </summary>
        public int person_num { get; set; }
        /// <summary>
        /// 人头费
        /// </summary>
        public decimal? person_price { get; set; }
        /// <summary>
        /// 人头返佣金额
        /// </summary>
        public decimal? person_extract_amt { get; set; }
        /// <summary>
        /// 总计返佣金额
        /// </summary>
        public decimal? all_extract_amt { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact_person { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string phone { get; set; }
       
    }
}
