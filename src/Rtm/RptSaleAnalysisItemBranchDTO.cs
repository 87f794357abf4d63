/*
 * Holds one row of the per-store item sales analysis: store and store class, item identity and
 * classification, six attribute codes, business date, and the sale, return and gift quantities and
 * amounts with their subtotals. It is a plain property bag on top of BaseReportDTO. Every property
 * reads or writes only its own backing field, with no checks, defaults or conversion, so whatever
 * a query or caller assigns is returned unchanged.
 */
using System.Web;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品分析（按门店）
    /// </summary>
    public class RptSaleAnalysisItemBranchDTO : BaseReportDTO
    {
        /// <summary>
        ///门店编号
        /// </summary>		
        private string _branch_no;
        /// <summary>
        /// Kept as a string, so leading zeros in store numbers such as 0001 are preserved. The
        /// report SQL in this module matches stores by prefix and by their first four characters,
        /// which only works on the text form.
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }
        /// <summary>
        ///门店名称
        /// </summary>		
        private string _branch_name;
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }
        /// <summary>
        ///商品编码
        /// </summary>		
        private string _item_no;
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }
        /// <summary>
        ///商品名称
        /// </summary>		
        private string _item_name;
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        /// <summary>
        ///业务日期
        /// </summary>		
        private string _oper_date;
        /// <summary>
        /// Held as text rather than a date, so values compare and sort as strings. The order is
        /// chronological only when every value uses the same fixed-width format.
        /// </summary>
        public string oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }
        /// <summary>
        ///销售数量
        /// </summary>		
        private decimal? _sale_qty;
        /// <summary>
        /// Nullable, so "no value" stays distinct from a real 0. In C#, adding a null decimal? to a
        /// number gives null, so code that totals these must handle null explicitly.
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }
        /// <summary>
        ///销售金额
        /// </summary>		
        private decimal? _sale_amt;
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }
        /// <summary>
        ///退货数量
        /// </summary>		
        private decimal? _ret_qty;
        /// <summary>
        /// Returns are held apart from sales rather than netted into sale_qty. The report SQL in
        /// this module subtracts them when it forms the subtotals.
        /// </summary>
        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }
        /// <summary>
        ///退货金额
        /// </summary>		
        private decimal? _ret_amt;
        public decimal? ret_amt
        {
            get { return _ret_amt; }
            set { _ret_amt = value; }
        }
        /// <summary>
        ///赠送数量
        /// </summary>		
        private decimal? _giv_qty;
        /// <summary>
        /// In this module's report SQL, the quantity subtotal adds the gift quantity, while the
        /// amount subtotal leaves the gift amount out.
        /// </summary>
        public decimal? giv_qty
        {
            get { return _giv_qty; }
            set { _giv_qty = value; }
        }
        /// <summary>
        ///赠送金额
        /// </summary>		
        private decimal? _giv_amt;
        public decimal? giv_amt
        {
            get { return _giv_amt; }
            set { _giv_amt = value; }
        }
        /// <summary>
        ///商品状态编码
        /// </summary>		
        private string _item_subno;
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }
        /// <summary>
        ///商品状态名称
        /// </summary>		
        private string _item_subname;
        public string item_subname
        {
            get { return _item_subname; }
            set { _item_subname = value; }
        }
        /// <summary>
        ///单位编号	
        /// </summary>		
        private string _unit_no;
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }
        /// <summary>
        ///规格编码
        /// </summary>		
        private string _item_size;
        public string item_size
        {
            get { return _item_size; }
            set { _item_size = value; }
        }
        /// <summary>
        ///商品分类编码
        /// </summary>		
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        /// <summary>
        ///商品分类名称
        /// </summary>		
        private string _item_clsname;
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        /// <summary>
        ///属性1编码	
        /// </summary>		
        private string _pro_code1;
        /// <summary>
        /// Only the code is held for each of the six attribute slots. Unlike
        /// item_clsno/item_clsname and branch_clsno/branch_clsname, there is no matching name
        /// property.
        /// </summary>
        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }
        /// <summary>
        ///品牌	
        /// </summary>		
        private string _pro_code2;
        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }
        /// <summary>
        ///属性3编码
        /// </summary>		
        private string _pro_code3;
        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }
        /// <summary>
        ///属性4编码
        /// </summary>		
        private string _pro_code4;
        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }
        /// <summary>
        ///属性5编码	
        /// </summary>		
        private string _pro_code5;
        public string pro_code5
        {
            get { return _pro_code5; }
            set { _pro_code5 = value; }
        }
        /// <summary>
        ///属性6编码	
        /// </summary>		
        private string _pro_code6;
        public string pro_code6
        {
            get { return _pro_code6; }
            set { _pro_code6 = value; }
        }
        /// <summary>
        ///数量小计
        /// </summary>		
        private decimal? _sum_qty;
        /// <summary>
        /// Not computed by this class: the setter stores whatever is assigned. In the shown report
        /// SQL it is sale minus return plus gift, so sale 10, return 2 and gift 1 give 9. It stays
        /// consistent with the other quantities only if the producer computes it that way.
        /// </summary>
        public decimal? sum_qty
        {
            get { return _sum_qty; }
            set { _sum_qty = value; }
        }
        /// <summary>
        ///金额小计
        /// </summary>		
        private decimal? _sum_amt;
        /// <summary>
        /// In the shown report SQL this is sale amount minus return amount, with gifts excluded:
        /// sale 120 and return 20 give 100 whatever giv_amt is.
        /// </summary>
        public decimal? sum_amt
        {
            get { return _sum_amt; }
            set { _sum_amt = value; }
        }
        /// <summary>
        ///门店分类编号
        /// </summary>		
        private string _branch_clsno;
        /// <summary>
        /// Store class code, kept as text like branch_no. The report SQL filters on it by prefix,
        /// treating a missing class as an empty string.
        /// </summary>
        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }
        /// <summary>
        ///门店分类名称
        /// </summary>		
        private string _branch_clsname;
        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }
    }
}
