/*
 * Holds one row of a salesman commission summary grouped by branch, salesman and item brand. Each
 * value sits in a private field behind a plain get/set property. The lowercase property names
 * match column aliases such as sale_man, dpfm_amt, deduct_amt and break_amt that the category
 * report query beside it writes, with item_brand and item_brandname where that query has
 * item_clsno and item_clsname. The class builds on BaseReportDTO.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Identity values are strings and every measure is a nullable decimal, so a measure that was
    /// never set reads as null rather than 0.
    /// </summary>
    public class RptSaleManPercentageBrandSumDTO : BaseReportDTO
    {
        private String _branch_no;
        private String _branch_name;
        private String _sale_man;
        private String _sale_name;
        private String _item_brand;
        private String _item_brandname;
        /// <summary>
        /// No field has an initializer, so each stays null until its property is set.
        /// </summary>
        private Decimal? _sale_qty;
        private Decimal? _sale_money;
        private Decimal? _dpfm_amt;
        private Decimal? _rate;
        private Decimal? _profit_amt;
        private Decimal? _profit_rate;
        private Decimal? _send_qty;
        private Decimal? _return_qty;
        private Decimal? _deduct_qty;
        private Decimal? _cost_price;
        private Decimal? _pos_dct_amt;
        private Decimal? _deduct_amt;
        private Decimal? _break_amt;



        /// <summary>
        /// Each property only reads and writes its backing field, with no conversion or validation.
        /// </summary>
        public string branch_no { get => _branch_no; set => _branch_no = value; }

        public string branch_name { get => _branch_name; set => _branch_name = value; }
        public string sale_man { get => _sale_man; set => _sale_man = value; }
        public string sale_name { get => _sale_name; set => _sale_name = value; }
        public string item_brand { get => _item_brand; set => _item_brand = value; }
        public string item_brandname { get => _item_brandname; set => _item_brandname = value; }
        public decimal? sale_qty { get => _sale_qty; set => _sale_qty = value; }
        public decimal? sale_money { get => _sale_money; set => _sale_money = value; }
        public decimal? dpfm_amt { get => _dpfm_amt; set => _dpfm_amt = value; }
        public decimal? rate { get => _rate; set => _rate = value; }
        public decimal? profit_amt { get => _profit_amt; set => _profit_amt = value; }
        public decimal? profit_rate { get => _profit_rate; set => _profit_rate = value; }
        public decimal? send_qty { get => _send_qty; set => _send_qty = value; }
        public decimal? return_qty { get => _return_qty; set => _return_qty = value; }
        public decimal? deduct_qty { get => _deduct_qty; set => _deduct_qty = value; }
        public decimal? cost_price { get => _cost_price; set => _cost_price = value; }
        public decimal? pos_dct_amt { get => _pos_dct_amt; set => _pos_dct_amt = value; }
        public decimal? deduct_amt { get => _deduct_amt; set => _deduct_amt = value; }
        public decimal? break_amt { get => _break_amt; set => _break_amt = value; }
    }
}
