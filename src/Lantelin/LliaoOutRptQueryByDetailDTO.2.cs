using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Lliao查询报表DTO(按明细)
    /// </summary>
    public class LliaoOutRptQueryByDetailDTO : BaseReportDTO
    {

        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 部门编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 经营日期
        /// </summary>
        public System.DateTime? oper_date { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        public System.DateTime? work_date { get; set; }

        /// <summary>
        /// 小类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 小类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 实盘数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 有效定价
        /// </summary>
        public decimal? valid_price { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? valid_money { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? tax { get; set; }
        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 审核文本
        /// </summary>
        public string approve_text
        {
            // The text is derived from approve_flag on every read and has no setter, so it never
            // goes out of step with the flag.
            get
            {
                // Only the exact string "1" counts as approved; null, empty, "0" or any other
                // value all fall through to the not-approved text.
                if (!string.IsNullOrEmpty(approve_flag) && approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }
        /// <summary>
        /// 平均成本
        /// </summary>
        public decimal? avg_cost { get; set; }

    }
}
