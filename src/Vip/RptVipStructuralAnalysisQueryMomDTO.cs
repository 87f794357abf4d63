using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员结构分析（妈妈）查询返回结果
    /// </summary>
    public class RptVipStructuralAnalysisQueryMomDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_name { get; set; }

        /// <summary>
        /// 会员卡ID
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 门店ID
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 母亲名称
        /// </summary>
        public string mother_name { get; set; }

        /// <summary>
        /// 预产日期
        /// </summary>
        public string pre_birthdate { get; set; }

        /// <summary>
        /// 妈妈月龄
        /// </summary>
        public int? pre_birthdate_age { get; set; }
    }
}
