using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Prices and stock of items at a branch for the business sheets: purchase, sale, wholesale,
    /// distribution (scheme) and supplier prices, average cost and stock, the names of the
    /// item's own codes, and the weighed (fresh) items read from scale labels.
    /// </summary>
    public abstract partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
    {
        /// <summary>Item numbers per price query, well below the parameter limit of SQL Server.</summary>
        private const int PriceChunkSize = 500;

        private IPriceService _priceSrv;

        private IPriceService PriceSrv
        {
            get { return _priceSrv ?? (_priceSrv = new PriceService()); }
        }

        #region 价格

        /// <summary>
        /// 商品价格 at the branch by type: "0" purchase, "1" wholesale, "2" sale, "3" cost price,
        /// "X" the promotion price in force; one row per known item.
        /// </summary>
        protected List<PriceDTO> getItemPriceBase(List<string> itemNos, string stockNo, string priceType)
        {
            return PriceSrv.GetItemPriceBase(itemNos, stockNo, priceType);
        }

        /// <summary>移动平均成本 of the items at the branch; one row per known item.</summary>
        protected List<PriceDTO> GetAvgCost(List<string> itemNos, string branchNo)
        {
            return PriceSrv.GetAvgCost(itemNos, branchNo);
        }

        /// <summary>
        /// 配送价: the price at which fromBranchNo (the distribution centre) delivers the items to
        /// toBranchNo: the scheme price of the receiving store's branch price, else of the
        /// delivering store's, else the item's; sale_price is the sale price at the receiving
        /// branch. One row per known item.
        /// </summary>
        public virtual List<PriceDTO> GetSchemePrice(List<string> itemNos, string toBranchNo, string fromBranchNo, string loginBranchNo)
        {
            List<PriceDTO> prices = QueryPrices(
                "SELECT i.item_no, CAST(ISNULL(tp.scheme_price, ISNULL(fp.scheme_price, i.scheme_price)) AS numeric(18,4)) AS price FROM t_bd_item_info i" +
                " LEFT JOIN t_pc_branch_price tp ON tp.item_no = i.item_no AND tp.branch_no = LEFT(@to_branch,4)" +
                " LEFT JOIN t_pc_branch_price fp ON fp.item_no = i.item_no AND fp.branch_no = LEFT(@from_branch,4)",
                itemNos, "2", toBranchNo,
                new SqlParameter("@to_branch", toBranchNo ?? string.Empty), new SqlParameter("@from_branch", fromBranchNo ?? string.Empty));
            List<PriceDTO> sale = getItemPriceBase(prices.Select(p => p.item_no).ToList(), toBranchNo, "2");
            foreach (PriceDTO price in prices)
            {
                PriceDTO salePrice = sale.FirstOrDefault(s => s.item_no == price.item_no);
                price.sale_price = salePrice == null ? null : salePrice.price;
            }
            return prices;
        }

        /// <summary>
        /// 有效进价 of the items from the supplier at the branch: the supplier's appointed price for
        /// the store (or for every store), else the store's branch purchase price, else the
        /// item's purchase price. One row per known item.
        /// </summary>
        protected List<PriceDTO> GetValidPrice(string branchNo, string supplyNo, List<string> itemNos)
        {
            return QueryPrices(
                "SELECT i.item_no, CAST(ISNULL((SELECT TOP 1 s.appointed_price FROM t_bd_supcust_item s WHERE s.item_no = i.item_no AND s.supcust_no = @supcust_no" +
                " AND s.appointed_price IS NOT NULL AND (s.branch_no = LEFT(@branch_no,4) OR ISNULL(s.branch_no,'') = '') ORDER BY s.branch_no DESC)," +
                " ISNULL(bp.price, i.price)) AS numeric(18,4)) AS price FROM t_bd_item_info i" +
                " LEFT JOIN t_pc_branch_price bp ON bp.item_no = i.item_no AND bp.branch_no = LEFT(@branch_no,4)",
                itemNos, "0", branchNo,
                new SqlParameter("@supcust_no", supplyNo ?? string.Empty), new SqlParameter("@branch_no", branchNo ?? string.Empty));
        }

        /// <summary>
        /// 调价后进价: the new price of the supplier's approved price adjustment (PF sheet) in
        /// force today for the branch (its branch list holds the store, or it has none), the
        /// newest first; price is null for an item without one. One row per item asked for.
        /// </summary>
        protected List<PriceDTON> GetValidPriceAfterPF(string stockNo, string supplyNo, List<string> itemNos)
        {
            List<PriceDTO> prices = QueryPrices(
                "SELECT i.item_no, CAST((SELECT TOP 1 d.new_price FROM t_pf_sheet_detail d INNER JOIN t_pf_sheet_master m ON m.sheet_no = d.sheet_no" +
                " WHERE d.item_no = i.item_no AND m.supcust_no = @supcust_no AND m.approve_flag = '1' AND ISNULL(m.order_status,'0') <> '5'" +
                " AND (m.start_date IS NULL OR m.start_date <= GETDATE()) AND (m.end_date IS NULL OR m.end_date >= CONVERT(varchar(10), GETDATE(), 120))" +
                " AND (ISNULL(m.branch_list,'') = '' OR CHARINDEX(LEFT(@branch_no,4), m.branch_list) > 0)" +
                " ORDER BY m.work_date DESC, m.sheet_no DESC) AS numeric(18,4)) AS price FROM t_bd_item_info i",
                itemNos, "0", stockNo,
                new SqlParameter("@supcust_no", supplyNo ?? string.Empty), new SqlParameter("@branch_no", stockNo ?? string.Empty));
            return (itemNos ?? new List<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).Distinct().Select(n =>
            {
                PriceDTO price = prices.FirstOrDefault(p => (p.item_no ?? string.Empty).Trim() == n);
                return new PriceDTON { item_no = n, price = price == null ? null : price.price, price_type = "0" };
            }).ToList();
        }

        /// <summary>
        /// 批发价 of the items for the customer at the branch: the customer's appointed price for
        /// the store (or for every store), else the wholesale price of the branch. One row per
        /// known item.
        /// </summary>
        protected List<PriceDTO> GetBasePrice(string branchNo, string supplyNo, List<string> itemNos)
        {
            return QueryPrices(
                "SELECT i.item_no, CAST(ISNULL((SELECT TOP 1 s.appointed_price FROM t_bd_supcust_item s WHERE s.item_no = i.item_no AND s.supcust_no = @supcust_no" +
                " AND s.appointed_price IS NOT NULL AND (s.branch_no = LEFT(@branch_no,4) OR ISNULL(s.branch_no,'') = '') ORDER BY s.branch_no DESC)," +
                " ISNULL(bp.base_price, i.base_price)) AS numeric(18,4)) AS price FROM t_bd_item_info i" +
                " LEFT JOIN t_pc_branch_price bp ON bp.item_no = i.item_no AND bp.branch_no = LEFT(@branch_no,4)",
                itemNos, "1", branchNo,
                new SqlParameter("@supcust_no", supplyNo ?? string.Empty), new SqlParameter("@branch_no", branchNo ?? string.Empty));
        }

        /// <summary>
        /// Runs a price query (columns item_no and price, the item master aliased i) for the
        /// items asked for, in chunks; the rows follow the order of the items.
        /// </summary>
        private List<PriceDTO> QueryPrices(string select, List<string> itemNos, string priceType, string branchNo, params SqlParameter[] parameters)
        {
            List<string> numbers = (itemNos ?? new List<string>()).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).Distinct().ToList();
            var result = new List<PriceDTO>();
            for (int start = 0; start < numbers.Count; start += PriceChunkSize)
            {
                List<string> chunk = numbers.Skip(start).Take(PriceChunkSize).ToList();
                var args = parameters.Select(p => (object)new SqlParameter(p.ParameterName, p.Value)).ToList();
                var names = new List<string>();
                for (int i = 0; i < chunk.Count; i++)
                {
                    names.Add("@item" + i);
                    args.Add(new SqlParameter("@item" + i, chunk[i]));
                }
                string sql = select + " WHERE i.item_no IN (" + string.Join(",", names) + ")";
                result.AddRange(Repository.Database.SqlQuery<QueriedItemPrice>(sql, args.ToArray()).ToList()
                    .Select(r => new PriceDTO { item_no = r.item_no, price = r.price, price_type = priceType, branch_no = branchNo }));
            }
            Dictionary<string, int> order = numbers.Select((n, i) => new { n, i }).ToDictionary(x => x.n, x => x.i);
            return result.OrderBy(r => order.ContainsKey((r.item_no ?? string.Empty).Trim()) ? order[r.item_no.Trim()] : int.MaxValue).ToList();
        }

        private sealed class QueriedItemPrice
        {
            public string item_no { get; set; }
            public decimal? price { get; set; }
        }

        /// <summary>门店库存 of an item at the branch; null when the branch holds no stock row for it.</summary>
        protected decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            return Repository.t_im_branch_stock.Where(s => s.item_no == itemNo && s.branch_no == branchNo).Sum(s => s.stock_qty);
        }

        /// <summary>
        /// 补全价格: the purchase price of the item at the branch (the supplier's valid price when
        /// queryParams names a supplier, supplyNo), its sale price and its average cost there.
        /// </summary>
        protected virtual void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var itemNos = new List<string> { item.item_no };
            string supplyNo = QueryValue(queryParams, "supplyNo");
            PriceDTO price = (string.IsNullOrEmpty(supplyNo) ? getItemPriceBase(itemNos, stockNo, "0") : GetValidPrice(stockNo, supplyNo, itemNos)).FirstOrDefault();
            if (price != null)
                item.price = price.price;
            PriceDTO sale = getItemPriceBase(itemNos, stockNo, "2").FirstOrDefault();
            if (sale != null)
                item.sale_price = sale.price;
            PriceDTO cost = GetAvgCost(itemNos, stockNo).FirstOrDefault();
            if (cost != null)
                item.avg_cost = cost.price;
        }

        /// <summary>
        /// 补全明细价格: for each line without a price the purchase price as above; item_price the
        /// price found, cost_price the average cost and stock_qty the stock at the branch.
        /// </summary>
        public virtual void CompletePriceInfo(List<TDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            if (items == null || items.Count == 0)
                return;
            List<string> itemNos = items.Select(p => p.item_no).Distinct().ToList();
            string supplyNo = QueryValue(queryParams, "supplyNo");
            List<PriceDTO> prices = string.IsNullOrEmpty(supplyNo) ? getItemPriceBase(itemNos, stockNo, "0") : GetValidPrice(stockNo, supplyNo, itemNos);
            List<PriceDTO> costs = GetAvgCost(itemNos, stockNo);
            foreach (TDetailDTO line in items)
            {
                PriceDTO price = prices.FirstOrDefault(p => p.item_no == line.item_no);
                PriceDTO cost = costs.FirstOrDefault(p => p.item_no == line.item_no);
                if (price != null)
                {
                    line.item_price = price.price;
                    if (!line.price.HasValue)
                        line.price = price.price;
                }
                if (cost != null)
                    line.cost_price = cost.price;
                line.stock_qty = getBranchStockQty(line.item_no, stockNo) ?? 0;
            }
        }

        #endregion

        #region 自编码名称

        /// <summary>商品自编码(pro_code1..9)的名称: each code the item holds is replaced by its name (t_bd_base_code, type S1..S9).</summary>
        protected void CompleteProCodeName(DistinctInnerItemInfo item)
        {
            FillProCodeNames(item);
        }

        /// <summary>商品DTO的自编码名称, as CompleteProCodeName.</summary>
        protected void CompleteProCodeName_new(TItemDTO itemDTO)
        {
            FillProCodeNames(itemDTO);
        }

        private void FillProCodeNames(object target)
        {
            if (target == null)
                return;
            var codes = new Dictionary<string, string>();
            for (int i = 1; i <= 9; i++)
            {
                string code = PropertyAccess.Get(target, "pro_code" + i) as string;
                if (!string.IsNullOrWhiteSpace(code))
                    codes["S" + i] = code.Trim();
            }
            if (codes.Count == 0)
                return;
            List<string> types = codes.Keys.ToList();
            List<string> ids = codes.Values.Distinct().ToList();
            var names = Repository.t_bd_base_code.Where(c => types.Contains(c.type_no) && ids.Contains(c.code_id))
                .Select(c => new { c.type_no, c.code_id, c.code_name }).ToList();
            foreach (KeyValuePair<string, string> code in codes)
            {
                var name = names.FirstOrDefault(n => (n.type_no ?? string.Empty).Trim() == code.Key && (n.code_id ?? string.Empty).Trim() == code.Value);
                if (name != null)
                    PropertyAccess.Set(target, "pro_code" + code.Key.Substring(1), name.code_name);
            }
        }

        #endregion

        #region 生鲜

        /// <summary>
        /// 生鲜PLU内码解析, for the callers that pass the results by reference: the same parse as
        /// the out form.
        /// </summary>
        public void FreshItemParse(string strFreshNo, string itemNo, ref string strFreshItem, ref bool bFreshItem, ref bool bFreshWgt, ref decimal decFreshAmt, ref decimal decFreshQty)
        {
            FreshItemParse(strFreshNo, itemNo, out strFreshItem, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
        }

        /// <summary>
        /// 生鲜商品: a label that carries an amount but no weight sells the amount's worth of the
        /// item, so the quantity is the amount divided by the price (three decimals).
        /// </summary>
        protected virtual void FreshItem(TItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            if (bFreshItem && !bFreshWgt && decFreshAmt.GetValueOrDefault() > 0 && d.price.GetValueOrDefault() > 0)
                d.real_qty = Math.Round(decFreshAmt.Value / d.price.Value, 3);
        }

        /// <summary>生鲜明细, as FreshItem.</summary>
        protected virtual void FreshDeatil(TDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            if (bFreshItem && !bFreshWgt && decFreshAmt.GetValueOrDefault() > 0 && d.price.GetValueOrDefault() > 0)
                d.real_qty = Math.Round(decFreshAmt.Value / d.price.Value, 3);
        }

        /// <summary>A typed or scanned code read as a scale label (setting pos_plu_freshno, default "22").</summary>
        private ScaleLabelCode ReadScaleLabelCode(string code)
        {
            var fresh = new ScaleLabelCode { ItemNo = code };
            string prefix = _sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            if (string.IsNullOrEmpty(prefix) || string.IsNullOrEmpty(code) || !code.StartsWith(prefix))
                return fresh;
            string item;
            bool isFresh, byWeight;
            decimal amount, qty;
            FreshItemParse(prefix, code.Trim(), out item, out isFresh, out byWeight, out amount, out qty);
            if (isFresh)
            {
                fresh.IsFresh = true;
                fresh.ItemNo = item;
                fresh.ByWeight = byWeight;
                fresh.Amount = amount;
                fresh.Qty = qty;
            }
            return fresh;
        }

        private sealed class ScaleLabelCode
        {
            public string ItemNo;
            public bool IsFresh;
            public bool ByWeight;
            public decimal Amount;
            public decimal Qty;
        }

        #endregion

        #region 数据权限

        /// <summary>The class right of the operator, for the sheets that hand their query parameters on.</summary>
        protected string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, object> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return GrantByClass(tableAlias, columnAlias, new Dictionary<string, JToken>(), currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>The brand right of the operator, for the sheets that hand their query parameters on.</summary>
        protected string GrantByBrand(string tableAlias, string columnAlias, Dictionary<string, object> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return GrantByBrand(tableAlias, columnAlias, new Dictionary<string, JToken>(), currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        #endregion
    }
}
