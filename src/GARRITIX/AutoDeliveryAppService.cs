/*
 * Serves an automatic delivery (replenishment) screen. It looks up branches, item classes and
 * brands for the pickers. It builds raw SQL that lists candidate items, or works out suggested
 * quantities from stock targets. It then splits the chosen lines into one delivery sheet per
 * receiving branch, each saved through DOAppServiceForAutoDelivery. Operator data rights come from
 * the settings and the grant service: QueryItemCls and QueryBrands turn them into LINQ filters,
 * and GrantByClass and GrantByBrand turn the result of CheckDataGrant into SQL fragments. Raw
 * queries run in a read-uncommitted transaction inside a ROW_NUMBER wrapper, and failures come
 * back through the ref error string with a null result.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Data;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;


namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// Relies on BaseAppService for Repository and SysSettingSrv. Apart from the services created
    /// in the constructor and the day range read there, it keeps no state between calls, so each
    /// public method can be called on its own in any order.
    /// </summary>
    public class AutoDeliveryAppService : BaseAppService
    {
        #region 字段
        /// <summary>
        /// Reads system flags by variable id with a default of "0", such as send_open_branch and
        /// brand_one_level_6bit, and tells whether price data authorization is switched on.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Supplies each operator's data rights list and super-grant flag, which drive every
        /// permission filter in this class.
        /// </summary>
        private IOperGrantService _operGrant;
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Resolves branch records by number when delivery lines are split into sheets and when the
        /// pricing branch is chosen.
        /// </summary>
        private IBranchService _branchSrv;
        /// <summary>
        /// Read once in the constructor, so a setting changed later is not seen by an existing
        /// instance.
        /// </summary>
        private int _queryDayRange;
        // 定义一个单据业务服务类
        private DOAppServiceForAutoDelivery doAppService = new DOAppServiceForAutoDelivery();
        #endregion

        #region 构造函数，属性
        // 构造函数
        public AutoDeliveryAppService()
        {
            // The concrete domain services are created directly, so each instance of this service
            // owns its own copies.
            _sysSetSrv = new Domain.Admin.Implement.SysSettingService();
            _operGrant = new Domain.Admin.Implement.OperGrantService();
            _sheetNoSrv = new Domain.Common.Implement.SheetNoService();
            _branchSrv = new Domain.Bas.Implement.BranchService();
            // 报表 最大查询天数范围（0 为不限制）
            _queryDayRange = base.SysSettingSrv.ReportQueryDayRange();
        }

        /// <summary>
        /// 报表 最大查询天数范围（0 为不限制）
        /// </summary>
        public int QueryDayRange
        {
            get
            {
                // Returns the value captured at construction; 0 means reports are not limited to a
                // number of days.
                return _queryDayRange;
            }
        }
        #endregion


        #region 区域，门店关联
        /// <summary>
        /// 加载下级门店
        /// </summary>
        /// <param name="isArea">门店区域是否按登陆门店的编码为准 </param>
        /// <param name="contrainTradeTypes">强制指定门店业态类型 ， 最多可指定 2 种业态类型</param>
        /// <param name="filterTradeTypes">过滤指定的门店业态类型</param>
        /// <param name="query">源门店查询条件</param>
        /// <returns>门店列表</returns>
        public List<BranchDTO> QueryBranches(
                              string loginBranchNo, // 当前登录账号的门店
                              string loginTradeType, // 当前登录账号的门店业态类型
                              bool isArea,
                              string areaNo,
                              string clsNo,
                              string contrainTradeTypes,
                              string filterTradeTypes,
                              string query,
                              int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            // When this flag is "1" and trade types are filtered, the branch list is swapped for
            // the trade-type-5 branches found under each kept branch (see the join below).
            Boolean send_open_branch = _sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true) == "1";

            // Overwritten by the real count further down; set here because an out parameter must
            // be assigned on every path.
            total = 1;

            // 基本查询条件
            var queryBase = Repository.t_bd_branch_info
                                    .Where(b => b.IsClose != "1"); // 启用状态的

            // 关键词，编码，简称
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // Matches the keyword anywhere in the branch number or name. query, clsNo, areaNo
                // and loginBranchNo must not be null, because Trim is called on them before any
                // emptiness check.
                queryBase = queryBase
                           .Where(e => e.branch_no.Contains(query.Trim()) ||
                                       e.branch_name.Contains(query.Trim()));
            }

            // 门店类型
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Prefix match on the branch class: clsNo "01" keeps branch_clsno values "01" and
                // "0102" but not "1001".
                queryBase = queryBase.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }


            // Area mode needs both isArea and a non-blank area code; otherwise visibility follows
            // the login branch.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim())) // 门店区域
            {
                // Comparing the first areaNo.Length characters of branch_clsno with areaNo acts as
                // a prefix test: area "03" keeps "0301" and drops "0403".
                queryBase = queryBase.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                // 指定连锁店内查询
                var chainStoreBranches = Repository
                                            .t_bd_branch_info
                                            .Where(e => e.trade_type == "1")
                                            .Select(e => e.branch_no)
                                            .ToList();

                // The trade-type-1 branch numbers are loaded into memory first, so Contains
                // becomes an IN list in SQL. A branch is kept if its header is "0000" or its first
                // four characters equal one of those branch numbers.
                queryBase = queryBase
                            .Where(e => e.branch_header == "0000" ||
                                        chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
            }
            else
            {
                // --当前门店不是总店
                if (loginBranchNo.Trim() != "0000")
                {
                    // --总店或区域连锁中心 
                    if (loginTradeType == "1")
                    {
                        // A login branch of trade type 1 sees only the branches whose header is
                        // that login branch.
                        queryBase = queryBase
                                   .Where(e => e.branch_header == loginBranchNo.Trim());
                    }
                    else//--门店
                    {
                        // Any other non-"0000" login branch sees only branches whose number starts
                        // with its own four characters. For example, login "0101" sees "0101" and
                        // "010123".
                        queryBase = queryBase
                                    .Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    //--总店  
                    // -- 当前操作员非超级管理员
                    if (currentOperId != "1001")
                    {
                        // --获取连锁店的门店列表
                        var chainStoreBranches = Repository
                                                    .t_bd_branch_info
                                                    .Where(e => e.trade_type == "1")
                                                    .Select(e => e.branch_no)
                                                    .ToList();

                        // At branch "0000" every operator except "1001" gets the same
                        // header-or-chain restriction as area mode; operator "1001" gets no
                        // restriction here.
                        queryBase = queryBase
                                    .Where(e => e.branch_header == "0000" ||
                                                chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                    }
                }
            }

            // 排除业态类型为 0 的门店
            queryBase = queryBase.Where(r => r.trade_type != "0");

            // 强制指定门店业态类型
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // contrainTradeTypes is split on '|', so "1|5" keeps only branches of trade type
                // "1" or "5".
                List<string> arr = contrainTradeTypes.Split('|').ToList();
                queryBase = queryBase.Where(s => arr.Contains(s.trade_type));
            }

            // 过滤门店业态类型
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // filterTradeTypes uses the same '|' format, but the listed trade types are
                // removed instead of kept.
                List<string> arr = filterTradeTypes.Split('|').ToList();

                // Joining on trimmed branch numbers against branch rows whose trade type is not in
                // arr drops every branch of a filtered trade type, while the rows themselves stay
                // those of queryBase.
                queryBase =
                   from q1 in queryBase
                   join r in Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4) || true) &&
                        !arr.Contains(t.trade_type)) on q1.branch_no.Trim() equals r.branch_no.Trim()
                   select q1;

                // 配送中心单独控制
                if (send_open_branch)
                {
                    // Selects b, not a, so each remaining branch is replaced by the trade-type-5
                    // branches whose first four characters equal its number. The result then holds
                    // those sub-branches rather than the original ones.
                    queryBase =
                  from a in queryBase
                  join b in Repository.t_bd_branch_info.Where(t => t.trade_type.Equals("5")) on a.branch_no.Trim() equals b.branch_no.Substring(0, 4).Trim()
                  select b;
                }

            }


            // Candidate supplier branches for the left join below; rows with a null or empty
            // number are excluded so they cannot match.
            var baseQueryBranchs = from s in Repository.t_bd_branch_info
                                   where (s.branch_no != "" && s.branch_no != null)
                                   select s;

            // 关联配出门店信息
            var resultBranchs =
                   from t in queryBase
                   join b in baseQueryBranchs on t.apply_branch_no equals b.branch_no into left1
                   from l1 in left1.DefaultIfEmpty()
                   select new BranchDTO
                   {
                       // Because of DefaultIfEmpty, apply_branch_no and apply_branch_name come out
                       // null when a branch has no matching supplier branch row.
                       id = t.branch_no,
                       name = t.branch_name,
                       man = t.branch_man,
                       tel = t.branch_tel,
                       apply_branch_no = l1.branch_no,
                       apply_branch_name = l1.branch_name
                   };

            // Counts every match before paging, so total is the full size while the list may hold
            // only one page.
            total = resultBranchs.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: page 3 with size 20 skips 40 rows and takes 20. The order
                // by id is applied only when paging, so an unpaged list has no defined order.
                resultBranchs = resultBranchs.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }


            // The query only runs against the database here; everything above just composes it.
            var resultBranchList = resultBranchs.ToList();

            return resultBranchList;
        }
        #endregion

        #region 商品类别查询
        /// <summary>
        /// 加载分类
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<ItemClassDTO> QueryItemCls(string currentOperId, string strClsNo, string strClsQuery, int? pageIndex, int? pageSize, out int total)
        {
            // Every predicate in this list is combined with AND, either by Repository.Query or by
            // the Where loop in the grant branch.
            List<Expression<Func<t_bd_item_cls, bool>>> list = new List<Expression<Func<t_bd_item_cls, bool>>>();


            // 单据分类
            if (!string.IsNullOrEmpty(strClsNo.Trim()))
            {
                // Keeps the class itself, or classes whose non-empty parent starts with strClsNo.
                // For "01" that means "01" plus any class whose parent is "01" or "0102".
                list.Add(p => p.item_clsno.Equals(strClsNo.Trim()) ||
                              (p.cls_parent.StartsWith(strClsNo.Trim()) && !(p.cls_parent == null ? "" : p.cls_parent).Equals("")));
            }
            // 基础查询条件
            if (!string.IsNullOrEmpty(strClsQuery.Trim()))
            {
                // Keyword match on the class code or name.
                list.Add(p => p.item_clsno.Contains(strClsQuery.Trim()) || p.item_clsname.Contains(strClsQuery.Trim()));
            }
            // Limits results to one- or two-character class codes, the two upper levels of the
            // class tree.
            list.Add(p => p.item_clsno.Length == 1 || p.item_clsno.Length == 2);


            // 权限处理
            var useGrant = false;
            string[] data_grant = null;  // 授权的类型列表
            // Rights are looked at only when the operator is not "1001" and price data
            // authorization is on; otherwise the plain query path is used.
            if (currentOperId.Trim() != "1001" && _sysSetSrv.UsePriceDataAuthorization())
            {
                // 获取操作员权限信息 
                List<DataRight> list2 = _operGrant.GetDataRights(currentOperId.Trim());

                // Only the first right in the list is checked. If it is a BlackList, the grant
                // table is used; a WhiteList or All first entry leaves the query unrestricted.
                if (list2 != null && list2.Count > 0)
                {
                    if (list2[0].dataRightType == DataRightType.BlackList)
                    {
                        data_grant = list2[0].typeList.ToArray();
                        useGrant = true;
                    }
                }
                else
                {
                    // An operator with no rights at all also goes through the grant table, so they
                    // see only classes that have grant rows for them, and with no such rows they
                    // see nothing.
                    useGrant = true;
                }
            }

            IQueryable<t_bd_item_cls> query = null;

            if (useGrant)
            {
                // 授权表
                var queryr = Repository.t_sys_oper_data_grant.AsQueryable()
                             .Where(e => e.data_grant == "1" &&
                                         e.data_type == "0" &&
                                         e.oper_id == currentOperId.Trim());

                // A cross join with the operator's class grant rows (data_type "0", data_grant
                // "1"). It keeps classes whose code starts with a granted data_no, so a class
                // matched by two grant rows appears twice.
                query = from j in Repository.t_bd_item_cls.AsQueryable()
                        from r in queryr
                        where j.item_clsno.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                        select j;
                
                // 开始授权
                total = 0;
                if (list != null)
                {
                    // Drops null predicates before they are applied, since Where would not accept
                    // a null expression.
                    list = list.Where(w => w != null).ToList();

                    foreach (Expression<Func<t_bd_item_cls, bool>> qw in list)
                    {
                        query = query.Where(qw);
                    }
                }

                // total is counted only when paging is requested; without paging it stays 0 on
                // this path.
                if (pageIndex.HasValue && pageSize.HasValue) // 需要分页数据
                {
                    // 取总记录数
                    total = query.Count();
                }

                // Sorting before Skip/Take gives paging a stable order by class code.
                query = query.OrderBy(e => e.item_clsno);

                if (pageIndex.HasValue && pageSize.HasValue) // 需要分页数据
                {
                    query = query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }

            }
            else
            {
                // Hands the predicate list, item_clsno as sort key, and the paging values to
                // Repository.Query, which also fills total.
                query = Repository.Query(list, e => e.item_clsno, true, pageIndex, pageSize, out total); ;
            }

            // Repeats the length rule already in the predicate list, so it removes no further
            // rows, and then projects to the id/name/parent DTO.
            var queryResult =
              query.Where(c => c.item_clsno.Length == 1 || c.item_clsno.Length == 2).Select(c =>
                                         new ItemClassDTO
                                         {
                                             id = c.item_clsno,
                                             name = c.item_clsname,
                                             pid = c.cls_parent
                                         });

            // Runs the query; pid holds the parent code so the client can build the tree.
            var returnQuery = queryResult.ToList();

            return returnQuery;
        }
        #endregion

        #region 商品品牌查询
        /// <summary>
        /// 加载品牌
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<ItemBrandDTO> QueryBrands(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            // Predicates here are likewise ANDed by either Repository.Query or the Where loop
            // below.
            List<Expression<Func<t_bd_item_brand, bool>>> list = new List<Expression<Func<t_bd_item_brand, bool>>>();


            // 基础查询条件
            if (!string.IsNullOrEmpty(queryText.Trim()))
            {
                // Keyword match on the brand code or brand name.
                list.Add(p => p.item_brand.Contains(queryText.Trim()) || p.item_brandname.Contains(queryText.Trim()));
            }
            // Unless brand_one_level_6bit is "1", only one- or two-character brand codes are
            // listed; with "1", brands of every length are allowed.
            if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true) != "1")
            {
                list.Add(p => p.item_brand.Length == 1 || p.item_brand.Length == 2);
            }

            // 权限处理
            var useGrant = false;
            string[] data_grant = null;  // 授权的类型列表
            // Same gate as the class query: operator "1001" or disabled authorization skips all
            // rights checks.
            if (currentOperId.Trim() != "1001" && _sysSetSrv.UsePriceDataAuthorization())
            {
                // 获取操作员权限信息 
                List<DataRight> list2 = _operGrant.GetDataRights(currentOperId.Trim());

                if (list2 != null && list2.Count > 0)
                {
                    // Unlike the class query, brands switch to the grant table only when the first
                    // right is a WhiteList, and an operator with no rights is not restricted here.
                    if (list2[0].dataRightType == DataRightType.WhiteList)
                    {
                        data_grant = list2[0].typeList.ToArray();
                        useGrant = true;
                    }
                }
            }

            IQueryable<t_bd_item_brand> query = null;

            if (useGrant)
            {
                // 授权表
                var queryr = Repository.t_sys_oper_data_grant.AsQueryable()
                             .Where(e => e.data_grant == "1" &&
                                         e.data_type == "1" &&
                                         e.oper_id == currentOperId.Trim());

                // Cross join with the operator's brand grant rows (data_type "1"), kept by prefix,
                // so one brand can repeat once per matching grant row.
                query = from j in Repository.t_bd_item_brand.AsQueryable()
                        from r in queryr
                        where j.item_brand.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                        select j;
                
                // 开始授权
                total = 0;
                if (list != null)
                {
                    // Null predicates are removed before each remaining one is applied with Where.
                    list = list.Where(w => w != null).ToList();

                    foreach (Expression<Func<t_bd_item_brand, bool>> qw in list)
                    {
                        query = query.Where(qw);
                    }
                }

                // On this path total is only counted when both paging values are given.
                if (pageIndex.HasValue && pageSize.HasValue) // 需要分页数据
                {
                    // 取总记录数
                    total = query.Count();
                }

                // A fixed order by brand code is needed so that Skip/Take give consistent pages.
                query = query.OrderBy(e => e.item_brand);

                if (pageIndex.HasValue && pageSize.HasValue) // 需要分页数据
                {
                    // 1-based paging: page 2 with size 10 skips 10 rows.
                    query = query.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }

            }
            else
            {
                // Delegates filtering, ordering by item_brand, and paging to Repository.Query,
                // which sets total.
                query = Repository.Query(list, e => e.item_brand, true, pageIndex, pageSize, out total); ;
            }
             
            // Projects to the id/name DTO before the final length filter, which therefore tests
            // id.
            var queryResult = query.Select(c => new ItemBrandDTO { id = c.item_brand, name = c.item_brandname });

            // The setting is read a second time here, so both checks use the same flag read at
            // almost the same moment.
            var ProjectTaskType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

            // 品牌非 6 位一级时只取前两级
            if (ProjectTaskType != "1")
            {

                // Applies the same one- or two-character rule as the predicate list when brands
                // are not single-level six-character codes.
                queryResult = queryResult.Where(c => c.id.Length == 1 || c.id.Length == 2);

            }

            // The query only runs here.
            var returnQuery = queryResult.ToList();

            return returnQuery;
        }
        #endregion


        #region 选择商品查询方法


        /// <summary>
        /// 加载选择商品列表
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<AutoDeliveryItemDTO> LoadSelectItems(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, ref string error)
        {
            // The list starts empty, but any failure below makes the method return null, so
            // callers must check for null.
            List<AutoDeliveryItemDTO> list = new List<AutoDeliveryItemDTO>();
            // Assigned first so the out parameter is set even when an exception jumps to the
            // catch.
            total = 0;

            try
            {
                // These three values only feed the permission helpers. Each falls back to an empty
                // string or false when its key is missing.
                string currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
                string currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
                bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;


                // The row-number window is fixed at 0 to int.MaxValue, so every row the SQL
                // returns is kept, and total equals the returned row count.
                int? from = 0;
                int? to = int.MaxValue;
                // Passed to GetParams, which uses it as the end time when the requested end date
                // is today or later.
                DateTime? date = DateTime.Now;

                // sql拼接
                string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

                // 参数化查询
                List<SqlParameter> parameters = GetParams(conditions, date);

                // 默认排序字段
                var defaultSort = GetDefaultSort();

                // 选中的排序字段
                string _OrderByColumn = string.Empty;

                // 排序查询条件
                if (conditions.ContainsKey("filter"))
                    _OrderByColumn = GridFilter.Checked(conditions["filter"].ToObject<string>());

                // GetSqlString always returns text, so this guard only protects overridden
                // versions that might return nothing.
                if (string.IsNullOrEmpty(sql))
                {
                    throw new ArgumentNullException("sql查询语句", Message.ArgNull);
                }

                // 分页条件
                int _RowIndexFrom = (from != null && to != null) ? from.Value : -1;
                int _RowIndexTo = (from != null && to != null) ? (to.Value - from.Value + 1) : -1;
                // 默认排序方式
                string _DefaultSort = defaultSort;


                // The filtered SQL becomes CTE det. ret numbers its rows by the default sort,
                // ascending, and adds any GridFilter condition as an extra AND; the outer SELECT
                // then keeps rn inside from..to. With the fixed values this appends " AND rn >= 0
                // AND rn <= 2147483647". ARITHABORT is switched on only around this batch.
                string sqlForPage = string.Format(@"set ARITHABORT ON;  WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5} ; set ARITHABORT OFF ",
                                                        sql,
                                                        _DefaultSort,
                                                        "ASC",
                                                        !string.IsNullOrEmpty(_OrderByColumn) ? string.Format("AND {0}", _OrderByColumn) : "",
                                                        from.HasValue ? string.Format(" AND rn >= {0}", from.Value) : "",
                                                        to.HasValue ? string.Format(" AND rn <= {0}", to.Value) : "");

                // 读未提交事务
                var _dbContextTransaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
                // The inner try ends the transaction on both paths; the outer catch then turns any
                // exception into the error message.
                try
                {
                    // The parameters come from GetParams. The SQL refers to @beginDate, @endDate,
                    // @branch_no and @apply_branch_no, so a missing condition key leaves an
                    // undeclared variable, and SQL Server rejects the batch.
                    DbRawSqlQuery<AutoDeliveryItemDTO> queryItems = Repository.Database.SqlQuery<AutoDeliveryItemDTO>(sqlForPage, parameters.ToArray());
                    // ToList runs the raw query and maps columns onto AutoDeliveryItemDTO by name.
                    list = queryItems.ToList();


                    //--计算总记录数
                    total = list.Count();

                    // Committing only closes the read-uncommitted transaction; this batch writes
                    // nothing.
                    _dbContextTransaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back before rethrowing, so the outer catch sees the same exception
                    // while the transaction is already closed.
                    _dbContextTransaction.Rollback();
                    throw e;
                }
                finally
                {
                    // The finally disposes the transaction whether commit or rollback ran.
                    if (_dbContextTransaction != null)
                        _dbContextTransaction.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Every failure, including a database error, becomes a message in error together
                // with a null return rather than an exception.
                error = ex.Message;
                return null;
            }

            return list;
        }

        /// <summary>
        /// 获取拼接好的sql字符串(只附带条件筛选，不进行排序和分页)
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When true, only items with positive sales in the date range are listed, and a class
            // selection becomes mandatory (see below).
            bool autoFlag = conditions.ContainsKey("autoFlag") ? conditions["autoFlag"].ToObject<bool>() : false; // 是否按有销售的商品配货
            // When the key is missing, "000001" is used; the value only serves the trade-type
            // lookup near the end, while the SQL itself uses the @apply_branch_no parameter.
            string branch_stock = conditions.ContainsKey("apply_branch_no") ? SIConverter.TryStr(conditions["apply_branch_no"]) : "000001"; // 调出门店

            // Changes how many leading characters of a branch number are used to group receiving
            // stock and targets.
            bool send_open_branch = _sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true).Equals("1");

            // For example, with the flag on, stock for "010101" and "010102" is grouped separately
            // under six characters; with it off, both fall under "0101".
            int branchCodes = send_open_branch ? 6 : 4;//--门店代码长度

            // SQL拼接
            StringBuilder sqlStr = new StringBuilder();

            // Base query with one row per item. dy sums DY sheet quantities for the receiving
            // branch in the date range. sale is POS quantity plus POS send quantity minus POS
            // returns plus SO quantity. st_out is stock at the supplying branch, st_in is
            // receiving stock grouped by prefix, and tg gives summed max/min targets. st_out and
            // st_in join on item number alone. The WHERE keeps only items with positive supplying
            // stock, and garritix_qty starts at 0 for the user to fill in.
            sqlStr.Append(@"
select
st_out.branch_no as out_branch_no,
item.item_no, item.item_name, item.item_size,
0.00 as garritix_qty, isnull(dy.dy_qty,0.00) as dy_qty, isnull(sale.sale_qty,0.00) as sale_qty,
isnull(st_out.stock_qty,0.00) as out_stock, isnull(st_in.stock_qty,0.00) as in_stock, isnull(tg.max_qty,0.00) as max_qty,
isnull(tg.min_qty,0.00) as min_qty,
item.item_subno, item.item_clsno, item.unit_no, item.item_brand, '' as memo

from t_bd_item_info as item

left join (
	select pm_mt.branch_no, pm_dt.item_no, cast(sum(pm_dt.real_qty) as numeric(16,4)) as dy_qty
	from t_pm_sheet_master as pm_mt inner join t_pm_sheet_detail as pm_dt on pm_mt.sheet_no = pm_dt.sheet_no
	where pm_mt.work_date between @beginDate and @endDate
		and trans_no = 'DY' and pm_mt.branch_no like @branch_no
	group by pm_mt.branch_no, pm_dt.item_no
 ) as dy on dy.branch_no like @branch_no and dy.item_no = item.item_no

left join  ( --销售数量
	select s.branch_no,s.item_no,
	cast(sum(isnull(s.pos_qty,0) + isnull(s.pos_send_qty,0) - isnull(s.pos_ret_qty,0) + isnull(s.so_qty,0)) as numeric(16,4)) as sale_qty
	from t_da_jxc_daysum as s
	where s.oper_date between @beginDate and @endDate and s.branch_no like @branch_no
	group by s.branch_no,s.item_no
) as sale on sale.branch_no like @branch_no and sale.item_no = item.item_no

left join ( --调出机构库存
	select branch_no as branch_no,st.item_no, cast(sum(st.stock_qty) as numeric(16,4)) as stock_qty
	from t_im_branch_stock as st
	inner join t_bd_item_info as i on i.item_no = st.item_no
	where st.branch_no like @apply_branch_no
	group by branch_no ,st.item_no
) as st_out on st_out.item_no = item.item_no

left join ( --调入机构库存
	select left(branch_no," + branchCodes + @") as branch_no,st.item_no, cast(sum(st.stock_qty) as numeric(16,4)) as stock_qty
	from t_im_branch_stock as st
	inner join t_bd_item_info as i on i.item_no = st.item_no
	where st.branch_no like @branch_no + '%'
	group by left(branch_no," + branchCodes + @") ,st.item_no
) as st_in on st_in.item_no = item.item_no

left join ( --调入机构上限
	select left(branch_no," + branchCodes + @") as branch_no,item_no,
	cast(sum(st.max_qty) as numeric(16,4)) as max_qty, cast( sum(st.min_qty) as numeric(16,4)) as min_qty
	from t_im_stock_target as st
	where st.branch_no like @branch_no + '%'
	group by left(branch_no," + branchCodes + @") ,item_no
) as tg on tg.branch_no like @branch_no and tg.item_no = item.item_no

where 1=1
	and st_out.stock_qty > 0
");
            // 查询方式
            string id = conditions.ContainsKey("id") ? conditions["id"].ToObject<string>() : "";
            // type chooses which item column id filters on; an unknown or missing type adds no
            // filter.
            string type = conditions.ContainsKey("type") ? conditions["type"].ToObject<string>() : "";
            // An empty id becomes the wildcard "%". Single quotes are doubled because id is
            // written into the SQL as a literal.
            id = id == "" ? "%" : id.Trim().Replace("'", "''");
            // For example, type "cls" with id "01" appends " and item.item_clsno like '01%' ".
            // "supply" uses LIKE without a trailing %, so it matches exactly unless id itself
            // holds wildcards.
            switch (type)
            {
                case "cls":
                    sqlStr.AppendFormat(" and item.item_clsno like '{0}%' ", id);
                    break;
                case "brand":
                    sqlStr.AppendFormat(" and item.item_brand like '{0}%' ", id);
                    break;
                case "supply":
                    sqlStr.AppendFormat(" and item.main_supcust like '{0}' ", id);
                    break;
                default:
                    break;
            }

            // Requires positive sales; items with no sales row fail this test because their
            // sale_qty is null.
            if (autoFlag)
            {
                sqlStr.Append(" and sale.sale_qty > 0 ");
            }

            // 商品分类处理
            List<ItemClassDTO> classes = conditions.ContainsKey("class") ? conditions["class"].ToObject<List<ItemClassDTO>>() : new List<ItemClassDTO>();
            // A class key whose value is null gives a null list and adds no filter; a missing key
            // gives an empty list, which matters when autoFlag is set.
            if (classes != null)
            {
                if (classes.Count > 0)
                {
                    // Each class id is trimmed and has its quotes doubled before it is placed in
                    // an IN list.
                    string[] arr = classes.Select(r => r.id.Trim().Replace("'", "''")).ToArray();
                    // With ids "01" and "2", an item passes when left(clsno,2) or left(clsno,1) is
                    // in ('01','2'), so "0105" and "2301" both match.
                    string str = @" and ( left(item.item_clsno,2) in ('" + String.Join("','", arr) + @"') or left(item.item_clsno,1) in ('" + String.Join("','", arr) + @"') ) ";
                    sqlStr.Append(str);
                }
                // 按销售配货又没有选商品分类时，不返回数据
                else if (autoFlag)
                {
                    // Sales-based selection with no class chosen appends an always-false
                    // condition, so the result is empty.
                    sqlStr.Append(" and 1 = 2 ");
                }
            }

            // 权限增加商品柜组过滤
            string clsGrantSql = GrantByClass("item", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The class and brand grant fragments each start with " AND", or are empty, so they
            // can be appended as they are.
            sqlStr.Append(clsGrantSql);

            // 权限增加商品品牌过滤
            string brandGrantSql = GrantByBrand("item", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlStr.Append(brandGrantSql);

            // 业态限制
            string  directsql = string.Empty;

            // Looks up the supplying branch by its first four characters, so branch_stock must
            // have at least four characters.
            t_bd_branch_info branch = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();

            // A supplying branch of trade type "0" allows items whose direct value is 0 or 2;
            // trade type "2" allows only 2. Any other trade type, or no branch found, adds no
            // restriction.
            if (branch?.trade_type == "0")
            {
                directsql = "0,2";
            }
            if (branch?.trade_type == "2")
            {
                directsql = "2";
            }
            if (!string.IsNullOrEmpty(directsql))
            {
                sqlStr.Append(" and item.direct in (" + directsql + ") ");
            }

            // The text has no ORDER BY or paging; LoadSelectItems wraps it for both.
            return sqlStr.ToString();

        }

        /// <summary>
        /// 获取参数化查询的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time">当前时间</param>
        /// <returns></returns>
        protected virtual List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Only conditions that are present and non-blank become parameters; the rest are left
            // out.
            List<SqlParameter> paramsList = new List<SqlParameter>();

            // A non-blank beginDate that still converts to null falls back to 1900-01-01 00:00.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begindate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begindate.HasValue)
                    beginTime = begindate.Value;
                paramsList.Add(new SqlParameter("@beginDate", beginTime));
            }
            // endDate follows the same rule, with 9999-01-01 as the fallback when it converts to
            // null.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? enddate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (enddate.HasValue)
                {
                    // 结束日期不早于今天时，取当前时间
                    if (DateTime.Compare(enddate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    // 不在当前日期范围
                    else
                    {
                        endTime = enddate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramsList.Add(new SqlParameter("@endDate", endTime));
            }
            // Used in LIKE comparisons in the SQL, so it may carry % or _ wildcards.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            // Also used with LIKE against supplying branch stock.
            if (conditions.ContainsKey("apply_branch_no") && !string.IsNullOrEmpty(conditions["apply_branch_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@apply_branch_no", conditions["apply_branch_no"].ToObject<string>().Trim()));
            }

            return paramsList;
        }

        /// <summary>
        /// 获取默认排序的字段
        /// </summary>
        /// <returns></returns>
        protected virtual string GetDefaultSort()
        {
            // The ROW_NUMBER order in LoadSelectItems; a subclass may return another column list
            // that exists in the base query.
            return "item_no";
        }
        #endregion

        #region 计算商品查询方法


        /// <summary>
        /// 加载计算商品列表
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">当前页设置的记录数</param>
        /// <param name="total">总记录数</param>
        /// <returns>计算商品列表</returns>
        public List<AutoDeliveryTargetDTO> LoadCalculateItems(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total, ref string error)
        {
            // Like LoadSelectItems, this returns null and fills error on any failure.
            List<AutoDeliveryTargetDTO> list = new List<AutoDeliveryTargetDTO>();

            total = 0;

            try
            {
                // 取当前操作员所在分支机构的业态
                string currentBranchTradeType = conditions.ContainsKey("currentBranchTradeType") ? conditions["currentBranchTradeType"].ToObject<string>() : "";
                // 取当前操作员所属区域
                string currentAreaNo = conditions.ContainsKey("currentAreaNo") ? conditions["currentAreaNo"].ToObject<string>() : "";
                // 当前门店是否是区域
                bool isAreaLogin = conditions.ContainsKey("isAreaLogin") ? conditions["isAreaLogin"].ToObject<bool>() : false;


                // Defaults to an empty string, but the trade-type lookup later takes Substring(0,
                // 4) of it, so it must have at least four characters or the call ends in an error.
                var apply_branch_no = conditions.ContainsKey("apply_branch_no") ? conditions["apply_branch_no"].ToObject<string>() : "";
                // The window is fixed as in LoadSelectItems, so all rows are returned and total is
                // the row count.
                int? from = 0;
                int? to = int.MaxValue;
                DateTime? date = DateTime.Now;

                // The prefix length that groups target and receiving stock rows, matched against
                // the branch ids put into #tmp_branchlist.
                int branchCodes = _sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true).Equals("1") ? 6 : 4;//--门店代码长度

                string _CreateTemporaryTable = string.Empty;

                // 临时表：门店、类别、品牌
                StringBuilder sbCreate = new StringBuilder();
                // The session temp tables are created in the same batch as the query and dropped
                // at its end. The three lists below fill them.
                sbCreate.Append(" create table #tmp_branchlist ( branch_no varchar(20) );");
                sbCreate.Append(" create table #tmp_itemclslist ( item_clsno varchar(20) );");
                sbCreate.Append(" create table #tmp_itembrandlist ( item_brand varchar(20) );");

                // Each selected branch id is trimmed, its quotes are doubled, and it is inserted
                // as one row. With no branches the table stays empty, and the inner join on
                // targets returns nothing.
                List<BranchDTO> branches = conditions.ContainsKey("branches") ? conditions["branches"].ToObject<List<BranchDTO>>() : new List<BranchDTO>();
                if (branches != null && branches.Count > 0)
                {
                    branches.ForEach(b =>
                    {
                        sbCreate.AppendFormat(" insert into #tmp_branchlist (branch_no) values ( '{0}' ); ", b.id.Trim().Replace("'", "''"));
                    });

                }

                // Class ids chosen on the screen; they are matched later against the first one or
                // two characters of every class code.
                List<ItemClassDTO> itemclasslist = conditions.ContainsKey("class") ? conditions["class"].ToObject<List<ItemClassDTO>>() : new List<ItemClassDTO>();

                if (itemclasslist != null && itemclasslist.Count > 0)
                {
                    itemclasslist.ForEach(b =>
                    {
                        sbCreate.AppendFormat(" insert into #tmp_itemclslist (item_clsno) values ( '{0}' ); ", b.id.Trim().Replace("'", "''"));
                    });

                }



                // Brand ids chosen on the screen; they are matched exactly or by prefix, depending
                // on brand_one_level_6bit.
                List<ItemBrandDTO> itembrandlist = conditions.ContainsKey("brands") ? conditions["brands"].ToObject<List<ItemBrandDTO>>() : new List<ItemBrandDTO>();

                if (itembrandlist != null && itembrandlist.Count > 0)
                {
                    itembrandlist.ForEach(b =>
                    {
                        sbCreate.AppendFormat(" insert into #tmp_itembrandlist (item_brand) values ( '{0}' ); ", b.id.Trim().Replace("'", "''"));
                    });

                }


                // 拼查询语句的sql
                StringBuilder sqlStr = new StringBuilder();
                // The inner join to tg limits rows to items that have targets under a selected
                // branch prefix. bd maps each grouped prefix back to a branch row with the same
                // number. adv_qty is the shortfall against the maximum: max 50 with stock 12 gives
                // 38, and max 10 with stock 15 gives 0. Next, a row is kept only when receiving
                // stock is missing or below the minimum.
                sqlStr.Append(@"
select
	st_out.branch_no as out_branch_no,
	bd.branch_no,
    bd.branch_name,
    item.item_no,
    item.item_name,
    item.unit_no,
    item.item_size,
	(case when isnull(tg.max_qty,0.00) > isnull(st_in.stock_qty,0.00) then isnull(tg.max_qty,0.00) - isnull(st_in.stock_qty,0.00) else 0.00 end) as adv_qty,
	0.00 as garritix_qty,
    tg.max_qty,
	tg.min_qty,
	isnull(st_in.stock_qty,0.00) as in_stock,
	isnull(st_out.stock_qty,0.00) as out_stock
from t_bd_item_info as item
inner join ( --调入机构上限，下限
	select
		left(branch_no," + branchCodes + @") as branch_no,item_no,
		cast(sum(st.max_qty) as numeric(16,4)) as max_qty,
		cast( sum(st.min_qty) as numeric(16,4)) as min_qty
	from t_im_stock_target as st
	where left(st.branch_no," + branchCodes + @") in (select branch_no from #tmp_branchlist)
	group by left(branch_no," + branchCodes + @") ,item_no
) as tg on tg.item_no = item.item_no
inner join (
	select
		branch_no,(case when isnull(apply_branch_no,'')='' then '0000' else apply_branch_no end) as apply_branch_no, branch_name
	from t_bd_branch_info) as bd on bd.branch_no = tg.branch_no
left join ( --调出仓库库存
	select
		branch_no as branch_no,st.item_no, cast(sum(st.stock_qty) as numeric(16,4)) as stock_qty
	from t_im_branch_stock as st
	inner join t_bd_item_info as i on i.item_no = st.item_no
	where st.branch_no like @apply_branch_no
	group by branch_no ,st.item_no
) as st_out on st_out.item_no = item.item_no
left join ( --调入机构库存
	select
		left(branch_no," + branchCodes + @") as branch_no,st.item_no, cast(sum(st.stock_qty) as numeric(16,4)) as stock_qty
	from t_im_branch_stock as st
	inner join t_bd_item_info as i on i.item_no = st.item_no
	where left(st.branch_no," + branchCodes + @") in (select branch_no from #tmp_branchlist)
	group by left(branch_no," + branchCodes + @") ,st.item_no
) as st_in on st_in.branch_no = bd.branch_no and st_in.item_no = item.item_no
where 1=1
	and st_out.stock_qty > 0
");

                // 调入机构库存低于下限
                sqlStr.Append(" and ( st_in.stock_qty is null or st_in.stock_qty < isnull(tg.min_qty,0) ) ");

                // 按类别品牌过滤 
                var ProjectTaskType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                // An item passes when its class matches a chosen class prefix OR its brand matches
                // a chosen brand. If a temp table is empty, its side is false; if both are empty,
                // no rows come back.
                sqlStr.AppendLine(" and (");
                sqlStr.AppendLine(" item.item_clsno in (select item_clsno from t_bd_item_cls as cls where ( left(cls.item_clsno,2) in (select item_clsno from #tmp_itemclslist) or left(cls.item_clsno,1) in (select item_clsno from #tmp_itemclslist) ) ) ");
                sqlStr.AppendLine(" or ");
                // With brand_one_level_6bit "1" brands must match exactly; otherwise the first two
                // or first one characters are matched, as for classes.
                if (ProjectTaskType == "1")
                {
                    sqlStr.AppendLine(" item.item_brand in (select item_brand from t_bd_item_brand as cls where ( cls.item_brand in (select item_brand from #tmp_itembrandlist) ) ) ");
                }
                else
                {
                    sqlStr.AppendLine(" item.item_brand in (select item_brand from t_bd_item_brand as cls where ( left(cls.item_brand,2) in (select item_brand from #tmp_itembrandlist) or left(cls.item_brand,1) in (select item_brand from #tmp_itembrandlist) ) ) ");
                }
                // Closes the class-or-brand group so the permission fragments below are ANDed with
                // the whole group.
                sqlStr.Append(")");

                // 权限增加商品柜组过滤
                string clsGrantSql = GrantByClass("item", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                // The same class and brand permission fragments as in GetSqlString are appended
                // here.
                sqlStr.Append(clsGrantSql);

                // 权限增加商品品牌过滤
                string brandGrantSql = GrantByBrand("item", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                sqlStr.Append(brandGrantSql);


                // 业态限制
                string directsql = string.Empty;

                // Same trade-type rule as in GetSqlString, looked up from the first four
                // characters of apply_branch_no.
                t_bd_branch_info branch = Repository.t_bd_branch_info.Where(t => t.branch_no == apply_branch_no.Substring(0, 4)).FirstOrDefault();

                if (branch?.trade_type == "0")
                {
                    directsql = "0,2";
                }
                if (branch?.trade_type == "2")
                {
                    directsql = "2";
                }
                if (!string.IsNullOrEmpty(directsql))
                {
                    sqlStr.Append(" and item.direct in (" + directsql + ") ");
                }


                // 查询语句
                string sql = sqlStr.ToString();

                // 参数化查询
                List<SqlParameter> parameters = new List<SqlParameter>();
                // Only @apply_branch_no is referenced by this SQL, so it is the only parameter.
                // Without it the query fails and the failure is reported through error.
                if (conditions.ContainsKey("apply_branch_no") && !string.IsNullOrEmpty(conditions["apply_branch_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@apply_branch_no", conditions["apply_branch_no"].ToObject<string>().Trim()));
                }

                // 默认排序字段
                string defaultSort = "branch_no,item_no";

                // 选中的排序字段
                string _OrderByColumn = string.Empty;

                // 排序查询条件
                if (conditions.ContainsKey("filter"))
                    _OrderByColumn = GridFilter.Checked(conditions["filter"].ToObject<string>());

                // Always non-empty here, since the text was just built.
                if (string.IsNullOrEmpty(sql))
                {
                    throw new ArgumentNullException("sql查询语句", Message.ArgNull);
                }

                // 分页条件
                int _RowIndexFrom = (from != null && to != null) ? from.Value : -1;
                int _RowIndexTo = (from != null && to != null) ? (to.Value - from.Value + 1) : -1;
                // 默认排序方式
                string _DefaultSort = defaultSort;


                // The same det/ret wrapper as in LoadSelectItems; {0}..{5} are filled just below.
                string sqlForPage = @"
set ARITHABORT ON;
WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2}) AS rn, * FROM det WHERE 1=1 {3} )
SELECT * FROM ret WHERE 1=1 {4} {5} ;
set ARITHABORT OFF; ";

                // Rows are numbered by branch_no then item_no, and the optional GridFilter
                // condition is ANDed inside ret.
                sqlForPage = string.Format(sqlForPage,
                                sql,
                                _DefaultSort,
                                "ASC",
                                !string.IsNullOrEmpty(_OrderByColumn) ? string.Format("AND {0}", _OrderByColumn) : "",
                                from.HasValue ? string.Format(" AND rn >= {0}", from.Value) : "",
                                to.HasValue ? string.Format(" AND rn <= {0}", to.Value) : "");

                // The CREATE/INSERT statements must come first in the same batch, so the temp
                // tables exist when the SELECT runs.
                sqlForPage = string.Format("{0} ; {1}", sbCreate.ToString(), sqlForPage);

                // The drops follow the SELECT in the same batch; the mapped result is the one
                // SELECT result set.
                sqlForPage = string.Format("{0} drop table #tmp_branchlist; ", sqlForPage);
                sqlForPage = string.Format("{0} drop table #tmp_itemclslist; ", sqlForPage);
                sqlForPage = string.Format("{0} drop table #tmp_itembrandlist; ", sqlForPage);


                // 读未提交事务
                var _dbContextTransaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
                try
                {
                    // The whole batch runs as one command, and the SELECT's columns are mapped
                    // onto AutoDeliveryTargetDTO by name.
                    DbRawSqlQuery<AutoDeliveryTargetDTO> queryItems = Repository.Database.SqlQuery<AutoDeliveryTargetDTO>(sqlForPage, parameters.ToArray());
                    list = queryItems.ToList();

                    if (list != null && list.Count > 0)
                    {
                        list.ForEach(r =>
                        {
                            // The editable delivery quantity starts at the computed shortfall; for
                            // example, adv_qty 38 gives garritix_qty 38.
                            r.garritix_qty = r.adv_qty;
                        });
                    }

                    //--计算总记录数
                    total = list.Count();

                    // Commit only ends the read-uncommitted transaction; the temp tables were
                    // already dropped by the batch.
                    _dbContextTransaction.Commit();
                }
                catch (Exception e)
                {
                    // Rolls back, then rethrows to the outer catch, which returns null with the
                    // message.
                    _dbContextTransaction.Rollback();
                    throw e;
                }
                finally
                {
                    if (_dbContextTransaction != null)
                        _dbContextTransaction.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Callers tell failure apart from an empty result by the null return.
                error = ex.Message;
                return null;
            }

            return list;
        }
        #endregion

        #region 权限(柜组、品牌都需权限过滤)

        /// <summary>
        /// Returns an " AND ..." fragment to add to raw SQL, or an empty string when operator is
        /// "1001", the super-grant flag is set, or authorization is off. The conditions, branch,
        /// trade-type and area arguments are not read here.
        /// </summary>
        protected virtual string GrantByClass(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 取完整类别代码的前几位授权
            bool superGrant = _operGrant.SuperGrant_flag(currentOperId);
            // For example, "item" and "item_clsno" give "item.item_clsno".
            string colunmNameString = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder sbSql = new StringBuilder();

            // Both rights lookups below run before the authorization flag is checked, although
            // their results matter only when it is on.
            if ((currentOperId != "1001") && (!superGrant))
            {
                // 是否启用权限，启用后查询类别权限
                // 权限查询
                DataRightType type;
                string grantData;
                bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
                // 判断授权操作员是否授予了数据权限
                bool checkDataGrantSetting = this.CheckDataGrant(currentOperId, out type, out grantData);
                // 判断是否启用权限
                if (usePriceDataAuthorization)
                {
                    // 判断账号是否授予权限
                    if (checkDataGrantSetting)
                    {
                        // 柜组权限只开放黑名单类型
                        if (type == DataRightType.BlackList)
                        {
                            // For a BlackList right, keeps rows whose first two or first one
                            // characters are in grantData. With grantData "'01','2'", codes "0105"
                            // and "2301" pass. WhiteList and All rights add nothing.
                            sbSql.AppendFormat(" AND (left({0},2) IN({1}) OR left({0},1) IN({1})) ", colunmNameString, grantData);
                        }
                    }
                    else
                    {
                        // An operator with no data rights at all gets an always-false condition,
                        // so no items are listed.
                        sbSql.Append(@" AND 1=2");
                    }
                }

            }

            return sbSql.ToString();

        }

        /// <summary>
        /// Same gating as GrantByClass; here only a WhiteList right narrows the rows, and an
        /// operator with no rights also gets an always-false condition.
        /// </summary>
        protected virtual string GrantByBrand(string tableAlias, string columnAlias, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool superGrant = _operGrant.SuperGrant_flag(currentOperId);
            // Gives the qualified column, such as "item.item_brand", used in the fragments below.
            string colunmNameString = string.Format("{0}.{1}", tableAlias, columnAlias);
            StringBuilder sbSql = new StringBuilder();

            if ((currentOperId != "1001") && (!superGrant))
            {
                // 是否启用权限，启用后查询类别权限
                // 权限查询
                DataRightType type;
                string grantData;
                bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
                // 判断授权操作员是否授予了数据权限
                bool checkDataGrantSetting = this.CheckDataGrant(currentOperId, out type, out grantData);
                // 判断是否启用权限
                if (usePriceDataAuthorization)
                {
                    // 判断账号是否授予权限
                    if (checkDataGrantSetting)
                    {
                        // 品牌权限只开放白名单类型
                        if (type == DataRightType.WhiteList)
                        {
                            // Decides whether brand grants are compared with whole codes or with
                            // one- or two-character prefixes.
                            string ProjectTaskType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                            if (ProjectTaskType == "1")
                            {
                                // Exact IN match for single-level brand codes.
                                sbSql.AppendFormat(" AND ({0} IN({1})) ", colunmNameString, grantData);
                            }
                            else
                            {
                                // Prefix match, in the same form as the class fragment.
                                sbSql.AppendFormat(" AND (left({0},2) IN({1}) OR  left({0},1) IN({1})) ", colunmNameString, grantData);
                            }
                        }
                    }
                    else
                    {
                        // 授予权限，但是没有权限范围
                        sbSql.Append(@" AND 1=2");
                    }
                }
            }

            return sbSql.ToString();

        }

        /// <summary>
        /// 是否启用数据权限
        /// </summary>
        /// <returns></returns>
        protected virtual bool UsePriceDataAuthorization()
        {
            // Separated out so a subclass can change when permissions apply without touching the
            // fragment builders.
            return _sysSetSrv.UsePriceDataAuthorization();
        }

        /// <summary>
        /// 检查操作员是否授予了数据权限
        /// </summary>
        /// <param name="operId">操作员</param>
        /// <param name="type">权限名单类型</param>
        /// <param name="grantData">授权的数据（已加引号，逗号分隔）</param>
        /// <returns>是否授予了数据权限</returns>
        protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // The defaults returned when nothing narrows the rights: type All and no grant data.
            type = DataRightType.All;
            grantData = string.Empty;

            List<DataRight> rights = _operGrant.GetDataRights(operId);

            // No rights at all returns false, which the callers turn into an always-false SQL
            // condition.
            if (!rights.Any())
            {
                return false;
            }

            // 存在全部权限时不做限制
            if (!rights.Any(e => e.dataRightType == DataRightType.All))
            {
                // Runs only when no right is of type All; if one is, the result is true with type
                // All, which adds no filter. Otherwise the last White or BlackList with values
                // decides, and lists with no values are skipped.
                foreach (DataRight right in rights)
                {
                    if (right.dataRightType == DataRightType.WhiteList)
                    {
                        if (right.typeList.Count > 0)
                        {
                            type = DataRightType.WhiteList;
                            // Values are quoted with quotes doubled, and null becomes an empty
                            // literal: ["01","A'B"] gives "'01','A''B'".
                            List<string> values = right.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                            grantData = string.Join(",", values);
                        }
                    }
                    if (right.dataRightType == DataRightType.BlackList)
                    {
                        if (right.typeList.Count > 0)
                        {
                            type = DataRightType.BlackList;
                            // Same quoting for a BlackList; if a later BlackList follows a
                            // WhiteList, it overwrites both type and grantData.
                            List<string> values = right.typeList.Select(e => string.Format("'{0}'", (e ?? string.Empty).Replace("'", "''"))).ToList();
                            grantData = string.Join(",", values);
                        }
                    }
                }
            }

            // true even when every list was empty, in which case the type stays All and callers
            // add no filter.
            return true;
        }

        #endregion


        #region 调度单保存
        /// <summary>
        /// 调度单保存
        /// </summary>
        /// <param name="conditions">界面传入参数</param>
        /// <param name="CurrentOperId">当前操作员代码</param>
        /// <param name="CurrentBranchNo">当前门店代码</param>
        /// <param name="flag">操作结果</param>
        /// <param name="error">操作失败原因</param>
        /// <returns></returns>
        public List<AutoDeliverySheetDTO> SheetSave(Dictionary<string, JToken> conditions, string CurrentOperId, string CurrentBranchNo, out bool flag, ref string error)
        {
            // Gathers the numbers of the saved sheets; on an exception the sheets saved so far are
            // still returned.
            List<AutoDeliverySheetDTO> sheets = new List<AutoDeliverySheetDTO>();

            try
            {
                //取量来源，[1:按销售取量;2:按库存取量;3:一件按箱取量]
                string deliverytype = conditions.ContainsKey("deliverytype") ? conditions["deliverytype"].ToObject<string>() : "1";
                // Passed to CompleteItemInfo for every line.
                bool takeIntege = conditions.ContainsKey("takeIntege") ? conditions["takeIntege"].ToObject<bool>() : false;

                // 配出门店
                string out_branch_no = conditions.ContainsKey("out_branch_no") ? conditions["out_branch_no"].ToObject<string>() : "";

                // 取得明细列表
                List<AutoDeliveryDetailDTO> details = conditions.ContainsKey("items") ? conditions["items"].ToObject<List<AutoDeliveryDetailDTO>>() : new List<AutoDeliveryDetailDTO>();

                // 单据主表，有可能一次性保存多张，将明细通过branch_no分组分出对应的单据
                var entitys = ConvertItemsToEntitys(deliverytype, out_branch_no, CurrentOperId, CurrentBranchNo, details, takeIntege);

                // Sheets are saved one by one, each with its own SaveSheet call. The loop stops at
                // the first null result and returns null with flag false, leaving error as
                // SaveSheet filled it.
                foreach (var entity in entitys)
                {
                    // The same detail list is passed in two argument positions.
                    var pdetails = entity.details;

                    // 保存一张单据
                    var sheet = doAppService.SaveSheet(entity.master,
                                                       entity.details, 
                                                       pdetails, 
                                                       null, 
                                                       null,
                                                       CurrentOperId, 
                                                       string.Empty, 
                                                       CurrentBranchNo,
                                                       string.Empty, 
                                                       ref error,
                                                       null);

                    // A null result means this sheet failed; sheets saved earlier in the loop are
                    // not reported back in that case.
                    if (sheet == null)
                    {
                        flag = false;
                        return null;
                    }

                    // Only the sheet number is returned for each saved sheet.
                    sheets.Add(new AutoDeliverySheetDTO() { sheet_no = sheet.sheet_no });
                }

                // Reached only when every sheet was saved.
                flag = true;
            }
            catch (Exception e)
            {
                // Any exception while building or saving sets flag false and the message; the
                // method then returns the partial sheet list rather than null.
                flag = false;
                error = e.Message;
            }

            return sheets;
        }

        /// <summary>
        /// Groups the submitted lines by receiving branch, builds one master per branch, and
        /// converts and completes the detail lines. It then prices each line from a pricing branch
        /// chosen by trade types. With a null or empty list it returns an empty list.
        /// </summary>
        private List<AutoDeliveryEntityDTO> ConvertItemsToEntitys(string deliverytype, string out_branch_no, string currentOperId, string currentBranchNo, List<AutoDeliveryDetailDTO> list, bool takeIntege)
        {
            List<AutoDeliveryEntityDTO> dtos = new List<AutoDeliveryEntityDTO>();

            if (list != null && list.Count > 0)
            {
                string txt_memo = string.Empty;

                // deliverytype "1" marks the sheets as sales-based; any other value marks them as
                // built from stock targets.
                if (deliverytype == "1")
                {
                    txt_memo = "按销售数量生成";
                }
                else
                {
                    txt_memo = "按库存指标生成";
                }

                // 按门店分单
                var branches = list.GroupBy(r => r.branch_no).Select(r1 => r1.Key).ToList();
                // Each distinct branch_no among the lines becomes one sheet.
                if (branches != null && branches.Count > 0)
                {
                    // The login branch is kept so currentBranchNo can be reset at the start of
                    // every pass.
                    string loginBranchNo = currentBranchNo;
                    foreach (var branch in branches)
                    {
                        // The pricing rules below may overwrite currentBranchNo with the supplier
                        // prefix; this reset stops that value leaking into the next branch.
                        currentBranchNo = loginBranchNo;
                        // The receiving branch number is taken from the record that GetBranchInfo
                        // returns.
                        var d_branch_info = _branchSrv.GetBranchInfo(branch);

                        // 配出门店（供应商）
                        var branch_no = out_branch_no;

                        // 配入门店
                        var d_branch_no = d_branch_info.branch_no;

                        // Holds one master and its detail lines for a single sheet.
                        AutoDeliveryEntityDTO dto = new AutoDeliveryEntityDTO();

                        // 单据头
                        dto.master = this.CreateDoMasterDto(d_branch_no, branch_no, currentOperId, currentOperId, txt_memo, currentBranchNo);


                        // 按门店分单
                        var details = list.FindAll(v => v.branch_no == branch).OrderBy(x => x.item_no);

                        // 单据明细
                        List<AutoDeliveryDetailDTO> details2 = new List<AutoDeliveryDetailDTO>();
                        // Count() runs the sorted sequence once, and ToList then runs it again.
                        if (details != null && details.Count() > 0)
                        {
                            details2 = details.ToList();
                        }
                        // Converts to sheet detail rows numbered from 1.
                        dto.details = this.ConvertItemsToDTOs(details2);

                        #region 补全商品信息

                        // Item data is filled per line, with memo cleared first.
                        foreach (var det in dto.details)
                        {
                            // Holds the same object as det, so changes land in dto.details.
                            DODetailDTO pdetail = det;

                            pdetail.memo = "";

                            // takeIntege is forwarded unchanged to CompleteItemInfo.
                            doAppService.CompleteItemInfo(pdetail, takeIntege);
                        }

                        #endregion


                        //是否反向取价
                        bool fromoutbranch = false;

                        //查看是否实施xd
                        IDOSetting doSetting = new DOSetting();
                        // The pricing branch is switched only when this setting is on and the
                        // login branch starts with "0000".
                        if (doSetting.GarritixInOut())
                        {
                            // Needs currentBranchNo to have at least four characters.
                            if (currentBranchNo.Trim().Substring(0, 4) == "0000")
                            {
                                // When the supplier's prefix differs from the login prefix, three
                                // receiving/supplier trade-type pairs price from the supplier
                                // prefix: 2/2 or 3/3; 0 with a supplier of 3 or 8; and 3 with 8
                                // either way. Every other pair keeps the login branch.
                                if (out_branch_no.Trim().Substring(0, 4) != currentBranchNo.Trim().Substring(0, 4))
                                {
                                    //门店类型
                                    var branch_no_info = _branchSrv.GetBranchInfo(d_branch_no.Trim().Substring(0, 4));
                                    // Both branches are looked up by their first four characters,
                                    // so both numbers must have at least four characters.
                                    var branch_out_no_info = _branchSrv.GetBranchInfo(out_branch_no.Trim().Substring(0, 4));

                                    //商超之间互不分货
                                    if (branch_no_info.trade_type == "2" && branch_out_no_info.trade_type == "2" ||
                                        branch_no_info.trade_type == "3" && branch_out_no_info.trade_type == "3")
                                    {
                                        // Same-type pairs 2/2 and 3/3 use the supplier's first
                                        // four characters as the pricing branch.
                                        currentBranchNo = out_branch_no.Trim().Substring(0, 4);
                                    }

                                    //直营可以给加盟商分货
                                    if (branch_no_info.trade_type == "0" &&
                                        (branch_out_no_info.trade_type == "3" || branch_out_no_info.trade_type == "8"))
                                    {
                                        // A trade-type-0 receiving branch with a supplier of type
                                        // 3 or 8 also prices from the supplier prefix.
                                        currentBranchNo = out_branch_no.Trim().Substring(0, 4);
                                    }

                                    //业态3与业态8之间进行XD，查找专区的价格

                                    if (branch_no_info.trade_type == "3" && branch_out_no_info.trade_type == "8" ||
                                        branch_no_info.trade_type == "8" && branch_out_no_info.trade_type == "3")
                                    {
                                        // Pairs of trade types 3 and 8, in either direction,
                                        // likewise price from the supplier prefix.
                                        currentBranchNo = out_branch_no.Trim().Substring(0, 4);
                                    }
                                }
                                else
                                {
                                    // When the supplier shares the login prefix, the two branch
                                    // arguments of GetSchemePrice are swapped below.
                                    fromoutbranch = true;
                                }
                            }
                        }


                        // Each line is priced separately, with one price lookup and one price-base
                        // lookup per item.
                        foreach (var det in dto.details)
                        {

                            var pdetail = det;

                            // 价格
                            var priceInfo = doAppService.GetSchemePrice(new List<string>() { pdetail.item_no },
                                                                    fromoutbranch ? branch_no : d_branch_no,
                                                                    fromoutbranch ? d_branch_no : branch_no,
                                                                    currentBranchNo);

                            //进价
                            var priceBase = doAppService.getItemPriceBase(new List<string>() { pdetail.item_no }, currentBranchNo, "2");

                            if (priceInfo.Any())
                            {
                                // The first price returned is used, and the amount is price times
                                // quantity: 2.5 × 12 gives 30. With no price, both fields keep the
                                // values CompleteItemInfo left.
                                pdetail.price = priceInfo.First().price;
                                pdetail.sub_amt = pdetail.price * pdetail.real_qty;
                            }

                            // 设置进价
                            if (priceBase.Any())
                            {
                                // sale_price takes the first price-base value when one exists.
                                pdetail.sale_price = priceBase.First().price;
                            }

                            // Finishes price fields for the receiving branch group key.
                            doAppService.CompletePriceInfoForPos(pdetail, branch);
                        }

                        // The sheet is added after every line has been priced.
                        dtos.Add(dto);
                    }
                }
            }

            // Holds one entry per distinct receiving branch, in the order of first appearance in
            // the list.
            return dtos;
        }

        /// <summary>
        /// 根据单据头信息创建DOMasterDTO
        /// </summary>
        /// <param name="d_branch_no">配入门店</param>
        /// <param name="branch_no">配出门店</param>
        /// <param name="order_man">订货人</param>
        /// <param name="operId">操作员</param>
        /// <param name="memo">备注</param>
        /// <param name="branch_flag">分支机构</param>
        /// <returns></returns>
        private DOMasterDTO CreateDoMasterDto(string d_branch_no, string branch_no, string order_man, string operId, string memo, string branch_flag)
        {
            // oper_date is stamped when the master is built, not when it is saved, and voucher_no
            // is left empty.
            DOMasterDTO mt = new DOMasterDTO
            {
                // --配出门店/供应商
                branch_no = branch_no,


                d_branch_no = d_branch_no,


                //--订货人 
                order_man = order_man,

                //--制单人员 
                oper_id = operId,

                //--制单日期 
                oper_date = DateTime.Now,

                //--供应商提供的编码
                voucher_no = string.Empty,

                //--备注 
                memo = memo,

                //--分支机构代码
                branch_flag = branch_flag
            };

            // The sheet-number and status fields are not set here; only the fields listed above
            // are filled.
            return mt;
        }

        /// <summary>
        /// 转换计算商品数据为单据明细
        /// </summary>
        /// <param name="dtos"></param>
        /// <returns></returns>
        private List<DODetailDTO> ConvertItemsToDTOs(List<AutoDeliveryDetailDTO> dtos)
        {
            // Keeps the input order; CompleteItemInfo later fills the remaining item fields.
            List<DODetailDTO> details = new List<DODetailDTO>();

            // Row ids start at 1 because index is incremented before use.
            int index = 0;

            foreach (var item in dtos)
            {
                index++;

                // The edited garritix_qty becomes the sheet quantity.
                DODetailDTO detail = new DODetailDTO
                {
                    item_no = item.item_no,
                    real_qty = item.garritix_qty,
                    item_name = item.item_name,
                    unit_no = item.unit_no,

                    item_barcode = item.item_barcode,

                };

                // --生产日期
                DateTime produce_date;
                // The date is sent through ToString and TryParse, so a missing or unreadable value
                // becomes null rather than an error.
                if (DateTime.TryParse(item.produce_date.ToString(), out produce_date))
                {
                    detail.produce_date = produce_date;
                }
                else
                {
                    detail.produce_date = null;
                }

                // 有效日期
                DateTime valid_date;
                // Same conversion for the valid date.
                if (DateTime.TryParse(item.valid_date.ToString(), out valid_date))
                {
                    detail.valid_date = valid_date;
                }
                else
                {
                    detail.valid_date = null;
                }

                // Gives 1, 2, 3… in list order, which the caller sorted by item number.
                detail.row_id = Convert.ToDecimal(index);

                details.Add(detail);
            }

            return details;
        }
        #endregion

        #region 调度门店
        /// <summary>
        /// 调度门店查询
        /// </summary>
        /// <param name="branch_no">用来检索设置的门店</param>
        /// <param name="total">总记录数</param>
        /// <returns>返回设置的分类信息</returns>
        public List<ImAutoplanSetDTO> QueryAutoDeliverySettings(string branch_no, string CurrentOperId, out int total)
        {
            // Assigned first; an exception leaves the method without returning a list.
            total = 0;

            // SQL拼接
            StringBuilder sql = new StringBuilder();
            // Lists one- and two-character classes with their weekly schedule flags for the given
            // branch; a missing schedule row reads as 0 for each day.
            sql.Append(@"select
cls.item_clsno,cls.item_clsname,
isnull(s.monday,0) as monday,
isnull(s.tuesday,0) as tuesday,
isnull(s.wednesday,0) as wednesday,
isnull(s.thursday,0) as thursday,
isnull(s.friday,0) as friday,
isnull(s.saturday,0) as saturday,
isnull(s.sunday,0) as sunday
from t_bd_item_cls as cls
left join t_im_autoplan_set as s on cls.item_clsno = s.item_clsno and s.branch_no = @branch_no
where len(cls.item_clsno) in (1,2) ");

            // The condition on today's column also drops classes with no schedule row, because a
            // null never equals '1'. On a Monday, for example, only classes with monday = '1' are
            // returned.
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    sql.Append(" and s.friday = '1' ");
                    break;
                case DayOfWeek.Monday:
                    sql.Append(" and s.monday = '1' ");
                    break;
                case DayOfWeek.Saturday:
                    sql.Append(" and s.saturday = '1' ");
                    break;
                case DayOfWeek.Sunday:
                    sql.Append(" and s.sunday = '1' ");
                    break;
                case DayOfWeek.Thursday:
                    sql.Append(" and s.thursday = '1' ");
                    break;
                case DayOfWeek.Tuesday:
                    sql.Append(" and s.tuesday = '1' ");
                    break;
                case DayOfWeek.Wednesday:
                    sql.Append(" and s.wednesday = '1' ");
                    break;
                default:
                    // Reached only for a value outside the seven days, and it returns no rows.
                    sql.Append(" and '2' = '1' ");
                    break;
            }

            // 读未提交事务
            var _dbContextTransaction = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            // Unlike the load methods, failures here are rethrown to the caller instead of being
            // turned into an error string.
            try
            {
                // 参数化查询
                List<SqlParameter> parameters = new List<SqlParameter>();
                // A null branch number becomes an empty string, which matches no schedule row, so
                // the result is empty.
                parameters.Add(new SqlParameter("@branch_no", branch_no ?? string.Empty));

                DbRawSqlQuery<ImAutoplanSetDTO> dtos = Repository.Database.SqlQuery<ImAutoplanSetDTO>(sql.ToString(), parameters.ToArray());
                List<ImAutoplanSetDTO> list = dtos.ToList();

                // Commit comes before counting; total is simply the number of rows read.
                _dbContextTransaction.Commit();

                total = list != null ? list.Count() : 0;

                return list;
            }
            catch (Exception e)
            {
                _dbContextTransaction.Rollback();
                // Rolls back, then rethrows the exception to the caller.
                throw e;
            }
            finally
            {
                if (_dbContextTransaction != null)
                    _dbContextTransaction.Dispose();
            }
        }
        #endregion
    }
}
