using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 导游带团明细报表；
    /// </summary>
    public class RptGuideExtractReceptionDTO : BaseReportDTO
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
        /// 旅行社编号；
        /// </summary>
        public string agency_no { get; set; }
        /// <summary>
        /// 旅行社名称；
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 记帐单号；
        /// </summary>
        public string record_no { get; set; }
        /// <summary>
        /// 接待编号；
        /// </summary>
        public string reception_no { get; set; }
        /// <summary>
        /// 销售金额；
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 销售提成；
        /// </summary>
        public decimal? sale_extract_amt { get; set; }
        /// <summary>
        /// 接待人数；
        /// </summary>
        public int person_num { get; set; }
        /// <summary>
        /// 人头价；
        /// </summary>
        public decimal? person_price { get; set; }
        /// <summary>
        /// 人头提成；
        /// </summary>
        public decimal? person_extract_amt { get; set; }
        /// <summary>
        /// 总提成；
        /// </summary>
        public decimal? all_extract_amt { get; set; }
        /// <summary>
        /// 联系人；
        /// </summary>
        public string contact_person { get; set; }
        /// <summary>
        /// 联系方式；
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 其他费用；
        /// </summary>
        public decimal? other_fee { get; set; }
    }
}
