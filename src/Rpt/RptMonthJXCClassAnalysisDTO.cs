/*
 * Carries one row of a monthly report broken down by branch and goods class: codes and names as
 * strings, and opening, received, wholesale, POS, transfer, other, month-end write-off and
 * cost-adjustment quantities and amounts as nullable decimals. Every property is a plain get/set
 * over its own private field, with no checks and no derived values, so whatever the caller assigns
 * is returned unchanged. RptMonthJXCClassAnalysisGridColumnCtrl uses these property names as the
 * field strings of its grid column settings, such as so_amt, avg_cost_amt and kb_sale_amt, so a
 * rename here has to be matched in those strings.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Inherits BaseReportDTO and implements IKBDTO, and adds only the fields below without
    /// overriding anything.
    /// </summary>
    public class RptMonthJXCClassAnalysisDTO: BaseReportDTO, IKBDTO
    {
			/// <summary>
			/// Leaves every field at its default, so a new instance has all strings and all
			/// nullable amounts set to null, not empty or zero, until they are assigned.
			/// </summary>
			public RptMonthJXCClassAnalysisDTO()
			{
			}



        #region ===属性字段定义===

        /// <summary>
        /// Branch code and name, then goods-class code and name, identify the row; none of them is
        /// validated or trimmed here.
        /// </summary>
        private string m_branch_no;
        /// <summary>
        ///门店编码
        /// </summary>
        public string branch_no
        {
            get { return m_branch_no; }
            set { m_branch_no = value; }
        }

        private string m_branch_name;
        /// <summary>
        ///门店名称
        /// </summary>
        public string branch_name
        {
            get { return m_branch_name; }
            set { m_branch_name = value; }
        }

        private string m_item_clsno;
        /// <summary>
        ///商品分类编码
        /// </summary>
        public string item_clsno
        {
            get { return m_item_clsno; }
            set { m_item_clsno = value; }
        }

        private string m_item_clsname;
        /// <summary>
        ///商品分类
        /// </summary>
        public string item_clsname
        {
            get { return m_item_clsname; }
            set { m_item_clsname = value; }
        }

        /// <summary>
        /// Quantities and amounts are nullable, so an unset value is null rather than 0, and any
        /// sum or format over them has to treat null separately from an explicit 0.
        /// </summary>
        private decimal? m_init_qty;
        /// <summary>
        ///期初数量
        /// </summary>
        public decimal? init_qty
        {
            get { return m_init_qty; }
            set { m_init_qty = value; }
        }

        private decimal? m_init_amt;
        /// <summary>
        ///期初成本金额
        /// </summary>
        public decimal? init_amt
        {
            get { return m_init_amt; }
            set { m_init_amt = value; }
        }

        /// <summary>
        /// Tax-exclusive counterpart to init_amt; the two are set independently and nothing here
        /// keeps them consistent.
        /// </summary>
        private decimal? m_init_amt2;
        /// <summary>
        ///期初成本金额(不含税)
        /// </summary>
        public decimal? init_amt2
        {
            get { return m_init_amt2; }
            set { m_init_amt2 = value; }
        }

        private decimal? m_pi_qty;
        /// <summary>
        ///采购收货数量
        /// </summary>
        public decimal? pi_qty
        {
            get { return m_pi_qty; }
            set { m_pi_qty = value; }
        }

        private decimal? m_pi_amt;
        /// <summary>
        ///采购收货成本金额
        /// </summary>
        public decimal? pi_amt
        {
            get { return m_pi_amt; }
            set { m_pi_amt = value; }
        }

        private decimal? m_so_qty;
        /// <summary>
        ///批发数量
        /// </summary>
        public decimal? so_qty
        {
            get { return m_so_qty; }
            set { m_so_qty = value; }
        }

        private decimal? m_so_amt;
        /// <summary>
        ///批发成本金额
        /// </summary>
        public decimal? so_amt
        {
            get { return m_so_amt; }
            set { m_so_amt = value; }
        }

        private decimal? m_pos_qty;
        /// <summary>
        ///零售数量(pos)
        /// </summary>
        public decimal? pos_qty
        {
            get { return m_pos_qty; }
            set { m_pos_qty = value; }
        }

        private decimal? m_pos_amt;
        /// <summary>
        ///零售成本(pos)
        /// </summary>
        public decimal? pos_amt
        {
            get { return m_pos_amt; }
            set { m_pos_amt = value; }
        }

        /// <summary>
        /// The column ctrl binds this to its sales-cost column and adds that column only for
        /// operators with the 销售成本 or 批发 price right.
        /// </summary>
        private decimal? m_avg_cost_amt;
        /// <summary>
        ///销售成本金额
        /// </summary>
        public decimal? avg_cost_amt
        {
            get { return m_avg_cost_amt; }
            set { m_avg_cost_amt = value; }
        }

        private decimal? m_mi_qty;
        /// <summary>
        ///调入数量
        /// </summary>
        public decimal? mi_qty
        {
            get { return m_mi_qty; }
            set { m_mi_qty = value; }
        }

        private decimal? m_mi_amt;
        /// <summary>
        ///调入金额
        /// </summary>
        public decimal? mi_amt
        {
            get { return m_mi_amt; }
            set { m_mi_amt = value; }
        }

        private decimal? m_mo_qty;
        /// <summary>
        ///调出数量
        /// </summary>
        public decimal? mo_qty
        {
            get { return m_mo_qty; }
            set { m_mo_qty = value; }
        }

        private decimal? m_mo_amt;
        /// <summary>
        ///调出金额
        /// </summary>
        public decimal? mo_amt
        {
            get { return m_mo_amt; }
            set { m_mo_amt = value; }
        }

        private decimal? m_oo_qty;
        /// <summary>
        ///其他出入库数量
        /// </summary>
        public decimal? oo_qty
        {
            get { return m_oo_qty; }
            set { m_oo_qty = value; }
        }

        private decimal? m_oo_amt;
        /// <summary>
        ///其他出入库成本金额
        /// </summary>
        public decimal? oo_amt
        {
            get { return m_oo_amt; }
            set { m_oo_amt = value; }
        }

        private decimal? m_settle_qty;
        /// <summary>
        ///核减数量（月末处理单）
        /// </summary>
        public decimal? settle_qty
        {
            get { return m_settle_qty; }
            set { m_settle_qty = value; }
        }

        private decimal? m_settle_amt;
        /// <summary>
        ///核减成本金额（月末处理单）
        /// </summary>
        public decimal? settle_amt
        {
            get { return m_settle_amt; }
            set { m_settle_amt = value; }
        }

        /// <summary>
        /// settle_qty and settle_amt refer to the month-end processing document, while this amount
        /// refers to the stock month-end cost processing document, so the two amounts can differ
        /// within one row.
        /// </summary>
        private decimal? m_settle_amt2;
        /// <summary>
        ///核减成本金额（库存月末成本处理单）
        /// </summary>
        public decimal? settle_amt2
        {
            get { return m_settle_amt2; }
            set { m_settle_amt2 = value; }
        }

        private decimal? m_cost_change_amt;
        /// <summary>
        ///成本调整金额
        /// </summary>
        public decimal? cost_change_amt
        {
            get { return m_cost_change_amt; }
            set { m_cost_change_amt = value; }
        }

        /// <summary>
        /// This field, not profit_amt further down, is the one the column ctrl binds to its
        /// gross-profit column.
        /// </summary>
        private decimal? m_avg_profit_amt;
        /// <summary>
        ///门店销售毛利
        /// </summary>
        public decimal? avg_profit_amt
        {
            get { return m_avg_profit_amt; }
            set { m_avg_profit_amt = value; }
        }

        private string m_branch_clsno;
        /// <summary>
        ///门店分类编码
        /// </summary>
        public string branch_clsno
        {
            get { return m_branch_clsno; }
            set { m_branch_clsno = value; }
        }

        private string m_branch_clsname;
        /// <summary>
        ///门店分类名称
        /// </summary>
        public string branch_clsname
        {
            get { return m_branch_clsname; }
            set { m_branch_clsname = value; }
        }

        /// <summary>
        /// The fields from here down have no doc comment; the column ctrl adds no column for
        /// nottax_amt.
        /// </summary>
        private decimal? m_nottax_amt;
        public decimal? nottax_amt
        {
            get { return m_nottax_amt; }
            set { m_nottax_amt = value; }
        }

        /// <summary>
        /// Together with mi_cost_amt and oo_cost_amt this is the cost side of transfer-out,
        /// transfer-in and other movements; the column ctrl adds columns for these three and for
        /// oo_amt, but none for mo_amt or mi_amt.
        /// </summary>
        private decimal? m_mo_cost_amt;
        public decimal? mo_cost_amt
        {
            get { return m_mo_cost_amt; }
            set { m_mo_cost_amt = value; }
        }

        private decimal? m_oo_cost_amt;
        public decimal? oo_cost_amt
        {
            get { return m_oo_cost_amt; }
            set { m_oo_cost_amt = value; }
        }

        private decimal? m_diff_cost_amt;
        public decimal? diff_cost_amt
        {
            get { return m_diff_cost_amt; }
            set { m_diff_cost_amt = value; }
        }

        private decimal? m_mi_cost_amt;
        public decimal? mi_cost_amt
        {
            get { return m_mi_cost_amt; }
            set { m_mi_cost_amt = value; }
        }

        /// <summary>
        /// When an operator has neither the 销售成本 nor the 批发 right, the column ctrl removes an
        /// existing column keyed kb_sale_amt, so this value then has no column in that grid.
        /// </summary>
        private decimal? m_kb_sale_amt;
        public decimal? kb_sale_amt
        {
            get { return m_kb_sale_amt; }
            set { m_kb_sale_amt = value; }
        }

        private decimal? m_profit_amt;
        public decimal? profit_amt
        {
            get { return m_profit_amt; }
            set { m_profit_amt = value; }
        }

        /// <summary>
        /// Tax-exclusive form of avg_cost_amt; its column is added under exactly the same rights as
        /// the sales-cost column.
        /// </summary>
        private decimal? m_avg_cost_amt_notax;
        public decimal? avg_cost_amt_notax
        {
            get { return m_avg_cost_amt_notax; }
            set { m_avg_cost_amt_notax = value; }
        }



        #endregion
    }
}
