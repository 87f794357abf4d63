using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导游带团提成明细报表；
    /// </summary>
    public class RptGuideExtractClassDTO:BaseReportDTO
    {
        /// <summary>
        /// 导游编号；
        /// </summary>
        public string guide_no { get; set; }
        /// <summary>
        /// 导游姓名；
        /// </summary>
        public string guide_name { get; set; }
        /// <summary>
        /// 类型编号；
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类型名称；
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 销售金额；
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售提成；
        /// </summary>
        public decimal? sale_extract_amt { get; set; }
        /// <summary>
        /// 提成比例；
        /// </summary>
        public decimal? extract_rate { get; set; }
    }
}
