/*
 * Holds one row of the per-sheet combined-item report, with property names that match aliases in
 * MCRptQueryByOperAppService's query. It declares properties for only part of the query's columns:
 * voucher_no, sheet_qty and confirm_name, for example, have none. Setters store a value only when
 * it differs, which behaves like plain assignment. Nullable decimals and dates allow for NULL
 * columns.
 */
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByOperDTO : BaseReportDTO
    {
        #region 制单人
        private string _order_man;
        /// <summary>
        /// Operator code of the sheet maker. The operator filter and the default sort both use it,
        /// and it can be null.
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set
            {
                if (_order_man != value)
                {
                    _order_man = value;
                }
            }
        }
        #endregion

        #region 制单人名称
        private string _order_name;
        /// <summary>
        /// Name found by a TOP 1 lookup on order_man; null when the maker has no operator row.
        /// </summary>
        public string order_name
        {
            get { return _order_name; }
            set
            {
                if (_order_name != value)
                {
                    _order_name = value;
                }
            }
        }
        #endregion

        #region 门店编码
        private string _branch_no;
        public string branch_no
        {
            get { return _branch_no; }
            set
            {
                if (_branch_no != value)
                {
                    _branch_no = value;
                }
            }
        }
        #endregion

        #region 门店名称
        private string _branch_name;
        /// <summary>
        /// TOP 1 lookup on branch_no in the branch table.
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set
            {
                if (_branch_name != value)
                {
                    _branch_name = value;
                }
            }
        }
        #endregion

        #region 组合商品编码
        private string _comb_item_no;
        public string comb_item_no
        {
            get { return _comb_item_no; }
            set
            {
                if (_comb_item_no != value)
                {
                    _comb_item_no = value;
                }
            }
        }
        #endregion

        #region 组合商品名称
        private string _comb_item_name;
        public string comb_item_name
        {
            get { return _comb_item_name; }
            set
            {
                if (_comb_item_name != value)
                {
                    _comb_item_name = value;
                }
            }
        }
        #endregion

        #region 组合商品数量
        private decimal? _com_item_qty;
        /// <summary>
        /// Combined-item quantity read directly from the sheet master.
        /// </summary>
        public decimal? com_item_qty
        {
            get { return _com_item_qty; }
            set
            {
                if (_com_item_qty != value)
                {
                    _com_item_qty = value;
                }
            }
        }
        #endregion

        #region 销售额
        private decimal? _sheet_amt;
        /// <summary>
        /// Read from the master's sheet_amt and added into the report totals.
        /// </summary>
        public decimal? sheet_amt
        {
            get { return _sheet_amt; }
            set
            {
                if (_sheet_amt != value)
                {
                    _sheet_amt = value;
                }
            }
        }
        #endregion

        #region 零售价
        private decimal? _sale_price;
        /// <summary>
        /// The combined item's current sale price from the item table, not a value kept on the
        /// sheet, so it reflects the item record when the query runs.
        /// </summary>
        public decimal? sale_price
        {
            get { return _sale_price; }
            set
            {
                if (_sale_price != value)
                {
                    _sale_price = value;
                }
            }
        }
        #endregion

        #region 单号
        private string _sheet_no;
        public string sheet_no
        {
            get { return _sheet_no; }
            set
            {
                if (_sheet_no != value)
                {
                    _sheet_no = value;
                }
            }
        }
        #endregion

        #region 制单日期
        private DateTime? _oper_date;
        /// <summary>
        /// The column the date range filters on; the end bound reaches 23:59:59 of the last day.
        /// </summary>
        public DateTime? oper_date
        {
            get { return _oper_date; }
            set
            {
                if (_oper_date != value)
                {
                    _oper_date = value;
                }
            }
        }
        #endregion

        #region 营业日期
        private DateTime? _work_date;
        /// <summary>
        /// The date range does not apply to this column; it filters oper_date only.
        /// </summary>
        public DateTime? work_date
        {
            get { return _work_date; }
            set
            {
                if (_work_date != value)
                {
                    _work_date = value;
                }
            }
        }
        #endregion

        #region 备注
        private string _memo;
        public string memo
        {
            get { return _memo; }
            set
            {
                if (_memo != value)
                {
                    _memo = value;
                }
            }
        }
        #endregion
    }
}
