/*
 * Holds one line of the detail report. Most properties share a name with a column of
 * MCRptQueryByDetailAppService's query. Every setter stores the value only when it differs from
 * the current one, which has the same effect as a plain assignment because nothing else happens in
 * the setter. The nullable decimals and DateTimes accept NULL from the query, for example a line
 * with no stored value.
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
    public class MCRptQueryByDetailDTO : BaseReportDTO
    {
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

        #region 单号
        /// <summary>
        /// Trailing spaces are removed by RTRIM in the query. Several rows share one sheet_no, one
        /// per detail line.
        /// </summary>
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

        #region 分类码
        /// <summary>
        /// This is the class of the combined item, because the query joins item info on
        /// comb_item_no; it is not the class of item_no.
        /// </summary>
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set
            {
                if (_item_clsno != value)
                {
                    _item_clsno = value;
                }
            }
        }
        #endregion

        #region 分类名称
        private string _item_clsname;
        public string item_clsname
        {
            get { return _item_clsname; }
            set
            {
                if (_item_clsname != value)
                {
                    _item_clsname = value;
                }
            }
        }
        #endregion

        #region 组合商品数量
        /// <summary>
        /// Repeats the master's combined quantity on every line of a sheet, so adding it across
        /// rows overcounts. The report total uses only the line with sheet_line 1.
        /// </summary>
        private decimal? _com_item_qty;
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

        #region 商品数量
        /// <summary>
        /// Quantity on this detail line; the report total adds it across all lines.
        /// </summary>
        private decimal? _real_qty;
        public decimal? real_qty
        {
            get { return _real_qty; }
            set
            {
                if (_real_qty != value)
                {
                    _real_qty = value;
                }
            }
        }
        #endregion

        #region 商品编码
        /// <summary>
        /// The detail line's own item, trimmed; item_name is looked up from this code.
        /// </summary>
        private string _item_no;
        public string item_no
        {
            get { return _item_no; }
            set
            {
                if (_item_no != value)
                {
                    _item_no = value;
                }
            }
        }
        #endregion

        #region 商品名称
        private string _item_name;
        public string item_name
        {
            get { return _item_name; }
            set
            {
                if (_item_name != value)
                {
                    _item_name = value;
                }
            }
        }
        #endregion

        #region 制单日期
        private DateTime? _oper_date;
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

        #region 零售价
        /// <summary>
        /// Unit price of the line. sub_amt falls back to valid_price × real_qty when the stored
        /// amount is 0.
        /// </summary>
        private decimal? _valid_price;
        public decimal? valid_price
        {
            get { return _valid_price; }
            set
            {
                if (_valid_price != value)
                {
                    _valid_price = value;
                }
            }
        }
        #endregion

        #region 销售额
        /// <summary>
        /// The stored line amount, or for a stored 0 the product of quantity and price: 2 × 7.5
        /// gives 15.
        /// </summary>
        private decimal? _sub_amt;
        public decimal? sub_amt
        {
            get { return _sub_amt; }
            set
            {
                if (_sub_amt != value)
                {
                    _sub_amt = value;
                }
            }
        }
        #endregion

        #region 税金
        /// <summary>
        /// Copied as stored from the detail row. The class report uses the same column as a factor
        /// in tax / (1 + tax).
        /// </summary>
        private decimal? _tax;
        public decimal? tax
        {
            get { return _tax; }
            set
            {
                if (_tax != value)
                {
                    _tax = value;
                }
            }
        }
        #endregion

        #region 收银员
        /// <summary>
        /// Operator id from the master's confirm_man; the detail query returns the id, not a name.
        /// </summary>
        private string _confirm_man;
        public string confirm_man
        {
            get { return _confirm_man; }
            set
            {
                if (_confirm_man != value)
                {
                    _confirm_man = value;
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

        #region 汇总状态
        private string _approve_flag;
        public string approve_flag
        {
            get { return _approve_flag; }
            set
            {
                if (_approve_flag != value)
                {
                    _approve_flag = value;
                }
            }
        }
        #endregion

        #region 记账汇总状态
        /// <summary>
        /// Read-only. Any value other than '1', including null or empty, gives the not-approved
        /// text.
        /// </summary>
        public string approve_text
        {
            get
            {
                if (!String.IsNullOrEmpty(approve_flag) && approve_flag == "1")
                {
                    return "已审批";
                }
                else
                {
                    return "未审批";
                }
            }
        }
        #endregion

        #region 平均成本
        private decimal? _avg_cost;
        public decimal? avg_cost
        {
            get { return _avg_cost; }
            set
            {
                if (_avg_cost != value)
                {
                    _avg_cost = value;
                }
            }
        }
        #endregion
    }
}
