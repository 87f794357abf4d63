/*
 * Holds one row of the by-item combined-sheet report, and each property name matches a column
 * alias in MCRptQueryByItemAppService's query. Each setter stores the value only when it differs
 * from the current one; since nothing else happens, it acts like a plain assignment.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class MCRptQueryByItemDTO : BaseReportDTO
    {
        #region 商品编码
        private string _item_no;
        /// <summary>
        /// The query joins on comb_item_no, so this holds the combined item code, the same value as
        /// comb_item_no.
        /// </summary>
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

        #region 商品笔码
        private string _item_subno;
        public string item_subno
        {
            get { return _item_subno; }
            set
            {
                if (_item_subno != value)
                {
                    _item_subno = value;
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

        #region 分类编码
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
        /// <summary>
        /// Filled by a TOP 1 lookup on the class code, so it stays null when no class row matches.
        /// </summary>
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

        #region 商品数量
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

        #region 商品零售额
        /// <summary>
        /// Sum of valid_price × real_qty over the sheet's detail lines at this tax rate; tax_money
        /// is taken out of this amount.
        /// </summary>
        private decimal? _mrin_money;
        public decimal? mrin_money
        {
            get { return _mrin_money; }
            set
            {
                if (_mrin_money != value)
                {
                    _mrin_money = value;
                }
            }
        }
        #endregion

        #region 商品税率
        /// <summary>
        /// Tax rate as a fraction, e.g. 0.13. It is a grouping key, so a sheet with two rates
        /// yields two rows.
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

        #region 商品税金
        /// <summary>
        /// The tax part of mrin_money: amount × tax / (1 + tax), e.g. 20 × 0.13 / 1.13 ≈ 2.30.
        /// </summary>
        private decimal? _tax_money;
        public decimal? tax_money
        {
            get { return _tax_money; }
            set
            {
                if (_tax_money != value)
                {
                    _tax_money = value;
                }
            }
        }
        #endregion

        #region 组合商品数量
        /// <summary>
        /// The sheet master's quantity, counted once per row through SUM(DISTINCT).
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

        #region 组品单品编码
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

        #region 组品单品名称
        /// <summary>
        /// Looked up in the item table by comb_item_no.
        /// </summary>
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
    }
}
