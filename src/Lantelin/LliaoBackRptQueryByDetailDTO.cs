/*
 * Holds one line of the sheet detail report: the sheet, branch, dates, item and class, quantity,
 * prices and amounts, memo, tax, approval flag and average cost. Each value sits in a private
 * field ending in 1 behind a get/set property without the suffix. The property names equal the
 * column aliases of the query in LliaoBackRptQueryByDetailAppService, which uses this type as its
 * row type. approve_text is read-only and derived from approve_flag.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoBackRptQueryByDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 申请单号
        /// </summary>
        private string sheet_no1;
        /// <summary>
        /// 门店编号
        /// </summary>
        private string branch_no1;
        /// <summary>
        /// 门店名称
        /// </summary>
        private string branch_name1;
        /// <summary>
        /// 操作员日期
        /// </summary>
        private DateTime? oper_date1;
        /// <summary>
        /// 工作日期
        /// </summary>
        private DateTime? work_date1;
        /// <summary>
        /// 商品类别编号
        /// </summary>
        private string item_clsno1;
        /// <summary>
        /// 商品类别名称
        /// </summary>
        private string item_clsname1;
        /// <summary>
        /// 商品编号
        /// </summary>
        private string item_no1;
        /// <summary>
        /// 商品名称
        /// </summary>
        private string item_name1;
        /// <summary>
        /// 数量
        /// </summary>
        private decimal? real_qty1;
        /// <summary>
        /// 进价
        /// </summary>
        private decimal? valid_price1;
        /// <summary>
        /// 进价金额
        /// </summary>
        private decimal? valid_money1;
        /// <summary>
        /// 售价
        /// </summary>
        private decimal? sale_price1;
        /// <summary>
        /// 售价金额
        /// </summary>
        private decimal? sale_money1;
        /// <summary>
        /// 备注
        /// </summary>
        private string memo1;
        /// <summary>
        /// 税额
        /// </summary>
        private decimal? tax1;
        /// <summary>
        /// 审批状态
        /// </summary>
        private string approve_flag1;
        /// <summary>
        /// Computed on every read and never stored. Only an approve_flag exactly equal to "1" gives
        /// "已审批" (approved). Null, empty, "0" or a padded " 1" all give "未审批" (not approved).
        /// </summary>
        public string approve_text
        {
            get
            {
                if (string.IsNullOrEmpty(approve_flag) == false && approve_flag == "1")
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
        /// 成本价
        /// </summary>
        private decimal? avg_cost1;

        /// <summary>
        /// The query also returns dept_name, confirm_man and scheme_price, which have no property
        /// here.
        /// </summary>
        public string sheet_no
        { get => sheet_no1; set => sheet_no1 = value; }
        public string branch_no
        { get => branch_no1; set => branch_no1 = value; }
        public string branch_name
        { get => branch_name1; set => branch_name1 = value; }
        public DateTime? oper_date
        { get => oper_date1; set => oper_date1 = value; }
        public DateTime? work_date
        { get => work_date1; set => work_date1 = value; }
        public string item_clsno
        { get => item_clsno1; set => item_clsno1 = value; }
        public string item_clsname
        { get => item_clsname1; set => item_clsname1 = value; }
        public string item_no
        { get => item_no1; set => item_no1 = value; }
        public string item_name
        { get => item_name1; set => item_name1 = value; }
        public decimal? real_qty
        { get => real_qty1; set => real_qty1 = value; }
        /// <summary>
        /// Its query column is sub_amt / NULLIF(real_qty, 0), so it is null where the quantity is
        /// zero; sub_amt 30 over 4 gives 7.5.
        /// </summary>
        public decimal? valid_price
        { get => valid_price1; set => valid_price1 = value; }
        /// <summary>
        /// The query fills this name with sub_amt as stored, not with price times quantity.
        /// </summary>
        public decimal? valid_money
        { get => valid_money1; set => valid_money1 = value; }
        public decimal? sale_price
        { get => sale_price1; set => sale_price1 = value; }
        /// <summary>
        /// The query computes this as real_qty times sale_price, for example 4 × 2.5 = 10.
        /// </summary>
        public decimal? sale_money
        { get => sale_money1; set => sale_money1 = value; }
        public string memo
        { get => memo1; set => memo1 = value; }
        public decimal? tax
        { get => tax1; set => tax1 = value; }
        public string approve_flag
        { get => approve_flag1; set => approve_flag1 = value; }

        /// <summary>
        /// Comes from the branch stock row matching the sheet's branch and the line's item.
        /// </summary>
        public decimal? avg_cost
        { get => avg_cost1; set => avg_cost1 = value; }

    }
}
