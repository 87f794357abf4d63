using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 旅行社返佣明细（按分类）
    /// </summary>
    public class RptAgencyExtractClassDTO : BaseReportDTO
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
        /// 商品分类编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 返佣金额
        /// </summary>
        public decimal? sale_extract_amt { get; set; }
        /// <summary>
        /// 返佣比例
        /// </summary>
        public decimal? extract_rate { get; set; }
    }
}
