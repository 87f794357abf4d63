/*
 * Holds one row of a brand-by-class sales report: four strings identify the brand and the item
 * class, and nine nullable decimals carry the quantity and amount totals. Each property is a plain
 * get and set over its own backing field, with no checks or derived values. Its property names and
 * types match RptBrandSaleAnalysisBrandClassSDTO one for one, and they also match the column
 * aliases selected by RptBrandSaleAnalysisBrandClassSAppService.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 统计分析-品牌销售分析-品牌日销售的dto类
    /// </summary>
    public class RptBrandSaleAnalysisBrandClassMDTO : BaseReportDTO
    {
        /// <summary>
        /// Brand key, stored as given; null stays null.
        /// </summary>
        private string _item_brand;
        /// <summary>
        /// 品牌id
        /// </summary>
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }
        private string _item_brandname;
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }
        /// <summary>
        /// Class number, stored exactly as set; nothing here trims or limits its length.
        /// </summary>
        private string _item_clsno;
        /// <summary>
        /// 分类
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        private string _item_clsname;
        /// <summary>
        /// 分类名称
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        /// <summary>
        /// Nullable, so a missing value stays null rather than 0; anyone summing these must treat
        /// null on their own.
        /// </summary>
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
        /// Discount total. It is kept apart from the net figures and is not subtracted anywhere in
        /// this class.
        /// </summary>
        private decimal? _pre_amt;
        /// <summary>
        /// 优惠
        /// </summary>
        public decimal? pre_amt
        {
            get { return _pre_amt; }
            set { _pre_amt = value; }
        }
        /// <summary>
        /// Stored, not computed: the setter does not check it against sale_qty, ret_qty and
        /// giv_qty, so the net quantity is only as right as the value assigned.
        /// </summary>
        private decimal? _sum_qty;
        /// <summary>
        /// 净销售数量
        /// </summary>
        public decimal? sum_qty
        {
            get { return _sum_qty; }
            set { _sum_qty = value; }
        }
        /// <summary>
        /// Also stored as given, with no link to sale_amt or ret_amt inside this class.
        /// </summary>
        private decimal? _sum_amt;
        /// <summary>
        /// 净销售金额
        /// </summary>
        public decimal? sum_amt
        {
            get { return _sum_amt; }
            set { _sum_amt = value; }
        }
    }
}
