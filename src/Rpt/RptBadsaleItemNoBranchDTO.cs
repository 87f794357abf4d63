/*
 * Describes one row of the item report whose service is RptBadsaleItemNoBranchAppService; the row
 * has no branch column. Every property is a plain get/set over its own private field. Codes, names
 * and most dates are strings, amounts are decimal?, and build_date alone is a DateTime?. Nothing
 * is computed or validated, so a column left unfilled stays null.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptBadsaleItemNoBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// item_no is also the service's default sort column.
        /// </summary>
        private string _item_no;
        /// <summary>
        /// item_no
        /// </summary>
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        private string _item_name;
        /// <summary>
        /// item_name
        /// </summary>
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }

        /// <summary>
        /// item_subno is a separate string that shares its name with the item_subno condition key.
        /// </summary>
        private string _item_subno;
        /// <summary>
        /// item_subno
        /// </summary>
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }

        /// <summary>
        /// stock_qty, sale_qty, sale_amt and profit_amt are the four columns the service's totals
        /// fragment sums, and their names match the aliases in that fragment.
        /// </summary>
        private decimal? _stock_qty;
        /// <summary>
        /// stock_qty
        /// </summary>
        public decimal? stock_qty
        {
            get { return _stock_qty; }
            set { _stock_qty = value; }
        }

        private decimal? _sale_qty;
        /// <summary>
        /// sale_qty
        /// </summary>
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        private decimal? _profit_amt;
        /// <summary>
        /// profit_amt
        /// </summary>
        public decimal? profit_amt
        {
            get { return _profit_amt; }
            set { _profit_amt = value; }
        }

        private decimal? _sale_amt;
        /// <summary>
        /// sale_amt
        /// </summary>
        public decimal? sale_amt
        {
            get { return _sale_amt; }
            set { _sale_amt = value; }
        }

        /// <summary>
        /// sale_price sits apart from price and stock_price; the three are independent values with
        /// no relation enforced here.
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// sale_price
        /// </summary>
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }

        /// <summary>
        /// last_saledate, last_pmdate and last_dmdate are strings, so their format is whatever the
        /// source supplies.
        /// </summary>
        private string _last_saledate;
        /// <summary>
        /// last_saledate
        /// </summary>
        public string last_saledate
        {
            get { return _last_saledate; }
            set { _last_saledate = value; }
        }

        private string _last_pmdate;
        /// <summary>
        /// last_pmdate
        /// </summary>
        public string last_pmdate
        {
            get { return _last_pmdate; }
            set { _last_pmdate = value; }
        }

        private string _last_dmdate;
        /// <summary>
        /// last_dmdate
        /// </summary>
        public string last_dmdate
        {
            get { return _last_dmdate; }
            set { _last_dmdate = value; }
        }

        private string _item_clsname;
        /// <summary>
        /// item_clsname
        /// </summary>
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        private string _brand_name;
        /// <summary>
        /// brand_name
        /// </summary>
        public string brand_name
        {
            get { return _brand_name; }
            set { _brand_name = value; }
        }

        /// <summary>
        /// sup_flag is a string, not a bool, so its set of values is not constrained here.
        /// </summary>
        private string _sup_flag;
        /// <summary>
        /// sup_flag
        /// </summary>
        public string sup_flag
        {
            get { return _sup_flag; }
            set { _sup_flag = value; }
        }

        /// <summary>
        /// build_date is the one date typed as DateTime?, so unlike the string dates it holds a
        /// parsed value or null.
        /// </summary>
        private DateTime? _build_date;
        /// <summary>
        /// build_date
        /// </summary>
        public DateTime? build_date
        {
            get { return _build_date; }
            set { _build_date = value; }
        }

        /// <summary>
        /// pro_code1 through pro_code6 are six parallel string slots, each set independently.
        /// </summary>
        private string _pro_code1;
        /// <summary>
        /// pro_code1
        /// </summary>
        public string pro_code1
        {
            get { return _pro_code1; }
            set { _pro_code1 = value; }
        }

        private string _pro_code2;
        /// <summary>
        /// pro_code2
        /// </summary>
        public string pro_code2
        {
            get { return _pro_code2; }
            set { _pro_code2 = value; }
        }

        private string _pro_code3;
        /// <summary>
        /// pro_code3
        /// </summary>
        public string pro_code3
        {
            get { return _pro_code3; }
            set { _pro_code3 = value; }
        }

        private string _pro_code4;
        /// <summary>
        /// pro_code4
        /// </summary>
        public string pro_code4
        {
            get { return _pro_code4; }
            set { _pro_code4 = value; }
        }

        private string _pro_code5;
        /// <summary>
        /// pro_code5
        /// </summary>
        public string pro_code5
        {
            get { return _pro_code5; }
            set { _pro_code5 = value; }
        }

        private string _pro_code6;
        /// <summary>
        /// pro_code6
        /// </summary>
        public string pro_code6
        {
            get { return _pro_code6; }
            set { _pro_code6 = value; }
        }

        /// <summary>
        /// supcust_no shares its name with the service's exact-match supcust_no condition key,
        /// while main_sup is kept as a separate string.
        /// </summary>
        private string _supcust_no;
        /// <summary>
        /// supcust_no
        /// </summary>
        public string supcust_no
        {
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }

        private string _main_sup;
        /// <summary>
        /// main_sup
        /// </summary>
        public string main_sup
        {
            get { return _main_sup; }
            set { _main_sup = value; }
        }

        private decimal? _price;
        /// <summary>
        /// price
        /// </summary>
        public decimal? price
        {
            get { return _price; }
            set { _price = value; }
        }

        private decimal? _stock_price;
        /// <summary>
        /// stock_price
        /// </summary>
        public decimal? stock_price
        {
            get { return _stock_price; }
            set { _stock_price = value; }
        }

        private string _item_clsno;
        /// <summary>
        /// item_clsno
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        /// <summary>
        /// avg_cost, like the other prices, is nullable, so a missing cost is null rather than
        /// zero.
        /// </summary>
        private decimal? _avg_cost;
        /// <summary>
        /// avg_cost
        /// </summary>
        public decimal? avg_cost
        {
            get { return _avg_cost; }
            set { _avg_cost = value; }
        }
    }
}
