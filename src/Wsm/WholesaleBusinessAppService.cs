using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发类业务单据应用服务基类 (wholesale orders, deliveries, returns and their seasonal
    /// variants): the business sheet with the wholesale steps the sheets share. Lines are read
    /// and imported through SQL that the sheets write (GetDetailsSqlString, GetImportString),
    /// the lines as first entered are kept beside the sheet (t_wm_sheet_detail_origin), and the
    /// item SQL carries whether an item is a seasonal good (SeasonalGoods).
    /// </summary>
    public abstract class WholesaleBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
        : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        protected WholesaleBusinessAppService(BaseBusinessValidator<TMaster, TDetail> busVal)
            : base(busVal)
        {
        }

        /// <summary>季节商品标志 of the items ("1" seasonal, "0" not), read by the wholesale pickers.</summary>
        protected override string ItemSelectColumns
        {
            get { return ", ISNULL(ii.SeasonalGoods,'0') AS SeasonalGoods"; }
        }

        #region 明细

        /// <summary>
        /// 批发单明细: the lines of the sheet through the SQL of GetDetailsSqlString with the
        /// parameters of GetDetailsParams, one page (1-based, 60 lines unless given), rounded to
        /// the settings' formats and handed to GetDetailsAfter. total counts the lines returned.
        /// </summary>
        public virtual List<TDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize,
            string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            dicParams = dicParams ?? new Dictionary<string, object>();
            List<SqlParameter> parameters = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex ?? 1, pageSize ?? 60);
            string sql = GetDetailsSqlString(dicParams, sheetNo, branchNo, CreateDetailDTOOrderBy(sort, asc));
            List<TDetailDTO> lines = Repository.QueryReadUncommitted<TDetailDTO>(sql,
                parameters.Select(p => (object)new SqlParameter(p.ParameterName, p.SqlDbType, p.Size) { Value = p.Value }).ToArray());
            GetListFormat(lines);
            GetDetailsAfter(dicParams, lines);
            total = lines.Count;
            return lines;
        }

        /// <summary>
        /// 明细后置: lines without an item name get the item's name, own code, size and unit.
        /// </summary>
        protected virtual void GetDetailsAfter(Dictionary<string, object> dicQueryParams, List<TDetailDTO> dtos)
        {
            FillItemDescriptions(dtos);
        }

        /// <summary>明细SQL的参数: @p_branch_no, @p_sheet_no, @p_pageIndex, @p_pageSize.</summary>
        protected virtual List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
        {
            return new List<SqlParameter>
            {
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo ?? string.Empty },
                new SqlParameter("@p_sheet_no", SqlDbType.VarChar, 20) { Value = sheetNo },
                new SqlParameter("@p_pageIndex", SqlDbType.Int) { Value = pageIndex ?? 1 },
                new SqlParameter("@p_pageSize", SqlDbType.Int) { Value = pageSize ?? 60 }
            };
        }

        /// <summary>
        /// 明细SQL: the lines of the sheet @p_sheet_no, numbered by flow_id and cut to the page,
        /// then ordered by orderBy.
        /// </summary>
        protected virtual string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            return string.Format(
                "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY d.flow_id) AS detail_rn, d.* FROM {0} d WHERE d.sheet_no = @p_sheet_no) t" +
                " WHERE t.detail_rn > (@p_pageIndex - 1) * @p_pageSize AND t.detail_rn <= @p_pageIndex * @p_pageSize {1}",
                typeof(TDetail).Name, orderBy);
        }

        /// <summary>The ORDER BY of the lines: the named column (a plain or dotted name; row_id otherwise).</summary>
        protected virtual string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string column = string.IsNullOrEmpty(order) || !Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? "row_id" : order;
            return string.Format("order by {0} {1}", column, asc ? "asc" : "desc");
        }

        /// <summary>原始明细: the lines of the sheet as first entered, by flow_id, one page when both paging values are given.</summary>
        protected IQueryable<t_wm_sheet_detail_origin> GetInnerOriginDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            IQueryable<t_wm_sheet_detail_origin> lines = Repository.t_wm_sheet_detail_origin.Where(d => d.sheet_no == sheetNo);
            total = lines.Count();
            Expression<Func<t_wm_sheet_detail_origin, object>> order = PropertyAccess.Selector<t_wm_sheet_detail_origin>(sort) ?? (d => d.flow_id);
            return PropertyAccess.Page(PropertyAccess.Sort(lines, order, asc), pageIndex, pageSize);
        }

        /// <summary>原始明细到明细DTO, with the item's descriptions.</summary>
        protected virtual List<TDetailDTO> GetOriginDetailDTO(IQueryable<t_wm_sheet_detail_origin> details, string branchNo)
        {
            List<TDetailDTO> lines = details.ToList().Select(d => PropertyAccess.Copy(d, new TDetailDTO())).ToList();
            GetDetailsAfter(new Dictionary<string, object>(), lines);
            return lines;
        }

        /// <summary>引单: the original lines of a voucher as new lines of this sheet (no flow_id or sheet number).</summary>
        protected virtual List<TDetailDTO> ConvertVoucher2DetailDTO_Origin(IQueryable<t_wm_sheet_detail_origin> details, string branchNo)
        {
            List<TDetailDTO> lines = GetOriginDetailDTO(details, branchNo);
            foreach (TDetailDTO line in lines)
            {
                line.flow_id = 0;
                line.sheet_no = null;
            }
            return lines;
        }

        /// <summary>
        /// 有效价格 of the items for the partner of a sheet type: the supplier's valid purchase
        /// price for purchase sheets (PI, PO), the customer's wholesale price for the others.
        /// </summary>
        protected List<Domain.Common.Contract.PriceDTO> GetValidPrice(string branchNo, string supplyNo, string sheetType, List<string> itemNos)
        {
            return sheetType == "PI" || sheetType == "PO" ? GetValidPrice(branchNo, supplyNo, itemNos) : GetBasePrice(branchNo, supplyNo, itemNos);
        }

        #endregion

        #region 导入

        /// <summary>
        /// 批发单导入: the codes of the file's item_no column are looked up with the SQL of
        /// GetImportString and the parameters of GetImportParams (one row per item, matched by
        /// code, own code or barcode); each line is filled from its rows, then priced by
        /// GetImportItemBefore (with the batch stock of the branch, t_im_barcode_stock), and the
        /// whole list goes through GetImportAfter, which computes the line columns. Invalid codes as in the base import.
        /// </summary>
        public override List<TDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo,
            out string invailditems, string serverMapPath, out string txtFilePath)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            invailditems = string.Empty;
            List<TDetailDTO> lines = ImportLines(filePath, hasColumnHeader, columnMaps, serverMapPath, codes =>
            {
                List<TDetailDTO> items = codes.Count == 0
                    ? new List<TDetailDTO>()
                    : Repository.QueryReadUncommitted<TDetailDTO>(GetImportString(dicQueryParams, codes, currentOperId, currentBranchNo),
                        GetImportParams(dicQueryParams, currentOperId, currentBranchNo).Cast<object>().ToArray());
                List<t_bd_item_barcode> barcodes = Repository.t_bd_item_barcode.Where(b => codes.Contains(b.item_barcode)).ToList();
                return code =>
                {
                    string itemNo = code;
                    TDetailDTO item = items.FirstOrDefault(i => i.item_no == itemNo) ?? items.FirstOrDefault(i => i.item_subno == itemNo);
                    if (item == null)
                    {
                        t_bd_item_barcode barcode = barcodes.FirstOrDefault(b => b.item_barcode == itemNo);
                        if (barcode != null)
                            item = items.FirstOrDefault(i => i.item_no == barcode.item_no);
                    }
                    return item == null ? null : PropertyAccess.Copy(item, new TDetailDTO());
                };
            }, out lstInvalidItemNo, out txtFilePath);

            string branchNo = QueryValue(dicQueryParams, "branchNo");
            if (string.IsNullOrEmpty(branchNo))
                branchNo = stockNo;
            List<string> lineItems = lines.Select(l => l.item_no).Distinct().ToList();
            List<t_im_barcode_stock> batchStock = Repository.t_im_barcode_stock
                .Where(s => s.branch_no == branchNo && lineItems.Contains(s.item_no) && s.stock_qty > 0).ToList();
            foreach (TDetailDTO line in lines)
                GetImportItemBefore(dicQueryParams, line, currentOperId, currentBranchNo, batchStock);
            GetImportAfter(dicQueryParams, columnMaps, lines);
            return lines;
        }

        /// <summary>
        /// 导入商品的SQL: the items of the branch @p_branch_no whose code or own code is one of
        /// lstItemNo or that carry one of them as barcode, with the columns of the item SQL.
        /// </summary>
        protected virtual string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            string codes = string.Join(",", lstItemNo.Select(c => "'" + (c ?? string.Empty).Replace("'", "''") + "'"));
            return ItemSelectSql("@p_branch_no") +
                   string.Format(" WHERE (ii.item_no IN ({0}) OR ii.item_subno IN ({0}) OR ii.item_no IN (SELECT item_no FROM t_bd_item_barcode WHERE item_barcode IN ({0})))", codes) +
                   GrantByClass("ii", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, QueryValue(dicQueryParams, "TradeType"),
                       SIConverter.TryBool(QueryValue(dicQueryParams, "IsAreaLogin")), QueryValue(dicQueryParams, "CurrentAreaNo")) +
                   GrantByBrand("ii", "item_brand", dicQueryParams, currentOperId, currentBranchNo, QueryValue(dicQueryParams, "TradeType"),
                       SIConverter.TryBool(QueryValue(dicQueryParams, "IsAreaLogin")), QueryValue(dicQueryParams, "CurrentAreaNo"));
        }

        /// <summary>
        /// 导入SQL的参数: @p_branch_no (queryParams branchNo), @p_tradeType, @p_currentBranchNo,
        /// @p_branchHeader, @p_date and @p_oper_id.
        /// </summary>
        protected virtual List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            string tradeType = QueryValue(dicQueryParams, "TradeType");
            string branchHeader = QueryValue(dicQueryParams, "BranchHeader");
            return new List<SqlParameter>
            {
                new SqlParameter("@p_tradeType", string.IsNullOrEmpty(tradeType) ? "0" : tradeType),
                new SqlParameter("@p_currentBranchNo", currentBranchNo ?? string.Empty),
                new SqlParameter("@p_branchHeader", string.IsNullOrEmpty(branchHeader) ? "0000" : branchHeader),
                new SqlParameter("@p_branch_no", QueryValue(dicQueryParams, "branchNo")),
                new SqlParameter("@p_date", DateTime.Today.ToString("yyyy-MM-dd")),
                new SqlParameter("@p_oper_id", currentOperId ?? string.Empty)
            };
        }

        /// <summary>导入商品前: a line without a price gets the wholesale price for the customer (supplyNo) at the branch.</summary>
        protected virtual void GetImportItemBefore(Dictionary<string, object> dicQueryParams, TDetailDTO detDTO, string currentOperId, string currentBranchNo)
        {
            if (detDTO.price.HasValue)
                return;
            string branchNo = QueryValue(dicQueryParams, "branchNo");
            Domain.Common.Contract.PriceDTO price = GetBasePrice(string.IsNullOrEmpty(branchNo) ? currentBranchNo : branchNo,
                QueryValue(dicQueryParams, "supplyNo"), new List<string> { detDTO.item_no }).FirstOrDefault();
            if (price != null)
                detDTO.price = price.price;
        }

        /// <summary>
        /// 导入商品前, with the batch stock of the branch: a line of a batch-priced item
        /// (stock_type "P") without a barcode takes the batch that expires last.
        /// </summary>
        protected virtual void GetImportItemBefore(Dictionary<string, object> dicQueryParams, TDetailDTO detDTO, string currentOperId, string currentBranchNo,
            List<t_im_barcode_stock> lst)
        {
            GetImportItemBefore(dicQueryParams, detDTO, currentOperId, currentBranchNo);
            if (detDTO.stock_type == "P" && string.IsNullOrEmpty(detDTO.item_barcode) && lst != null)
            {
                t_im_barcode_stock batch = lst.Where(s => s.item_no == detDTO.item_no).OrderByDescending(s => s.valid_date).FirstOrDefault();
                if (batch != null)
                    detDTO.item_barcode = batch.item_barcode;
            }
        }

        /// <summary>导入之后: the computed columns of each line (RefreshImportDetailDTO), now that the lines are priced.</summary>
        protected virtual void GetImportAfter(Dictionary<string, object> dicQueryParams, List<ImportColumnMap> columnMaps, List<TDetailDTO> ret)
        {
            ret.ForEach(RefreshImportDetailDTO);
        }

        #endregion

        #region 批发商品选择

        /// <summary>
        /// The SQL of the wholesale item pickers: the item SQL of GetItemsByBaseWhereSQL with the
        /// branch's approved wholesale sales of each item (alias wsm_da, column so_amt), so that
        /// the pickers can put the best sellers first.
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQLByWholesale(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            dicQueryParams = dicQueryParams ?? new Dictionary<string, object>();
            return ItemSelectSql("@branchno", 0, ", CAST(ISNULL(wsm_da.so_amt,0) AS numeric(18,4)) AS so_amt",
                       " LEFT JOIN (SELECT d.item_no, SUM(ISNULL(d.sub_amt,0)) AS so_amt FROM t_wm_sheet_detail d" +
                       " INNER JOIN t_wm_sheet_master m ON m.sheet_no = d.sheet_no" +
                       " WHERE m.trans_no = 'SO' AND m.approve_flag = '1' AND LEFT(m.branch_no,4) = LEFT(@branchno,4) GROUP BY d.item_no) wsm_da" +
                       " ON wsm_da.item_no = ii.item_no")
                   + ItemWhereSql(dicQueryParams, curOperId, curBranchNo);
        }

        /// <summary>Orders picked items as SortList does, by the column queryParams sort names.</summary>
        protected List<T> SortListByWholesale<T>(List<T> items, Dictionary<string, object> dicQueryParams) where T : BaseItemDTO
        {
            string sort = QueryValue(dicQueryParams, "sort");
            if (items == null || string.IsNullOrEmpty(sort))
                return items;
            bool asc = !string.Equals(QueryValue(dicQueryParams, "order"), "desc", StringComparison.OrdinalIgnoreCase);
            Expression<Func<T, object>> selector = PropertyAccess.Selector<T>(sort);
            if (selector == null)
                return items;
            Func<T, object> key = selector.Compile();
            return asc ? items.OrderBy(key).ToList() : items.OrderByDescending(key).ToList();
        }

        /// <summary>
        /// The wholesale picker rows as items: cost price the average cost, spec the purchase
        /// spec, tax the sale tax (where the row has one).
        /// </summary>
        protected List<T> Convert2ItemDTO_NewByWholesale<T>(List<T> items) where T : BaseItemDTO
        {
            if (items == null)
                return null;
            foreach (T item in items)
            {
                item.cost_price = item.avg_cost ?? 0;
                item.spec = item.purchase_spec;
                object saleTax = PropertyAccess.Get(item, "sale_tax");
                if (saleTax is decimal)
                    item.tax = (decimal)saleTax;
            }
            return items;
        }

        #endregion
    }
}
