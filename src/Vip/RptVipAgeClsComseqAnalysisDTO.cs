using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Holds only the fixed columns. The per-section qty_, last_ and rate_ values are not
    /// properties here; they travel in the DataTable and the dynamic sum.
    /// </summary>
    public class RptVipAgeClsComseqAnalysisDTO : BaseReportDTO
    {

        /// <summary>
        /// 条件编号
        /// </summary>
        public int cond_id { get; set; }

        /// <summary>
        /// 查询门店编码
        /// </summary>
        public string branch_no { get; set; }


        /// <summary>
        /// 查询门店名称
        /// </summary>
        public string branch_name { get; set; }



        /// <summary>
        /// 扩展字段
        /// </summary>
        public string ExFieldsJSON { get; set; }
    }
}
