/*
 * Holds one row of the monthly brand report: a branch, its area, a brand, and the summed quantity
 * and amount columns of the RptMonthJXCBrandAnalysisAppService query. Property names match that
 * query's column aliases, while cost_price, pos_price, sale_price, adj_amt and compute_settle_amt
 * have no property. Amounts are nullable decimals, so a column whose summed values are all NULL is
 * held as null, not 0. Each property only reads and writes its own private field, with no checks
 * or derived values.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;
    
    /// <summary>
    /// 月度-进销存按品牌分析
    /// </summary>
    public class RptMonthJXCBrandAnalysisDTO : BaseReportDTO, IKBDTO
    {
        /// <summary>
        /// Backing fields, each used only by the property of the same name without the underscore.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private decimal? _init_qty;
        private decimal? _init_amt;
        private decimal? _init_amt2;
        private decimal? _pi_qty;
        private decimal? _pi_amt;
        private decimal? _so_qty;
        private decimal? _so_amt;
        private decimal? _pos_qty;
        private decimal? _pos_amt;
        private decimal? _avg_cost_amt;
        private decimal? _mi_qty;
        private decimal? _mi_amt;
        private decimal? _mo_qty;
        private decimal? _mo_amt;
        private decimal? _oo_qty;
        private decimal? _oo_amt;
        private decimal? _settle_qty;
        private decimal? _settle_amt;
        private decimal? _settle_amt2;
        private decimal? _cost_change_amt;
        private decimal? _avg_profit_amt;

        private string _branch_clsno;
        private string _branch_clsname;
        private string _brand;
        private string _brandname;
        private decimal? _nottax_amt;
        private decimal? _mo_cost_amt;
        private decimal? _oo_cost_amt;
        private decimal? _diff_cost_amt;
        private decimal? _mi_cost_amt;
        private decimal? _kb_sale_amt;
        private decimal? _profit_amt;

        private decimal? _avg_cost_amt_notax;
        /// 门店编号
        public string branch_no { get => _branch_no; set => _branch_no = value; }   

        /// 门店名称
        public string branch_name { get => _branch_name; set => _branch_name = value; }

        /// 期初库存数量
        public decimal? init_qty { get => _init_qty; set => _init_qty = value; }

        /// 期初库存金额
        public decimal? init_amt { get => _init_amt; set => _init_amt = value; }
        /// <summary>
        /// Opening stock amount from init_amt2, summed only over items with item_stock '1'.
        /// </summary>
        public decimal? init_amt2 { get => _init_amt2; set => _init_amt2 = value; }

        /// 采购数量
        public decimal? pi_qty { get => _pi_qty; set => _pi_qty = value; }

        /// 采购金额
        public decimal? pi_amt { get => _pi_amt; set => _pi_amt = value; }

        /// 销售数量
        public decimal? so_qty { get => _so_qty; set => _so_qty = value; }

        /// 销售金额
        public decimal? so_amt { get => _so_amt; set => _so_amt = value; }

        /// POS销售数量
        public decimal? pos_qty { get => _pos_qty; set => _pos_qty = value; }

        /// POS销售金额
        public decimal? pos_amt { get => _pos_amt; set => _pos_amt = value; }

        /// 销售成本
        public decimal? avg_cost_amt { get => _avg_cost_amt; set => _avg_cost_amt = value; }

        /// 调入数量
        public decimal? mi_qty { get => _mi_qty; set => _mi_qty = value; }

        /// 调入金额
        public decimal? mi_amt { get => _mi_amt; set => _mi_amt = value; }

        /// 调出数量
        public decimal? mo_qty { get => _mo_qty; set => _mo_qty = value; }

        /// 调出金额
        public decimal? mo_amt { get => _mo_amt; set => _mo_amt = value; }

        /// 要货数量
        public decimal? oo_qty { get => _oo_qty; set => _oo_qty = value; }
        /// <summary>
        /// Summed oo_amt of the month rows for all items, regardless of item_stock.
        /// </summary>
        public decimal? oo_amt { get => _oo_amt; set => _oo_amt = value; }

        /// 盘点数量
        public decimal? settle_qty { get => _settle_qty; set => _settle_qty = value; }

        /// 盘点金额
        public decimal? settle_amt { get => _settle_amt; set => _settle_amt = value; }
        /// <summary>
        /// Stocktake amount for items with item_stock '1'. It is the stored settle_amt2 by default,
        /// or settle_qty times the branch or item sale price when jxc_settle_amt2_new is "1".
        /// </summary>
        public decimal? settle_amt2 { get => _settle_amt2; set => _settle_amt2 = value; }
        /// 成本调整
        public decimal? cost_change_amt { get => _cost_change_amt; set => _cost_change_amt = value; }

        /// 毛利额
        public decimal? avg_profit_amt { get => _avg_profit_amt; set => _avg_profit_amt = value; }

        /// 门店区域
        public string branch_clsno { get => _branch_clsno; set => _branch_clsno = value; }

        /// 门店区域
        public string branch_clsname { get => _branch_clsname; set => _branch_clsname = value; }

        /// 品牌
        public string brand { get => _brand; set => _brand = value; }

        /// 品牌
        public string brandname { get => _brandname; set => _brandname = value; }
        /// <summary>
        /// settle_amt divided by 1 plus the item's purchase_tax, with a null tax treated as 0; at a
        /// tax of 0.13, 113 gives 100.
        /// </summary>
        public decimal? nottax_amt { get => _nottax_amt; set => _nottax_amt = value; }
        /// <summary>
        /// Summed mo_cost_amt, with null treated as 0; like oo_cost_amt, it enters diff_cost_amt.
        /// </summary>
        public decimal? mo_cost_amt { get => _mo_cost_amt; set => _mo_cost_amt = value; }
        public decimal? oo_cost_amt { get => _oo_cost_amt; set => _oo_cost_amt = value; }
        /// <summary>
        /// The flow balance init + pi + mi + cost_change + oo_cost − avg_cost − mo_cost, minus
        /// settle_amt, as traced in the query.
        /// </summary>
        public decimal? diff_cost_amt { get => _diff_cost_amt; set => _diff_cost_amt = value; }
        /// <summary>
        /// mi_qty times cost_price taken row by row before grouping, so it is not the product of
        /// the two totals.
        /// </summary>
        public decimal? mi_cost_amt { get => _mi_cost_amt; set => _mi_cost_amt = value; }
        /// <summary>
        /// Summed kb_amt2. The same amount is also added into avg_profit_amt.
        /// </summary>
        public decimal? kb_sale_amt { get => _kb_sale_amt; set => _kb_sale_amt = value; }
        /// <summary>
        /// A ratio, not an amount: (avg_profit_amt + kb_sale_amt) over (pos_amt + so_amt), to six
        /// decimals, and 0 when sales are 0. The totals list does not cover it.
        /// </summary>
        public decimal? profit_amt { get => _profit_amt; set => _profit_amt = value; }
        /// <summary>
        /// avg_cost_amt divided row by row by 1 plus purchase_tax, then summed.
        /// </summary>
        public decimal? avg_cost_amt_notax { get => _avg_cost_amt_notax; set => _avg_cost_amt_notax = value; }
    }
}
