/*
 * Holds one row of a sales profit report as get/set properties on top of BaseReportDTO. The row
 * carries branch and branch-class codes and names, item identity and classification, the supplier,
 * the sale way, and nullable decimal quantities, amounts, prices and rates. Each property only
 * stores and returns its backing field, so nothing here computes, checks or defaults a value, and
 * whatever code fills an instance must supply figures that agree with each other. The numeric
 * members are decimal?, so a value that is absent from a source row stays null instead of becoming
 * zero.
 */
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 销售利润统计WItemDTO
    /// </summary>
    public class RptProfitAnalysisWItemDTO : BaseReportDTO
    {
        /// <summary>
        /// String members have no initial value, so any one left unset reads back as null, and code
        /// that joins or displays them has to allow for that.
        /// </summary>
        private string _branch_clsno;
 
        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }

        private string _branch_clsname;
 
        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }

        private string _branch_no;
 
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        private string _branch_name;
 
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// The item number, unit, size, name and sub number are separate strings that nothing here
        /// ties together, so they can disagree if they are filled from different sources.
        /// </summary>
        private string _item_no;
 
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        private string _unit_no;
 
        public string unit_no
        {
            get { return _unit_no; }
            set { _unit_no = value; }
        }

        private string _item_size;
 
        public string item_size
        {
            get { return _item_size; }
            set { _item_size = value; }
        }

        private string _item_name;
 
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }

        private string _item_subno;
 
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }

        /// <summary>
        /// Stored as a string rather than a bool or enum, so any text value is accepted as it is.
        /// </summary>
        private string _item_sup_flag;
 
        public string item_sup_flag
        {
            get { return _item_sup_flag; }
            set { _item_sup_flag = value; }
        }

        private string _item_clsno;
 
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        private string _item_clsname;
 
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        private string _item_brand;
 
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        private string _item_brandname;
 
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }

        private string _supcust_no;
 
        public string supcust_no
        {
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }

        private string _supcust_name;
 
        public string supcust_name
        {
            get { return _supcust_name; }
            set { _supcust_name = value; }
        }

        private string _sale_way;
 
        public string sale_way
        {
            get { return _sale_way; }
            set { _sale_way = value; }
        }

        /// <summary>
        /// From here on the figures are decimal?. In C#, adding or subtracting a null gives null,
        /// so a total over many rows needs GetValueOrDefault or a null check, or the whole total
        /// comes out null.
        /// </summary>
        private decimal? _so_qty;
 
        public decimal? so_qty
        {
            get { return _so_qty; }
            set { _so_qty = value; }
        }

        private decimal? _so_amt;
 
        public decimal? so_amt
        {
            get { return _so_amt; }
            set { _so_amt = value; }
        }

        private decimal? _avg_cost_amt;
 
        public decimal? avg_cost_amt
        {
            get { return _avg_cost_amt; }
            set { _avg_cost_amt = value; }
        }

        private decimal? _avg_profit_amt;
 
        public decimal? avg_profit_amt
        {
            get { return _avg_profit_amt; }
            set { _avg_profit_amt = value; }
        }

        private decimal? _not_cost_amt;
 
        public decimal? not_cost_amt
        {
            get { return _not_cost_amt; }
            set { _not_cost_amt = value; }
        }

        /// <summary>
        /// profit_rate is stored as given, not computed from avg_profit_amt and so_amt, so changing
        /// either of those does not update it.
        /// </summary>
        private decimal? _profit_rate;
 
        public decimal? profit_rate
        {
            get { return _profit_rate; }
            set { _profit_rate = value; }
        }

        /// <summary>
        /// The six pro_code strings are independent slots with no shared logic. A seventh would
        /// need another field and property pair written in the same pattern.
        /// </summary>
        private string _pro_code1;
 
        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }

        private string _pro_code2;
 
        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }

        private string _pro_code3;
 
        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }

        private string _pro_code4;
 
        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }

        private string _pro_code5;
 
        public string pro_code5
        {
            get { return _pro_code5; }
            set { _pro_code5 = value; }
        }

        private string _pro_code6;
 
        public string pro_code6
        {
            get { return _pro_code6; }
            set { _pro_code6 = value; }
        }

        /// <summary>
        /// stock_qty is a plain stored value with no link to so_qty or send_qty.
        /// </summary>
        private decimal? _stock_qty;
 
        public decimal? stock_qty
        {
            get { return _stock_qty; }
            set { _stock_qty = value; }
        }

        private decimal? _not_tax_amt;
 
        public decimal? not_tax_amt
        {
            get { return _not_tax_amt; }
            set { _not_tax_amt = value; }
        }

        private decimal? _source_price;
 
        public decimal? source_price
        {
            get { return _source_price; }
            set { _source_price = value; }
        }

        private decimal? _source_amt;
 
        public decimal? source_amt
        {
            get { return _source_amt; }
            set { _source_amt = value; }
        }

        /// <summary>
        /// The not-sent amount and quantity, like send_qty and send_amt, are separate stored
        /// figures. The class keeps no rule that the sent part plus the not-sent part equals so_qty
        /// or so_amt.
        /// </summary>
        private decimal? _so_notsend_amt;
 
        public decimal? so_notsend_amt
        {
            get { return _so_notsend_amt; }
            set { _so_notsend_amt = value; }
        }

        private decimal? _send_qty;
 
        public decimal? send_qty
        {
            get { return _send_qty; }
            set { _send_qty = value; }
        }

        private decimal? _send_amt;
 
        public decimal? send_amt
        {
            get { return _send_amt; }
            set { _send_amt = value; }
        }

        /// <summary>
        /// avg_sale_price and avg_cost_price are set as values rather than divided out of the
        /// amount and quantity fields, so a zero quantity cannot cause a division error here.
        /// </summary>
        private decimal? _avg_sale_price;
 
        public decimal? avg_sale_price
        {
            get { return _avg_sale_price; }
            set { _avg_sale_price = value; }
        }

        private decimal? _avg_cost_price;
 
        public decimal? avg_cost_price
        {
            get { return _avg_cost_price; }
            set { _avg_cost_price = value; }
        }

        private decimal? _avg_notsend_profit_amt;
 
        public decimal? avg_notsend_profit_amt
        {
            get { return _avg_notsend_profit_amt; }
            set { _avg_notsend_profit_amt = value; }
        }

        private decimal? _so_notsend_qty;
 
        public decimal? so_notsend_qty
        {
            get { return _so_notsend_qty; }
            set { _so_notsend_qty = value; }
        }

        /// <summary>
        /// notsend_profit_rate is stored apart from avg_notsend_profit_amt and so_notsend_amt, in
        /// the same way that profit_rate is stored apart from its inputs.
        /// </summary>
        private decimal? _notsend_profit_rate;
 
        public decimal? notsend_profit_rate
        {
            get { return _notsend_profit_rate; }
            set { _notsend_profit_rate = value; }
        }
    }
}
