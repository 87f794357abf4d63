/*
 * Carries one result row of the brand sales report, a store and brand pair with its aggregated
 * quantities and amounts, as plain get/set properties over private fields. Most property names
 * equal the column aliases of the outer query. sale_amt, ret_amt, sum_amt, not_tax_amt and tax_amt
 * also equal grid column fields.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public class RptSaleAnalysisBrandWeixinDTO : BaseReportDTO
    {
        /// <summary>
        /// branch_no and branch_clsno are the two values Query scans for 小计 when dropping rows.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _branch_clsno;
        private string _branch_clsname;
        private string _item_brand;
        private string _item_brandname;
        /// <summary>
        /// Quantities and amounts are nullable, so null (never set) stays distinct from a zero
        /// total.
        /// </summary>
        private decimal? _sale_qty;
        private decimal? _sale_amt;
        private decimal? _ret_qty;
        private decimal? _ret_amt;
        /// <summary>
        /// The brand query selects no giv_qty, giv_amt or source_amt column and sums none of them,
        /// so nothing in this report's SQL fills them; a new instance holds null.
        /// </summary>
        private decimal? _giv_qty;
        private decimal? _giv_amt;
        private decimal? _source_amt;
        /// <summary>
        /// Filled from pre_amt, which the query sums as (source_price - sale_price) * qty over
        /// non-return lines. Source 10, sale 8 and qty 3 give 6.
        /// </summary>
        private decimal? _pre_amt;
        /// <summary>
        /// sale_qty minus ret_qty, so 12 sold and 2 returned give 10.
        /// </summary>
        private decimal? _sum_qty;
        private decimal? _sum_amt;
        /// <summary>
        /// The untaxed amount is sale_money / (1 + sale_tax), negated for returns. A missing tax
        /// rate counts as 0.
        /// </summary>
        private decimal? _not_tax_amt;
        /// <summary>
        /// For each line, not_tax_amt plus tax_amt gives back sale_money, negated for returns. With
        /// only 'A' and 'B' rows the two therefore add up to sum_amt, apart from their separate
        /// 4-place rounding.
        /// </summary>
        private decimal? _tax_amt;
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            // This getter and setter, like the others below, only read and write the backing
            // field, with no checks, so any value, including null, is stored as given.
            get
            {
                return this._branch_no;
            }
            set
            {
                this._branch_no = value;
            }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            get
            {
                return this._branch_name;
            }
            set
            {
                this._branch_name = value;
            }
        }
        /// <summary>
        /// 门店分类编码
        /// </summary>
        public string branch_clsno
        {
            get
            {
                return this._branch_clsno;
            }
            set
            {
                this._branch_clsno = value;
            }
        }
        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname
        {
            get
            {
                return this._branch_clsname;
            }
            set
            {
                this._branch_clsname = value;
            }
        }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand
        {
            get
            {
                return this._item_brand;
            }
            set
            {
                this._item_brand = value;
            }
        }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get
            {
                return this._item_brandname;
            }
            set
            {
                this._item_brandname = value;
            }
        }
        /// <summary>
        /// 品牌销售数量
        /// </summary>
        public decimal? sale_qty
        {
            get
            {
                return this._sale_qty;
            }
            set
            {
                this._sale_qty = value;
            }
        }
        /// <summary>
        /// 品牌销售金额
        /// </summary>
        public decimal? sale_amt
        {
            get
            {
                return this._sale_amt;
            }
            set
            {
                this._sale_amt = value;
            }
        }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty
        {
            get
            {
                return this._ret_qty;
            }
            set
            {
                this._ret_qty = value;
            }
        }
        /// <summary>
        /// 品牌退货金额
        /// </summary>
        public decimal? ret_amt
        {
            get
            {
                return this._ret_amt;
            }
            set
            {
                this._ret_amt = value;
            }
        }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty
        {
            get
            {
                return this._giv_qty;
            }
            set
            {
                this._giv_qty = value;
            }
        }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt
        {
            get
            {
                return this._giv_amt;
            }
            set
            {
                this._giv_amt = value;
            }
        }
        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt
        {
            get
            {
                return this._source_amt;
            }
            set
            {
                this._source_amt = value;
            }
        }
        /// <summary>
        /// 品牌毛利额
        /// </summary>
        public decimal? pre_amt
        {
            get
            {
                return this._pre_amt;
            }
            set
            {
                this._pre_amt = value;
            }
        }
        /// <summary>
        /// 小计数量
        /// </summary>
        public decimal? sum_qty
        {
            get
            {
                return this._sum_qty;
            }
            set
            {
                this._sum_qty = value;
            }
        }
        /// <summary>
        /// 小计金额
        /// </summary>
        public decimal? sum_amt
        {
            get
            {
                // sum_amt is sale_amt minus ret_amt and can be negative, so 50 sold against 80
                // returned gives -30.
                return this._sum_amt;
            }
            set
            {
                this._sum_amt = value;
            }
        }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt
        {
            get
            {
                // Negative when returned money outweighs sold money for the row, since return
                // lines contribute negated untaxed amounts.
                return this._not_tax_amt;
            }
            set
            {
                this._not_tax_amt = value;
            }
        }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt
        {
            get
            {
                // Zero for items whose sale_tax is 0 or missing, since the untaxed part then
                // equals the whole sale money.
                return this._tax_amt;
            }
            set
            {
                this._tax_amt = value;
            }
        }
    }
}
