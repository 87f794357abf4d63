using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 业务单据应用服务基类: the sheets that move goods (purchase, wholesale, distribution, stock and
    /// store operations). On top of the sheet flow of BaseSheetAppService it holds the item layer
    /// the sheets share: looking items up by code, scan, selection and import, their prices and
    /// stock at a branch, the reference information shown beside a line, the branch pickers,
    /// the sheet-number pickers and the export of the lines. The sheet services supply the
    /// conversions between items, DTOs and entities and hook into each step.
    /// </summary>
    /// <typeparam name="TMasterDTO">单据主单DTO类型</typeparam>
    /// <typeparam name="TDetailDTO">单据明细DTO类型</typeparam>
    /// <typeparam name="TOrderDTO">单据列表DTO类型</typeparam>
    /// <typeparam name="TItemDTO">商品DTO类型（录入商品时返回）</typeparam>
    /// <typeparam name="TMaster">单据主表实体类型</typeparam>
    /// <typeparam name="TDetail">单据明细实体类型</typeparam>
    public abstract partial class BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>
        : BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TItemDTO : BaseItemDTO
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        /// <summary>The folder under the site root that exported and invalid-item files go to.</summary>
        protected static readonly string _exportDirName = "ExportFiles";

        /// <summary>业务单据服务，带单据验证器。</summary>
        protected BaseBusinessAppService(BaseBusinessValidator<TMaster, TDetail> busVal)
            : base(busVal)
        {
        }

        #region 保存

        /// <summary>新单保存前: the sheet amount (sheet_amt) is the sum of the lines' amounts (sub_amt).</summary>
        protected override void BeforeNewSave(TMaster master, List<TDetail> details, string operId, string branchNo)
        {
            SumSheetAmount(master, details);
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>修改保存前: the sheet amount is the sum of the amounts of the sheet's lines (details).</summary>
        protected override void BeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails, List<TDetail> deletedDetails,
            List<TDetail> updatedDetails, string operId, string branchNo)
        {
            SumSheetAmount(master, details);
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        private static void SumSheetAmount(TMaster master, List<TDetail> details)
        {
            if (master == null || details == null || PropertyAccess.Find(typeof(TDetail), "sub_amt") == null)
                return;
            master.sheet_amt = details.Sum(d => (PropertyAccess.Get(d, "sub_amt") as decimal?) ?? 0);
        }

        #endregion

        #region 明细、主单查询

        /// <summary>单据的明细实体, in line order.</summary>
        public virtual List<TDetail> GetDetailBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            return Repository.Set<TDetail>().Where(d => d.sheet_no == sheetNo).OrderBy(d => d.flow_id).ToList();
        }

        /// <summary>
        /// 汇总栏: one row labelled 合计 (item_no) with the sums of large_qty, real_qty, sub_amt,
        /// tax_amt and sale_amt over the lines (a null counts as 0); without lines the row holds
        /// the label only.
        /// </summary>
        public override List<TDetailDTO> GetFooterDTO(List<TDetailDTO> details)
        {
            var footer = new TDetailDTO { item_no = "合计" };
            if (details != null && details.Count > 0)
            {
                footer.large_qty = details.Sum(d => d.large_qty ?? 0);
                footer.real_qty = details.Sum(d => d.real_qty ?? 0);
                footer.sub_amt = details.Sum(d => d.sub_amt ?? 0);
                footer.tax_amt = details.Sum(d => d.tax_amt ?? 0);
                footer.sale_amt = details.Sum(d => d.sale_amt ?? 0);
            }
            return new List<TDetailDTO> { footer };
        }

        /// <summary>单据主单, as a list of one (empty when no sheet has this number).</summary>
        public virtual List<TMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            return GetMasters(new List<string> { sheetNo });
        }

        /// <summary>明细实体到 DTO, with each line's stock at the branch (stock_qty).</summary>
        protected virtual List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, string branchNo)
        {
            List<TDetailDTO> lines = GetDetailDTO(details) ?? new List<TDetailDTO>();
            List<string> itemNos = lines.Select(l => l.item_no).Distinct().ToList();
            var stock = Repository.t_im_branch_stock.Where(s => s.branch_no == branchNo && itemNos.Contains(s.item_no))
                .Select(s => new { s.item_no, s.stock_qty }).ToList();
            foreach (TDetailDTO line in lines)
                line.stock_qty = stock.Where(s => s.item_no == line.item_no).Sum(s => s.stock_qty ?? 0);
            return lines;
        }

        /// <summary>
        /// The lines of one sheet, one 1-based page when both paging values are given, in the
        /// database order of CreateDetailOrderByExpression (flow_id).
        /// </summary>
        protected IQueryable<TDetail> GetInnerDetails(string sheetNo, int? pageIndex, int? pageSize, out int total)
        {
            return GetInnerDetails(sheetNo, pageIndex, pageSize, null, true, out total);
        }

        /// <summary>
        /// 单据列表 limited to the branches of an area: with an area number only the sheets whose
        /// branch belongs to a branch class under it (branch_clsno starting with it).
        /// </summary>
        public virtual List<TOrderDTO> GetOrdersByWhere(List<Expression<Func<TMaster, bool>>> wheres, string areaNo, int? pageIndex, int? pageSize,
            Expression<Func<TOrderDTO, object>> orderBy, bool asc, out int total)
        {
            var conditions = wheres == null ? new List<Expression<Func<TMaster, bool>>>() : new List<Expression<Func<TMaster, bool>>>(wheres);
            if (!string.IsNullOrWhiteSpace(areaNo))
            {
                string area = areaNo.Trim();
                IQueryable<string> areaBranches = Repository.t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(area)).Select(b => b.branch_no);
                conditions.Add(m => areaBranches.Contains(m.branch_no));
            }
            return GetOrders(conditions, pageIndex, pageSize, orderBy, asc, out total);
        }

        /// <summary>审核：DTO 到明细实体, for the master being approved.</summary>
        protected virtual TDetail CreateApproveDetail(TDetailDTO dto, TMaster master)
        {
            return CreateDetail(master.sheet_no, dto);
        }

        /// <summary>
        /// 引单明细: lines of a voucher (any sheet's line rows or DTOs) as new lines of this sheet:
        /// the columns of the same name, without flow_id and sheet number, with the item's
        /// descriptions where the voucher has none and, with a branch, the stock there.
        /// </summary>
        protected List<TDetailDTO> ConvertVoucher2DetailDTO<TVoucher>(IEnumerable<TVoucher> details, string branchNo = null) where TVoucher : class
        {
            List<TDetailDTO> lines = (details ?? Enumerable.Empty<TVoucher>()).ToList().Select(d =>
            {
                TDetailDTO line = PropertyAccess.Copy(d, new TDetailDTO());
                line.flow_id = 0;
                line.sheet_no = null;
                return line;
            }).ToList();
            FillItemDescriptions(lines);
            if (!string.IsNullOrEmpty(branchNo))
            {
                List<string> itemNos = lines.Select(l => l.item_no).Distinct().ToList();
                var stock = Repository.t_im_branch_stock.Where(s => s.branch_no == branchNo && itemNos.Contains(s.item_no)).Select(s => new { s.item_no, s.stock_qty }).ToList();
                foreach (TDetailDTO line in lines)
                    line.stock_qty = stock.Where(s => s.item_no == line.item_no).Sum(s => s.stock_qty ?? 0);
            }
            return lines;
        }

        #endregion

        #region 单号选择

        /// <summary>
        /// 单号列表 for picking a source sheet: the approved sheets of the type sheetType
        /// (trans_no) that are still open (order_status empty, "0" or "1", where the sheet has
        /// one), whose number contains the query text, newest number first.
        /// </summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, string query, int? pageIndex, int? pageSize, out int total)
        {
            var conditions = new List<Expression<Func<TMaster, bool>>>();
            if (!string.IsNullOrWhiteSpace(query))
            {
                string text = query.Trim();
                conditions.Add(m => m.sheet_no.Contains(text));
            }
            return QuerySheetNoList(sheetType, tradeType, conditions, pageIndex, pageSize, out total);
        }

        /// <summary>单号列表 as above, narrowed further by the caller's conditions.</summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<TMaster, bool>>> queryExp,
            int? pageIndex, int? pageSize, out int total)
        {
            return QuerySheetNoList(sheetType, tradeType, queryExp, pageIndex, pageSize, out total, false);
        }

        /// <summary>单号列表 as above; loadAllStatus lists the approved sheets of every order status, with their status.</summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<TMaster, bool>>> queryExp,
            int? pageIndex, int? pageSize, out int total, bool loadAllStatus = false)
        {
            var conditions = queryExp == null ? new List<Expression<Func<TMaster, bool>>>() : new List<Expression<Func<TMaster, bool>>>(queryExp);
            conditions.AddRange(loadAllStatus ? ApprovedSheetConditions(sheetType) : OpenSheetConditions(sheetType));
            IQueryable<TMaster> masters = Repository.Query<TMaster, string>(conditions, m => m.sheet_no, false, pageIndex, pageSize, out total);
            return loadAllStatus ? Convert2SheetNoDTOByWhere(masters, "all") : Convert2SheetNoDTO(masters);
        }

        /// <summary>单号列表的行 (sheet_no, oper_date, memo) of the masters, whatever their date.</summary>
        protected List<object> Convert2SheetNoDTONoLimitDate(IQueryable<TMaster> masters)
        {
            return Convert2SheetNoDTO<TMaster>(masters);
        }

        /// <summary>
        /// 单号列表的行 for a wider list: with "all" each row also carries the sheet's order
        /// status, as the list then holds sheets of every status.
        /// </summary>
        protected List<object> Convert2SheetNoDTOByWhere(IQueryable<TMaster> masters, string where)
        {
            List<object> rows = Convert2SheetNoDTO<TMaster>(masters);
            if (where != "all" || PropertyAccess.Find(typeof(TMaster), "order_status") == null)
                return rows;
            Dictionary<string, string> status = masters.ToList().ToDictionary(m => (m.sheet_no ?? string.Empty).Trim(),
                m => PropertyAccess.Get(m, "order_status") as string);
            foreach (Dictionary<string, object> row in rows.OfType<Dictionary<string, object>>())
            {
                string sheetNo = row["sheet_no"] as string ?? string.Empty;
                string value;
                row["order_status"] = status.TryGetValue(sheetNo, out value) ? value : null;
            }
            return rows;
        }

        /// <summary>
        /// 单号列表 for the sheets of a branch: as QuerySheetNoList, limited to the sheets of the
        /// login branch (its own number and the numbers under it; the head office "0000" sees
        /// all) or, in an area login, of the branches of that area; sorted by the given column
        /// (sheet_no when none).
        /// </summary>
        public virtual List<object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, int? pageIndex, int? pageSize,
            out int total, bool isArea = false, string areaNo = null, string sort = null, bool asc = false)
        {
            var conditions = OpenSheetConditions(sheetType);
            if (!string.IsNullOrWhiteSpace(query))
            {
                string text = query.Trim();
                conditions.Add(m => m.sheet_no.Contains(text));
            }
            if (isArea && !string.IsNullOrWhiteSpace(areaNo))
            {
                string area = areaNo.Trim();
                IQueryable<string> areaBranches = Repository.t_bd_branch_info.Where(b => b.branch_clsno.StartsWith(area)).Select(b => b.branch_no);
                conditions.Add(m => areaBranches.Contains(m.branch_no));
            }
            else if (!string.IsNullOrWhiteSpace(loginBranchNo) && loginBranchNo.Trim() != HeadOfficeBranchNo)
            {
                string branch = loginBranchNo.Trim();
                conditions.Add(m => m.branch_no.StartsWith(branch));
            }
            IQueryable<TMaster> masters = Repository.Set<TMaster>();
            foreach (Expression<Func<TMaster, bool>> condition in conditions)
                masters = masters.Where(condition);
            total = masters.Count();
            Expression<Func<TMaster, object>> order = PropertyAccess.Selector<TMaster>(sort) ?? PropertyAccess.Selector<TMaster>("sheet_no");
            return Convert2SheetNoDTO(PropertyAccess.Page(PropertyAccess.Sort(masters, order, asc), pageIndex, pageSize));
        }

        /// <summary>The approved sheets of one type.</summary>
        private static List<Expression<Func<TMaster, bool>>> ApprovedSheetConditions(string sheetType)
        {
            var conditions = new List<Expression<Func<TMaster, bool>>>();
            if (!string.IsNullOrEmpty(sheetType))
                conditions.Add(m => m.trans_no == sheetType);
            conditions.Add(m => m.approve_flag == ApproveFlag.Approved);
            return conditions;
        }

        /// <summary>The approved, still open sheets of one type.</summary>
        private static List<Expression<Func<TMaster, bool>>> OpenSheetConditions(string sheetType)
        {
            List<Expression<Func<TMaster, bool>>> conditions = ApprovedSheetConditions(sheetType);
            if (PropertyAccess.Find(typeof(TMaster), "order_status") != null)
            {
                conditions.Add(Or(PropertyAccess.IsEqual<TMaster, string>("order_status", null),
                    Or(PropertyAccess.IsEqual<TMaster, string>("order_status", OrderStatus.Not),
                        PropertyAccess.IsEqual<TMaster, string>("order_status", "1"))));
            }
            return conditions;
        }

        private static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            Expression body = Expression.OrElse(left.Body, Expression.Invoke(right, left.Parameters[0]));
            return Expression.Lambda<Func<T, bool>>(new InlineInvokedLambdas().Visit(body), left.Parameters);
        }

        /// <summary>Inlines the invoked lambdas of Or, which LINQ to Entities cannot call.</summary>
        private sealed class InlineInvokedLambdas : ExpressionVisitor
        {
            protected override Expression VisitInvocation(InvocationExpression node)
            {
                var lambda = node.Expression as LambdaExpression;
                if (lambda == null)
                    return base.VisitInvocation(node);
                var map = new Dictionary<ParameterExpression, Expression>();
                for (int i = 0; i < lambda.Parameters.Count; i++)
                    map[lambda.Parameters[i]] = Visit(node.Arguments[i]);
                return new Replacer(map).Visit(lambda.Body);
            }

            private sealed class Replacer : ExpressionVisitor
            {
                private readonly Dictionary<ParameterExpression, Expression> _map;

                public Replacer(Dictionary<ParameterExpression, Expression> map)
                {
                    _map = map;
                }

                protected override Expression VisitParameter(ParameterExpression node)
                {
                    Expression replacement;
                    return _map.TryGetValue(node, out replacement) ? replacement : node;
                }
            }
        }

        #endregion

        #region 机构选择

        /// <summary>
        /// 机构选择的条件: in an area the branches of the branch classes under the area number;
        /// the sheet services add their own on top.
        /// </summary>
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var wheres = new List<Expression<Func<t_bd_branch_info, bool>>>();
            if (isArea && !string.IsNullOrWhiteSpace(areaNo))
            {
                string area = areaNo.Trim();
                wheres.Add(e => e.branch_clsno.StartsWith(area));
            }
            return wheres;
        }

        /// <summary>机构选择（按编号查询）的条件: the same area rule as CreateBranchWhereExpression.</summary>
        public virtual List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchByIdWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            return CreateBranchWhereExpression(isArea, areaNo, queryParams);
        }

        /// <summary>区域树的条件: in an area the area itself and the areas under it.</summary>
        public virtual List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var wheres = new List<Expression<Func<t_bd_branch_area, bool>>>();
            if (isArea && !string.IsNullOrWhiteSpace(areaNo))
            {
                string area = areaNo.Trim();
                wheres.Add(e => e.branch_clsno.StartsWith(area));
            }
            return wheres;
        }

        /// <summary>区域树: one node per area (id, name, parent), ordered by number.</summary>
        public virtual List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            return query.OrderBy(e => e.branch_clsno).ToList().Select(e => new BranchAreaDTO
            {
                id = (e.branch_clsno ?? string.Empty).Trim(),
                name = e.branch_clsname,
                pid = (e.branch_cls_parent ?? string.Empty).Trim()
            }).ToList();
        }

        #endregion

        #region 引单

        /// <summary>
        /// 引单: the lines of the voucher (another sheet of this service's tables) as new lines of
        /// this sheet: without flow_id and sheet number, one page when both paging values are
        /// given.
        /// </summary>
        public virtual List<TDetailDTO> ImportVoucherOrderDetails(string voucherNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            List<TDetailDTO> lines = GetDetailDTO(GetInnerDetails(voucherNo, pageIndex, pageSize, out total)) ?? new List<TDetailDTO>();
            foreach (TDetailDTO line in lines)
            {
                line.flow_id = 0;
                line.sheet_no = null;
            }
            return lines;
        }

        /// <summary>
        /// 引单 as above; the second value (the voucher's sheet type or the branch the lines are
        /// taken for) is for the sheet services that read the voucher from elsewhere.
        /// </summary>
        public virtual List<TDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            return ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
        }

        /// <summary>
        /// 批量录入明细前的检查: lines may be added in a batch to a new sheet, or to a stored sheet
        /// (param sheetNo) that is not yet approved; the sheet services add their rules.
        /// </summary>
        public virtual bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, string operId, string branchNo, ref string msg)
        {
            string sheetNo = QueryValue(param, "sheetNo");
            if (sheetNo.Length == 0)
                return true;
            TMaster stored = Repository.Set<TMaster>().AsNoTracking().FirstOrDefault(m => m.sheet_no == sheetNo);
            if (stored == null)
            {
                msg = "单据已被删除，请刷新！";
                return false;
            }
            if (stored.approve_flag == ApproveFlag.Approved)
            {
                msg = "单据已审核，不能修改！";
                return false;
            }
            return true;
        }

        #endregion

        #region 参考信息

        /// <summary>
        /// 参考信息 of an item beside a line: its prices, its stock here and elsewhere, the last
        /// purchase prices, the quantity not yet collected and its special price.
        /// </summary>
        public virtual ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            if (string.IsNullOrEmpty(itemNo))
                throw new ArgumentNullException("itemNo");
            queryParams = queryParams ?? new Dictionary<string, object>();
            var info = new ReferenceInfoDTO { item_no = itemNo };
            t_bd_item_info item = Repository.t_bd_item_info.FirstOrDefault(i => i.item_no == itemNo);
            if (item != null)
                info.main_supcust = item.main_supcust;
            UpdatePriceInfoForReferenceInfo(info, branchNo, queryParams);
            UpdateStockInfoForReferenceInfo(info, branchNo, queryParams);
            UpdateHistoryPriceInfoForReferenceInfo(info, branchNo, queryParams);
            UpdateUncollectedForReferenceInfo(info, branchNo, itemNo, queryParams);
            GetSpecPriceForReferenceInfo(info, branchNo, itemNo, queryParams);
            return info;
        }

        /// <summary>
        /// 参考信息-价格: purchase, sale and wholesale price of the item at the branch, its
        /// distribution price from the branch's head and the supplier's contract price.
        /// </summary>
        public virtual void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            var itemNos = new List<string> { obj.item_no };
            obj.price = FirstPrice(getItemPriceBase(itemNos, loginBranchNo, "0"));
            obj.sale_price = FirstPrice(getItemPriceBase(itemNos, loginBranchNo, "2"));
            obj.base_price = FirstPrice(getItemPriceBase(itemNos, loginBranchNo, "1"));
            string supplyNo = QueryValue(queryParams, "supplyNo");
            if (!string.IsNullOrEmpty(supplyNo))
                obj.supcust_contract_price = FirstPrice(GetValidPrice(loginBranchNo, supplyNo, itemNos));
            string fromBranchNo = QueryValue(queryParams, "dBranchNo");
            if (!string.IsNullOrEmpty(fromBranchNo))
                obj.scheme_price = FirstPrice(GetSchemePrice(itemNos, loginBranchNo, fromBranchNo, loginBranchNo));
        }

        /// <summary>
        /// 参考信息-库存: the item's stock at the branch and at the other branches; with
        /// isOtherStore the stock of every branch that holds it.
        /// </summary>
        public virtual void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            string itemNo = obj.item_no;
            string branchNo = loginBranchNo ?? string.Empty;
            var rows = (from s in Repository.t_im_branch_stock
                        where s.item_no == itemNo
                        join b in Repository.t_bd_branch_info on s.branch_no equals b.branch_no into bs
                        from b in bs.DefaultIfEmpty()
                        select new { s.branch_no, b.branch_name, s.stock_qty }).ToList();
            obj.stock_qty = rows.Where(r => r.branch_no == branchNo).Sum(r => r.stock_qty ?? 0);
            obj.other_stock = rows.Where(r => r.branch_no != branchNo).Sum(r => r.stock_qty ?? 0);
            if (obj.isOtherStore)
            {
                obj.StoreStock = rows.OrderBy(r => r.branch_no)
                    .Select(r => new BranchStock { branch_no = r.branch_no, branch_name = r.branch_name, stock_qty = r.stock_qty })
                    .ToList();
            }
        }

        /// <summary>
        /// 参考信息-历史价格: the last purchase lines of the item from the chosen supplier
        /// (supplyNo) at the branch, with the date and quantity of the last one.
        /// </summary>
        public virtual void UpdateHistoryPriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            string sheetType = QueryValue(queryParams, "sheetType");
            obj.HistoryPrice = GetHistoryPrice(obj.item_no, string.IsNullOrEmpty(sheetType) ? "PI" : sheetType, QueryValue(queryParams, "supplyNo"), loginBranchNo);
            if (obj.HistoryPrice.Rows.Count > 0)
            {
                DataRow last = obj.HistoryPrice.Rows[0];
                obj.last_date = last["oper_date"] as DateTime?;
                obj.last_price = last["price"] as decimal?;
                obj.last_qty = last["real_qty"] as decimal?;
            }
        }

        /// <summary>
        /// 参考信息-未到货: what approved, still open purchase orders (PO) of the branch for the
        /// item have not yet delivered.
        /// </summary>
        public virtual void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            obj.uncollected = Repository.Database.SqlQuery<decimal?>(
                "SELECT SUM(ISNULL(d.real_qty,0) - ISNULL(d.send_qty,0)) FROM t_pm_sheet_detail d INNER JOIN t_pm_sheet_master m ON m.sheet_no = d.sheet_no" +
                " WHERE m.trans_no = 'PO' AND m.approve_flag = '1' AND ISNULL(m.order_status,'0') IN ('0','1')" +
                " AND m.branch_no = @branch_no AND d.item_no = @item_no",
                new SqlParameter("@branch_no", BranchNo ?? string.Empty),
                new SqlParameter("@item_no", itemNo ?? string.Empty)).FirstOrDefault() ?? 0;
        }

        /// <summary>参考信息-特价: the special sale price of the item in force at the branch (sale price type "X").</summary>
        public virtual void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            obj.spec_saleprice = FirstPrice(getItemPriceBase(new List<string> { itemNo }, branchNo, "X"));
        }

        /// <summary>
        /// 历史价格: the last ten approved lines of the item on sheets of this type (trans_no)
        /// of the branch, for the supplier or customer when one is given; columns sheet_no,
        /// oper_date, supcust_no, price (valid_price) and real_qty, newest first.
        /// </summary>
        protected virtual DataTable GetHistoryPrice(string itemNo, string sheetType, string supcustNo, string branchNo)
        {
            string sql = string.Format(
                "SELECT TOP 10 m.sheet_no, m.oper_date, m.supcust_no, d.valid_price AS price, d.real_qty FROM {0} d INNER JOIN {1} m ON m.sheet_no = d.sheet_no" +
                " WHERE d.item_no = @item_no AND m.trans_no = @trans_no AND m.approve_flag = '1' AND m.branch_no = @branch_no" +
                " AND (@supcust_no = '' OR m.supcust_no = @supcust_no) ORDER BY m.oper_date DESC",
                typeof(TDetail).Name, typeof(TMaster).Name);
            var table = new DataTable("HistoryPrice");
            table.Columns.Add("sheet_no", typeof(string));
            table.Columns.Add("oper_date", typeof(DateTime));
            table.Columns.Add("supcust_no", typeof(string));
            table.Columns.Add("price", typeof(decimal));
            table.Columns.Add("real_qty", typeof(decimal));
            List<ItemHistoryPriceRow> rows = Repository.Database.SqlQuery<ItemHistoryPriceRow>(sql,
                new SqlParameter("@item_no", itemNo ?? string.Empty),
                new SqlParameter("@trans_no", sheetType ?? string.Empty),
                new SqlParameter("@branch_no", branchNo ?? string.Empty),
                new SqlParameter("@supcust_no", supcustNo ?? string.Empty)).ToList();
            foreach (ItemHistoryPriceRow row in rows)
            {
                table.Rows.Add(row.sheet_no, (object)row.oper_date ?? DBNull.Value, row.supcust_no,
                    (object)row.price ?? DBNull.Value, (object)row.real_qty ?? DBNull.Value);
            }
            return table;
        }

        private sealed class ItemHistoryPriceRow
        {
            public string sheet_no { get; set; }
            public DateTime? oper_date { get; set; }
            public string supcust_no { get; set; }
            public decimal? price { get; set; }
            public decimal? real_qty { get; set; }
        }

        #endregion

        #region 工具

        /// <summary>
        /// 格式化: rounds the quantities, prices and amounts of the lines to the decimals of the
        /// quantity, price and amount formats of the settings (qty_format, price_format,
        /// amount_format; "0.00" gives two).
        /// </summary>
        protected virtual void GetListFormat(List<TDetailDTO> list)
        {
            if (list == null || list.Count == 0)
                return;
            int qty = Decimals(SysSettingSrv.GetQtyFormat());
            int price = Decimals(SysSettingSrv.GetPriceFormat());
            int amount = Decimals(SysSettingSrv.GetAmountFormat());
            foreach (TDetailDTO d in list)
            {
                d.real_qty = Round(d.real_qty, qty);
                d.large_qty = Round(d.large_qty, qty);
                d.price = Round(d.price, price);
                d.item_price = Round(d.item_price, price);
                d.cost_price = Round(d.cost_price, price);
                d.sub_amt = Round(d.sub_amt, amount);
                d.tax_amt = Round(d.tax_amt, amount);
                d.sale_amt = Round(d.sale_amt, amount);
                d.cost_amt = Round(d.cost_amt, amount);
            }
        }

        private static int Decimals(string format)
        {
            int dot = (format ?? string.Empty).IndexOf('.');
            return dot < 0 ? 0 : format.Length - dot - 1;
        }

        private static decimal? Round(decimal? value, int decimals)
        {
            return value.HasValue ? Math.Round(value.Value, decimals, MidpointRounding.AwayFromZero) : value;
        }

        /// <summary>The value of a query parameter as text, or "" when it is missing.</summary>
        protected static string QueryValue(Dictionary<string, object> queryParams, string key)
        {
            object value;
            if (queryParams == null || !queryParams.TryGetValue(key, out value) || value == null)
                return string.Empty;
            return Convert.ToString(value).Trim();
        }

        private static decimal? FirstPrice(IEnumerable<Domain.Common.Contract.PriceDTO> prices)
        {
            Domain.Common.Contract.PriceDTO first = prices == null ? null : prices.FirstOrDefault();
            return first == null ? null : first.price;
        }

        #endregion
    }
}
