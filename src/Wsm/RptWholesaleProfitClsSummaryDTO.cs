/*
 * Row type for the class-level wholesale profit report. Its property names match the column
 * aliases of the report query, so query rows can fill it by name. The amounts are nullable
 * decimals, so a row can carry empty amounts. profit_per is a string because the export handlers
 * store a formatted percentage in it.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利分析表(按类别)
    /// </summary>
    public class RptWholesaleProfitClsSummaryDTO : BaseReportDTO
    {
        private string _branch_no;
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string branch_no
        {
            get
            {
                return this._branch_no;
            }
            set
            {
                this._branch_no = value;
            }
        }

        private string _branch_name;

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name
        {
            get
            {
                return this._branch_name;
            }
            set
            {
                this._branch_name = value;
            }
        }
        private string _item_clsno;
        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno
        {
            get
            {
                return this._item_clsno;
            }
            set
            {
                this._item_clsno = value;
            }
        }

        private string _item_clsname;

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname
        {
            get
            {
                return this._item_clsname;
            }
            set
            {
                this._item_clsname = value;
            }
        }
        /// <summary>
        /// Net quantity, with SO lines positive and RI lines negative, including send_qty and
        /// scaled to combination units.
        /// </summary>
        private Decimal? _real_qty;
        /// <summary>
        /// 销售数量
        /// </summary>
        public Decimal? real_qty
        {
            get
            {
                return this._real_qty;
            }
            set
            {
                this._real_qty = value;
            }
        }
        /// <summary>
        /// Net sales amount; falls back to quantity times valid price when a line's sub_amt is 0.
        /// </summary>
        private Decimal? _sub_amt;
        /// <summary>
        /// 金额
        /// </summary>
        public Decimal? sub_amt
        {
            get
            {
                return this._sub_amt;
            }
            set
            {
                this._sub_amt = value;
            }
        }

        /// <summary>
        /// Net quantity times the day's cost price, with a missing cost counted as 0.
        /// </summary>
        private Decimal? _avg_cost_amt;


        /// <summary>
        /// 成本金额
        /// </summary>
        public Decimal? avg_cost_amt
        {
            get
            {
                return this._avg_cost_amt;
            }
            set
            {
                this._avg_cost_amt = value;
            }
        }

        /// <summary>
        /// Sales amount minus cost amount.
        /// </summary>
        private Decimal? _profit_amt;

        /// <summary>
        /// 毛利
        /// </summary>
        public Decimal? profit_amt
        {
            get
            {
                return this._profit_amt;
            }
            set
            {
                this._profit_amt = value;
            }
        }

        /// <summary>
        /// Holds the query's fixed "0.00%" text until the export handlers replace it with
        /// profit_amt / sub_amt formatted as a percentage.
        /// </summary>
        private string _profit_per;
        /// <summary>
        /// 毛利比
        /// </summary>
        public string profit_per
        {
            get
            {
                return this._profit_per;
            }
            set
            {
                this._profit_per = value;
            }
        }
    }

}
