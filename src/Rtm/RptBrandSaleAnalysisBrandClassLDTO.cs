/*
 * Row type for the brand report grouped by the two-character item class, with each property backed
 * by an explicit private field. Values are set by name from the query's columns, so a property
 * renamed here must also be renamed in the query alias and in the totals lists. The amount and
 * quantity properties are nullable decimals, although the query never returns null in them because
 * each inner sum is wrapped in isnull.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBrandSaleAnalysisBrandClassLDTO : BaseReportDTO
    {
        private string _item_brand;
        /// <summary>
        /// 货品品牌编号
        /// </summary>
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        private string _item_brandname;
        /// <summary>
        /// 货品品牌名称
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }

        /// <summary>
        /// In this report, holds the class whose number equals the first two characters of the
        /// item's class number, for example '01' for items in '0103'.
        /// </summary>
        private string _item_clsno;
        /// <summary>
        /// 货号类别编号
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        /// <summary>
        /// Null when no class has the two-character number taken from the item.
        /// </summary>
        private string _item_clsname;
        /// <summary>
        /// 货号类别名称
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        private decimal? _sale_qty;
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        private decimal? _sale_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        private decimal? _ret_qty;
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }

        private decimal? _ret_amt;
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt
        {
            get { return _ret_amt; }
            set { _ret_amt = value; }
        }

        private decimal? _giv_qty;
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty
        {
            get { return _giv_qty; }
            set { _giv_qty = value; }
        }

        private decimal? _giv_amt;
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt
        {
            get { return _giv_amt; }
            set { _giv_amt = value; }
        }

        /// <summary>
        /// Filled from pre_amt, which the query sums from t_rm_daysum.dct_amount.
        /// </summary>
        private decimal? _pre_amt;
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt
        {
            get { return _pre_amt; }
            set { _pre_amt = value; }
        }

        /// <summary>
        /// Derived per row as sale_qty − ret_qty + giv_qty, for example 10 − 2 + 1 = 9.
        /// </summary>
        private decimal? _sum_qty;
        /// <summary>
        /// 合计数量
        /// </summary>
        public decimal? sum_qty
        {
            get { return _sum_qty; }
            set { _sum_qty = value; }
        }

        /// <summary>
        /// Derived per row as sale_amt − ret_amt. Gift and discount amounts do not enter it, so 100
        /// and 20 give 80 whatever giv_amt or pre_amt hold.
        /// </summary>
        private decimal? _sum_amt;
        /// <summary>
        /// 合计金额
        /// </summary>
        public decimal? sum_amt
        {
            get { return _sum_amt; }
            set { _sum_amt = value; }
        }
    }
}
