/*
 * Holds one row of the overstock report built by MRptOverStockAppService as plain get/set
 * properties over private fields, with no logic. Property names follow the query's column aliases
 * so values can be matched by name. Quantities and amounts are nullable decimals, and
 * overItemCount carries the COUNT(1) from the summary select list.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Phone
{
    [Serializable()]
    public class MRptOverStockDTO : BasePhoneReportDTO
    {
        string _item_no;
        string _item_name;
        string _unit_no;
        string _branch_no;
        string _branch_name;
        /// <summary>
        /// Total stock for the item across every branch that shares the same first four characters
        /// of branch_no, taken from the g subquery.
        /// </summary>
        Nullable<decimal> _stock_qty;
        Nullable<decimal> _stock_amt;
        Nullable<decimal> _sale_qty;
        /// <summary>
        /// From e.sale_amt: so_amt plus pos_amt minus pos_ret_amt on the latest date, with each
        /// NULL counted as 0.
        /// </summary>
        Nullable<decimal> _sale_amt;
        /// <summary>
        /// An int? because it receives COUNT(1) AS overItemCount from GetSumSqlString. The main
        /// select list has no column of this name.
        /// </summary>
        Nullable<int> _overItemCount;

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get
            {
                return _item_no;
            }
            set
            {
                _item_no = value;
            }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get
            {
                return _item_name;
            }
            set
            {
                _item_name = value;
            }
        }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string unit_no
        {
            get
            {
                return _unit_no;
            }
            set
            {
                _unit_no = value;
            }
        }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no
        {
            get
            {
                return _branch_no;
            }
            set
            {
                _branch_no = value;
            }
        }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name
        {
            get
            {
                return _branch_name;
            }
            set
            {
                _branch_name = value;
            }
        }
        /// <summary>
        /// 库存数量
        /// </summary>
        public Nullable<decimal> stock_qty
        {
            get
            {
                return _stock_qty;
            }
            set
            {
                _stock_qty = value;
            }
        }
        /// <summary>
        /// 库存金额
        /// </summary>
        public Nullable<decimal> stock_amt
        {
            get
            {
                return _stock_amt;
            }
            set
            {
                _stock_amt = value;
            }
        }
        /// <summary>
        /// 销售数量
        /// </summary>
        public Nullable<decimal> sale_qty
        {
            get
            {
                return _sale_qty;
            }
            set
            {
                _sale_qty = value;
            }
        }
        /// <summary>
        /// 销售金额
        /// </summary>
        public Nullable<decimal> sale_amt
        {
            get
            {
                return _sale_amt;
            }
            set
            {
                _sale_amt = value;
            }
        }

        /// <summary>
        /// 超库存品项数量
        /// </summary>
        public Nullable<int> overItemCount
        {
            get
            {
                return _overItemCount;
            }
            set
            {
                _overItemCount = value;
            }
        }
    }
}
