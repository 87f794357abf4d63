using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// One row of guide performance, with the same measures as the province analysis but grouped by
    /// guide.
    /// </summary>
    public class RptGuideAchieveAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 导游编码
        /// </summary>
        public string guide_no { get; set; }

        /// <summary>
        /// 团数
        /// </summary>
        public int recept_count { get; set; }

        /// <summary>
        /// 人次
        /// </summary>
        public int person_num { get; set; }

        /// <summary>
        ///  购物人数
        /// </summary>
        public int sale_person { get; set; }

        /// <summary>
        /// 实收金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 人均金额
        /// </summary>
        public decimal? avg_team_amt { get; set; }

        /// <summary>
        /// 人均价
        /// </summary>
        public decimal? avg_sale_amt { get; set; }

        /// <summary>
        /// 成熟率
        /// </summary>
        public string sale_per { get; set; }

        /// <summary>
        /// 导游姓名
        /// </summary>
        public string guide_name { get; set; }
    }
}
