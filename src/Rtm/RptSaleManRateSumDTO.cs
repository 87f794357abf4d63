/*
 * Holds one row of the salesperson commission summary. Each public property wraps a private field
 * and carries the name of a report query column alias, so branch, salesperson, quantities, sales
 * money, commission amounts and ratios map one to one. The numeric members are nullable decimals
 * because outer joins in the query can leave them null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 名称: 营业员提成汇总查询 实体
    /// </summary>
    public class RptSaleManRateSumDTO : BaseReportDTO
    {
        //店号
        private string _branchNo;
        //店名
        private string _branchName;
        //营业员
        private string _saleMan;
        //营业员名
        private string _saleName;
        //销售数量
        private decimal? _saleQty;
        //销售金额
        private decimal? _saleMoney;
        //提成金额
        private decimal? _dpfmAmt;
        /// <summary>
        /// Backs the share of commission scaled by the sale_rate setting, plus the full commission
        /// from flow rows that have no sale_id.
        /// </summary>
        private decimal? _dpfmAmt1;
        /// <summary>
        /// Backs the remaining share, which is commission times one minus sale_rate and comes only
        /// from flow rows that carry a sale_id.
        /// </summary>
        private decimal? _dpfmAmt2;
        //提成比率
        private decimal? _rate;
        //毛利
        private decimal? _profitAmt;
        /// <summary>
        /// Profit over net sales money; the query gives 0 when sales money is 0, and the non-profit
        /// query has no such column.
        /// </summary>
        private decimal? _profitRate;
        private decimal? _sendQty;
        private decimal? _returnQty;
        /// <summary>
        /// In the profit query, a salesperson with no matching commission rows gets 0 here rather
        /// than null.
        /// </summary>
        private decimal? _deductQty;


        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no
        {
            get { return _branchNo; }
            set
            {
                _branchNo = value;
            }
        }
        /// <summary>
        /// 店名
        /// </summary>
        public string branch_name
        {
            get { return _branchName; }
            set
            {
                _branchName = value;
            }
        }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man
        {
            get { return _saleMan; }
            set
            {
                _saleMan = value;
            }
        }
        /// <summary>
        /// The salesperson name comes from t_rm_saleman through a left join, so it is null when the
        /// sale_id has no match there.
        /// </summary>
        public string sale_name
        {
            get { return _saleName; }
            set
            {
                _saleName = value;
            }
        }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty
        {
            get { return _saleQty; }
            set
            {
                _saleQty = value;
            }
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money
        {
            get { return _saleMoney; }
            set
            {
                _saleMoney = value;
            }
        }
        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt
        {
            get{return _dpfmAmt;}
            set
            {
                _dpfmAmt = value;
            }
        }
        /// <summary>
        /// Maps the dpfm_amt1 column, which both queries return as 0 rather than null when no
        /// commission rows match.
        /// </summary>
        public decimal? dpfm_amt1
        {
            get { return _dpfmAmt1; }
            set
            {
                _dpfmAmt1 = value;
            }
        }
        /// <summary>
        /// For the same row, dpfm_amt equals dpfm_amt1 plus dpfm_amt2, because the two shares add
        /// back to the whole: 30 plus 70 gives 100 at rate 0.3.
        /// </summary>
        public decimal? dpfm_amt2
        {
            get { return _dpfmAmt2; }
            set
            {
                _dpfmAmt2 = value;
            }
        }
        /// <summary>
        /// 提成比率
        /// </summary>
        public decimal? rate
        {
            get { return _rate; }
            set
            {
                _rate = value;
            }
        }
        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit_amt
        {
            get { return _profitAmt; }
            set
            {
                _profitAmt = value;
            }
        }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate
        {
            get { return _profitRate; }
            set
            {
                _profitRate = value;
            }
        }
        /// <summary>
        /// 发货数量
        /// </summary>
        public decimal? send_qty
        {
            get { return _sendQty; }
            set
            {
                _sendQty = value;
            }
        }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty
        {
            get { return _returnQty; }
            set
            {
                _returnQty = value;
            }
        }
        /// <summary>
        /// 提成数量
        /// </summary>
        public decimal? deduct_qty
        {
            get { return _deductQty; }
            set
            {
                _deductQty = value;
            }
        }
    }
}
