/*
 * Reads item data for the purchase sheets with parameterised SQL, each call through its own
 * short-lived EvmetorRepository. GetItemStockPrice reads one item's three prices and its branch
 * stock in a single row, and adds GetItemStock's per-location list when isOtherStore is set.
 * GetItems builds one WHERE clause from the type, supplier, item-number and data-right filters. It
 * uses that clause to count the matches and then to read one page numbered by item_no. The count
 * and the page are two commands over the same parameter list, so each gets copies made by Clone.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Domain.Common.Implement
{
    /// <summary>
    /// Items for the purchase sheets: their prices and stock at a branch (t_bd_item_info,
    /// t_im_branch_stock and the price functions) and the item lists to choose from.
    /// </summary>
    public class POItemService : IItemService
    {
        /// <summary>
        /// Decides in GetItems whether the operator's data rights limit the list; _grantSrv then
        /// supplies those rights to AppendDataRights.
        /// </summary>
        private readonly ISysSettingService _sysSetSrv = new SysSettingService();
        private readonly IOperGrantService _grantSrv = new OperGrantService();

        /// <summary>
        /// The item's purchase, sale and wholesale price and its stock at the branch. With
        /// isOtherStore, StoreStock also lists its stock at every store. An unknown item gives
        /// a DTO that holds only the item number.
        /// </summary>
        public ReferenceInfoDTO GetItemStockPrice(string itemNo, string branchNo, bool isOtherStore)
        {
            // Filled up front, so a DTO comes back with the number asked for and the isOtherStore
            // flag even when no row is found. A null itemNo or branchNo is queried as an empty
            // string.
            var dto = new ReferenceInfoDTO { item_no = itemNo, isOtherStore = isOtherStore };
            using (var repository = new EvmetorRepository())
            {
                // The price codes follow IPriceService: '0' gives price, '2' sale_price and '1'
                // base_price. The column aliases must match ItemPriceRow's property names for
                // SqlQuery to fill them. stock_qty sums every t_im_branch_stock row of the item at
                // the branch.
                ItemPriceRow row = repository.Database.SqlQuery<ItemPriceRow>(
                    "SELECT i.item_no, i.main_supcust, i.sale_min_price,"
                    + " dbo.fn_get_item_price_base(i.item_no, @branch_no, '0') AS price,"
                    + " dbo.fn_get_item_price_base(i.item_no, @branch_no, '2') AS sale_price,"
                    + " dbo.fn_get_item_price_base(i.item_no, @branch_no, '1') AS base_price,"
                    + " (SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = i.item_no AND s.branch_no = @branch_no) AS stock_qty"
                    + " FROM t_bd_item_info i WHERE i.item_no = @item_no",
                    new SqlParameter("@branch_no", branchNo ?? string.Empty),
                    new SqlParameter("@item_no", itemNo ?? string.Empty)).FirstOrDefault();
                if (row != null)
                {
                    // Replaces the number asked for with the number stored in t_bd_item_info.
                    dto.item_no = row.item_no;
                    dto.main_supcust = row.main_supcust;
                    dto.price = row.price;
                    dto.sale_price = row.sale_price;
                    dto.base_price = row.base_price;
                    dto.sale_min_price = row.sale_min_price;
                    // The SUM is NULL when the branch has no stock row for the item, and that is
                    // shown as a stock of 0.
                    dto.stock_qty = row.stock_qty ?? 0m;
                }
            }
            // Read in a query of its own after the first repository is disposed. Otherwise
            // StoreStock stays the empty list made by the constructor.
            if (isOtherStore)
                dto.StoreStock = GetItemStock(itemNo);
            return dto;
        }

        /// <summary>
        /// The item's stock at each stock location, with the branch the location belongs to.
        /// </summary>
        public List<BranchStock> GetItemStock(string itemNo)
        {
            using (var repository = new EvmetorRepository())
            {
                // Grouping by location adds up that location's stock rows, and MAX supplies its
                // name under the grouping. The LEFT JOIN keeps locations missing from
                // t_bd_branch_info, with a null branch_name.
                return repository.Database.SqlQuery<BranchStock>(
                    "SELECT s.branch_no, MAX(b.branch_name) AS branch_name, LEFT(s.branch_no, 4) AS dept_id, SUM(s.stock_qty) AS stock_qty"
                    + " FROM t_im_branch_stock s LEFT JOIN t_bd_branch_info b ON b.branch_no = s.branch_no"
                    + " WHERE s.item_no = @item_no GROUP BY s.branch_no ORDER BY s.branch_no",
                    new SqlParameter("@item_no", itemNo ?? string.Empty)).ToList();
            }
        }

        /// <summary>
        /// dicQueryParams may hold "branchNo" (prices and stock; the head office when missing),
        /// "supplyNo" (the supplier's items only) and "isItemExactMatch" (itemNo matches whole
        /// item or sub numbers; otherwise their beginning). With item data rights in use the
        /// operator sees only the classes and brands granted to them.
        /// </summary>
        public List<JObject> GetItems(string type, string id, Dictionary<string, object> dicQueryParams, string currentOperId,
            string itemNo, int? pageIndex, int? pageSize, out int total)
        {
            // A null dictionary is treated as empty, so Param can read it without checks.
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            string branchNo = Param(dicQueryParams, "branchNo");
            // For example, a missing or whitespace "branchNo" gives prices and stock of
            // BranchConsts.ProductCenterNo.
            if (branchNo.Length == 0)
                branchNo = BranchConsts.ProductCenterNo;
            var parameters = new List<SqlParameter> { new SqlParameter("@branch_no", branchNo) };
            // The 1=1 lets every filter below be appended the same way, as " AND ...".
            var where = new StringBuilder(" WHERE 1=1");

            string key = (id ?? string.Empty).Trim();
            // Any other type, including null, adds no filter. 'cls' matches any class number
            // beginning with id, so '01' also matches '0102'. 'brand' and 'supply' need an exact
            // match.
            switch (type)
            {
                case "cls":
                    where.Append(" AND i.item_clsno LIKE @id + '%'");
                    parameters.Add(new SqlParameter("@id", key));
                    break;
                case "brand":
                    where.Append(" AND i.item_brand = @id");
                    parameters.Add(new SqlParameter("@id", key));
                    break;
                case "supply":
                    where.Append(" AND i.main_supcust = @id");
                    parameters.Add(new SqlParameter("@id", key));
                    break;
            }

            // Applied on top of the type filter, so with type 'supply' both supplier numbers must
            // match.
            string supplyNo = Param(dicQueryParams, "supplyNo");
            if (supplyNo.Length > 0)
            {
                where.Append(" AND i.main_supcust = @supply_no");
                parameters.Add(new SqlParameter("@supply_no", supplyNo));
            }

            string number = (itemNo ?? string.Empty).Trim();
            if (number.Length > 0)
            {
                // Only "true" in any case, or "1", turns exact matching on. Otherwise '123'
                // matches item or sub numbers starting with 123 and any name containing 123.
                bool exact = string.Equals(Param(dicQueryParams, "isItemExactMatch"), "true", StringComparison.OrdinalIgnoreCase)
                             || Param(dicQueryParams, "isItemExactMatch") == "1";
                where.Append(exact
                    ? " AND (i.item_no = @item_no OR i.item_subno = @item_no)"
                    : " AND (i.item_no LIKE @item_no + '%' OR i.item_subno LIKE @item_no + '%' OR i.item_name LIKE '%' + @item_no + '%')");
                parameters.Add(new SqlParameter("@item_no", number));
            }

            // Added after the other filters, so the rights narrow them further.
            if (_sysSetSrv.UsePriceDataAuthorization())
                AppendDataRights(where, parameters, currentOperId);

            string from = " FROM t_bd_item_info i" + where;
            using (var repository = new EvmetorRepository())
            {
                // Counted before the paging parameters are added, so total is the number of all
                // matching items, not the size of the page.
                total = repository.Database.SqlQuery<int>("SELECT COUNT(1)" + from, Clone(parameters)).First();
                string page = string.Empty;
                // Without both values and a positive size, every matching item is returned.
                // Example: pageIndex 3 with pageSize 20 gives rn > 40 and rn <= 60, so rows 41 to
                // 60; a pageIndex of 0 or below reads as page 1.
                if (pageIndex.HasValue && pageSize.HasValue && pageSize.Value > 0)
                {
                    int index = Math.Max(pageIndex.Value, 1);
                    page = " WHERE r.rn > @row_from AND r.rn <= @row_to";
                    parameters.Add(new SqlParameter("@row_from", (index - 1) * pageSize.Value));
                    parameters.Add(new SqlParameter("@row_to", index * pageSize.Value));
                }
                // ROW_NUMBER numbers the filtered items by item_no, and the outer ORDER BY keeps
                // that order in the page returned.
                string sql = "SELECT r.item_no, r.item_name, r.item_subno, r.item_size, r.unit_no, r.item_clsno, r.item_brand,"
                    + " r.main_supcust, r.purchase_spec, r.purchase_tax, r.price, r.sale_price, r.stock_qty FROM ("
                    + " SELECT ROW_NUMBER() OVER (ORDER BY i.item_no) AS rn, i.item_no, i.item_name, i.item_subno, i.item_size,"
                    + " i.unit_no, i.item_clsno, i.item_brand, i.main_supcust, i.purchase_spec, i.purchase_tax,"
                    + " dbo.fn_get_item_price_base(i.item_no, @branch_no, '0') AS price,"
                    + " dbo.fn_get_item_price_base(i.item_no, @branch_no, '2') AS sale_price,"
                    + " (SELECT SUM(s.stock_qty) FROM t_im_branch_stock s WHERE s.item_no = i.item_no AND s.branch_no = @branch_no) AS stock_qty"
                    + from + ") r" + page + " ORDER BY r.rn";
                // Each row becomes a JObject whose keys are SelectItemRow's property names.
                return repository.Database.SqlQuery<SelectItemRow>(sql, Clone(parameters))
                    .ToList()
                    .Select(r => JObject.FromObject(r))
                    .ToList();
            }
        }

        /// <summary>
        /// Limits the items to the operator's granted classes and brands. A code grants every
        /// class or brand that begins with it; an operator with no grant sees no item.
        /// </summary>
        private void AppendDataRights(StringBuilder where, List<SqlParameter> parameters, string operId)
        {
            // No rights at all yields " AND 1=2", which no row satisfies.
            List<DataRight> rights = _grantSrv.GetDataRights(operId);
            if (rights.Count == 0)
            {
                where.Append(" AND 1=2");
                return;
            }
            // One right of type All lifts every limit, whatever the other rights say.
            if (rights.Any(r => r.dataRightType == DataRightType.All))
                return;
            // The codes of one right are ORed, while separate rights are ANDed. So with a class
            // right and a brand right, an item needs both a matching class and a matching brand.
            foreach (DataRight right in rights)
            {
                // Any type other than Brand (All has returned above) filters on the class number.
                string column = right.dataRightType == DataRightType.Brand ? "i.item_brand" : "i.item_clsno";
                var tests = new List<string>();
                foreach (string code in right.typeList)
                {
                    // Naming by the list's current size keeps names unique, since each added
                    // parameter grows the list.
                    string name = "@right" + parameters.Count;
                    parameters.Add(new SqlParameter(name, code));
                    tests.Add(string.Format("{0} LIKE {1} + '%'", column, name));
                }
                where.Append(" AND (" + string.Join(" OR ", tests) + ")");
            }
        }

        private static string Param(Dictionary<string, object> dic, string key)
        {
            object value;
            // A missing key or a null value reads as an empty string; any other value goes through
            // ToString and is trimmed.
            return dic.TryGetValue(key, out value) && value != null ? value.ToString().Trim() : string.Empty;
        }

        /// <summary>
        /// A parameter belongs to one command, so each query gets its own copies.
        /// </summary>
        private static object[] Clone(List<SqlParameter> parameters)
        {
            // Only the name and value are copied.
            return parameters.Select(p => (object)new SqlParameter(p.ParameterName, p.Value)).ToArray();
        }

        /// <summary>
        /// Each property name matches a column alias of GetItemStockPrice's query.
        /// </summary>
        internal sealed class ItemPriceRow
        {
            public string item_no { get; set; }
            public string main_supcust { get; set; }
            public decimal? sale_min_price { get; set; }
            public decimal? price { get; set; }
            public decimal? sale_price { get; set; }
            public decimal? base_price { get; set; }
            public decimal? stock_qty { get; set; }
        }

        /// <summary>
        /// Each property matches a column of GetItems' outer SELECT, and its name becomes the JSON
        /// key.
        /// </summary>
        internal sealed class SelectItemRow
        {
            public string item_no { get; set; }
            public string item_name { get; set; }
            public string item_subno { get; set; }
            public string item_size { get; set; }
            public string unit_no { get; set; }
            public string item_clsno { get; set; }
            public string item_brand { get; set; }
            public string main_supcust { get; set; }
            public decimal? purchase_spec { get; set; }
            public decimal? purchase_tax { get; set; }
            public decimal? price { get; set; }
            public decimal? sale_price { get; set; }
            public decimal? stock_qty { get; set; }
        }
    }
}
