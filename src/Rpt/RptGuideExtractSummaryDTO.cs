using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导游返佣合计表
    /// </summary>
    public class RptGuideExtractSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 导游编号
        /// </summary>
        public string guide_no { get; set; }
        /// <summary>
        /// 导游名称
        /// </summary>
        public string guide_name { get; set; }
        /// <summary>
        /// 导游所属旅行社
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
        /// <summary>
        /// 其它费用
        /// </summary>
        public decimal? other_fee { get; set; }
    }
}
