/*
 * Builds an item-by-store quantity report. For approved sheets with trans_no 'DY' in a date range,
 * it sums real_qty per item, supplier and store, then pivots the stores into columns named qty_
 * plus the store code. QueryBranch decides which stores a login may see. That one list drives the
 * grid columns in GetGridColumnsDynamic, the PIVOT column list in GetSqlString and the total
 * columns in GetDynamicSumSqlString, so the three line up only when given the same login values.
 * GetSqlString writes only @-placeholders for the dates and for the store, item class and supplier
 * filters. GetParams fills them from the same condition keys, so a filter added to one must also
 * be added to the other.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// The overrides supply the pivot query, its parameters, the default sort and the per-store
    /// total columns. GetSumSqlString returns null, while the totals are built in
    /// GetDynamicSumSqlString.
    /// </summary>
    public class FindGoodsTableAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// 检查查询条件供应商编码是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository repository = new EvmetorRepository();
            string text_sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // Null arguments are sent as empty strings, so a null flag matches only rows whose
            // flag is empty. The result is true when at least one row matches both the number and
            // the flag.
            List<t_bd_supcust_info> list_supcust = repository.Database.SqlQuery<t_bd_supcust_info>(text_sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (list_supcust.Count == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// 获取商品分类
        /// </summary>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<t_bd_item_cls> QueryItemCls(DateTime beginDate, DateTime endDate)
        {
            EvmetorRepository repository = new EvmetorRepository();
            // Returns every row of the item class table, with no filter.
            List<t_bd_item_cls> list = repository.t_bd_item_cls.Select(c => c).ToList();
            return list;
        }

        /// <summary>
        /// 查询门店
        /// </summary>
        /// <param name="loginBranchNo"></param>
        /// <param name="loginTradeType"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="currentOperId"></param>
        /// <returns></returns>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            EvmetorRepository repository = new EvmetorRepository();
            // The base set is stores whose IsClose is not "1" and whose trade_type is not "5".
            // Every branch below only narrows this set.
            var query = repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.trade_type != "5");
            // Area login: when isArea is set and areaNo is not blank, only stores whose
            // branch_clsno begins with the trimmed area code remain. For example, area "01" keeps
            // class codes "01" and "0102". areaNo must not be null here, because Trim is called on
            // it before the emptiness check.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                query = query.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                List<string> list_areaBranchNos = repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

            }
            else
            {
                // A login code other than "0000" keeps stores whose first four characters of
                // branch_no equal that code. For trade type "1" the set also gains stores headed
                // by the login code and every store of trade type "0" or "2".
                if (loginBranchNo.Trim() != "0000")
                {
                    //门店登陆
                    if (loginTradeType == "1")
                    {
                        query = query.Where(e =>
                            (e.branch_no.Substring(0, 4) == loginBranchNo.Trim())
                             || (e.branch_header == loginBranchNo.Trim())
                             || e.trade_type == "0" || e.trade_type == "2");
                    }
                    else
                    {
                        query = query.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    // At login code "0000", operator "1001" keeps the whole base set. Any other
                    // operator sees only stores headed by "0000" that are not trade type "1" and
                    // whose four-character prefix is not the code of any trade-type-"1" store.
                    if (currentOperId != "1001")
                    {
                        //总部其他职员登陆并且不是员工码登陆
                        List<string> chainStoreBranches = repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                        //过滤连锁门店，不包括区域
                        query = query.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));

                    }
                }
            }
           
            var query2 = repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null);
            // A left join links each visible store to the store named in its apply_branch_no, so
            // stores without one still appear, with empty apply fields. query2 leaves out rows
            // with a null or empty branch_no, so blank apply codes never match.
            var query3 = query.GroupJoin(query2, t => t.apply_branch_no, b => b.branch_no, (t, left1) => new { t, left1 })
                .SelectMany(x => x.left1.DefaultIfEmpty(), (x, l1) => new BranchDTO()
            {
                id = x.t.branch_no,
                name = x.t.branch_name,
                man = x.t.branch_man,
                tel = x.t.branch_tel,
                apply_branch_no = l1.branch_no,
                apply_branch_name = l1.branch_name,
            });
            return query3.ToList();
        }
        /// <summary>
        /// 动态获取表头
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            // Returns null for a missing or empty dictionary, and also when no store is visible.
            // beginDate and endDate must be present, because the indexer throws on a missing key.
            if (dic == null || dic.Count <= 0) return null;//如果参数不存在，返回null
            string loginBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            string loginTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            // isArea is false when the key is absent or null; otherwise TryBool on the value's
            // text decides. Absent string keys stay null.
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null && dic["isArea"].ToString().TryBool();
            string areaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            string currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;
            DateTime beginTime, endTime;
            beginTime = Convert.ToDateTime(dic["beginDate"].ToString());
            endTime = Convert.ToDateTime(dic["endDate"].ToString());
            endTime = endTime.AddHours(23);
            endTime = endTime.AddMinutes(59);
            endTime = endTime.AddSeconds(59);

            List<BranchDTO> list = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId);
            if (list == null || list.Count <= 0) return null;

            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            cols.Add(new GridColumnDTO() { flag = "FindGoodsTable", field = "item_no", title = "货号", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 1 });
         
            cols.Add(new GridColumnDTO() { flag = "FindGoodsTable", field = "item_name", title = "商品名称", width = 100, align = "left", halign = "center", formatter = "", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 2 });
           
            // Adds one quantity column per visible store, in the order QueryBranch returns them.
            // The field name matches the alias GetSqlString gives that store's pivoted sum: store
            // " 0001" named "East" gives field qty_0001 titled "East数量".
            list.ForEach(p => cols.Add(new GridColumnDTO() { flag = "FindGoodsTable", field = "qty_" + p.id.Trim(), title = p.name.Trim() + "数量", width = 100, align = "left", halign = "center", formatter = "qty", editor = "", sortable = true, hidden = false, checkbox = false, isPrint = "1", styler = "", orderIndex = 3 }));

            return cols;
        }
        
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the per-store select columns, {1} the bracketed store codes for PIVOT
            // ... IN, and {2} the extra AND filters. The inner query sums real_qty per item,
            // supplier and store over sheets with approve_flag '1' and order_status other than
            // '5', where oper_date lies between @beginDate and @endDate. PIVOT turns each store's
            // sum into its own column, and the outer GROUP BY collapses the rows to one per item
            // and supplier.
            string sql_top = @"
SELECT  item_no, item_name,supcust_no,sup_name {0} FROM 
(
select b.item_no,b.item_name,
e.supcust_no,e.sup_name,
d.branch_no,
SUM(a.real_qty) as real_qty
from t_pm_sheet_detail a inner join t_bd_item_info b on a.item_no=b.item_no
inner join t_pm_sheet_master c on a.sheet_no=c.sheet_no
inner join t_bd_branch_info d on d.branch_no=c.branch_no
inner join t_bd_supcust_info e on e.supcust_no=b.main_supcust
where c.trans_no='DY'
and (ISNULL(c.order_status,'')<>'5') and c.approve_flag='1'
and c.oper_date>=@beginDate and c.oper_date<=@endDate
  {2} 
group by b.item_no,b.item_name,d.branch_no,e.supcust_no,e.sup_name
) a 
 PIVOT (SUM(real_qty) FOR branch_no IN ({1}))  a          
        GROUP BY  item_no, item_name,supcust_no,sup_name
       ";
            StringBuilder sb = new StringBuilder();
            string strWhere1 = string.Empty;  //动态门店数量
            string strWhere2 = string.Empty; //动态门店列
            string itemcls = string.Empty;
            DateTime beginTime;
            DateTime endTime;
            beginTime = conditions["beginDate"].ToObject<DateTime>();
            endTime = conditions["endDate"].ToObject<DateTime>();
            endTime = endTime.AddHours(23);
            endTime = endTime.AddMinutes(59);
            endTime = endTime.AddSeconds(59);

            List<BranchDTO> list = this.QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId); //当前登陆能查看的门店
            if (list != null && list.Count > 0)
            {
                if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    // @item_clsno holds the class code as a prefix with '%'; see GetParams.
                    sb.Append("  and b.item_clsno like @item_clsno ");
                }
                {
                    // For stores "0001" and "0002", strWhere1 becomes " ,ISNULL(SUM([0001]),0) AS
                    // qty_0001  ,ISNULL(SUM([0002]),0) AS qty_0002 ", and strWhere2 becomes
                    // "[0001],[0002]" once the TrimEnd below removes the last comma. ISNULL shows
                    // 0 instead of NULL for a store with no rows for an item.
                    list.ForEach(p => strWhere1 += " ," + "ISNULL(SUM([" + p.id.Trim() + "]),0) AS qty_" + p.id.Trim() + " ");
                    list.ForEach(p => strWhere2 += "[" + p.id.Trim() + "],");
                }
                strWhere2 = strWhere2.TrimEnd(',').ToString();
            }
            // 获取查询条件值

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // main_supcust is compared with LIKE. GetParams binds @supcust_no either as a
                // prefix ending in '%' or as the exact code taken from a leading [code].
                sb.Append("  and b.main_supcust like @supcust_no ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店编号
            {
                // The store filter is a prefix match on the sheet's branch. It narrows the rows,
                // but the pivot columns still cover every visible store.
                sb.Append(" AND c.branch_no LIKE @branch_no  ");
            }
            // The slots are filled by position, so strWhere1, strWhere2 and the filters must stay
            // in the order of {0}, {1} and {2}.
            string text_sql = string.Format(sql_top, strWhere1, strWhere2,sb.ToString());
            return text_sql;
        }
        
        protected override string GetSumSqlString()
        { return null; }
        protected override string GetDefaultSort()
        {
            // item_no is a column of the outer select, so it is valid as the sort key.
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // Missing or blank dates fall back to fixed early and late bounds. This way @beginDate
            // and @endDate are always bound, because the SQL always references both.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // 获取查询条件值      
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue) beginDate = date.Value;
            }
            paramList.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    DateTime date1 = date.Value;
                    DateTime date2 = DateTime.Now;
                    // If the end date is today or later and a time is passed in, that time becomes
                    // the upper bound. Otherwise the bound is that day at 23:59:59: an end date at
                    // midnight becomes 23:59:59 of the same day. The comparison is against today's
                    // date at midnight, so any time on today's date counts as today.
                    if (DateTime.Compare(date1, date2.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        date = date.Value;
                        date = date.Value.AddHours(23);
                        date = date.Value.AddMinutes(59);
                        endDate = date.Value.AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The appended '%' makes the store and item class filters prefix matches: "00"
                // matches every code that begins with "00".
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // IndexOf('[') == 0 requires the text to start with '['. For "[1000]TTT",
                // IndexOf(']') is 5, so Substring(1, 4) yields "1000", which is bound without '%'
                // so LIKE must match the whole code. Any other text, such as "10", is bound as
                // "10%".
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1); //字符串包含  [生产企业】时不带%号，如[1000]TTT会匹配到[1003]TTT
                    paramList.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    paramList.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }

            return paramList;
        }

        /// <summary>
        /// 根据门店动态获取合计列
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="whereCondition"></param>
        /// <returns></returns>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            string currentOperId = string.Empty;
            string loginBranchNo = string.Empty; //登陆门店
            string loginTradeType = string.Empty; //登陆门店属性
            bool isArea = false; //是否区域经理登陆
            string areaNo = string.Empty; //区域经理登陆所属区域
            // With no whereCondition, every login value stays empty and isArea stays false when
            // QueryBranch is called.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }
            DateTime beginTime, endTime;
            beginTime = conditions["beginDate"].ToObject<DateTime>();
            endTime = conditions["endDate"].ToObject<DateTime>();
            endTime = endTime.AddHours(23);
            endTime = endTime.AddMinutes(59);
            endTime = endTime.AddSeconds(59);

            List<BranchDTO> list = QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId); //当前登陆能查看的门店
            // When no store is visible the method returns an empty string, not null.
            if (list == null || list.Count <= 0) return string.Empty;

            string sumColumns = " ";
            string branch_no = string.Empty;
            // This is the same branch_no condition that GetParams turns into a LIKE prefix, so the
            // StartsWith below limits the totals to the stores that filter can return.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店编号
            {
                branch_no = conditions["branch_no"].ToObject<string>().Trim();
            }
            if (!string.IsNullOrEmpty(branch_no))
            {
                // When a store filter is given, only the visible stores whose code starts with it
                // are summed.
                foreach (BranchDTO branch in list.Where(b => b.id.Trim().StartsWith(branch_no)))
                {
                    // For visible stores "0001" and "0101" with filter "00", only " SUM(qty_0001)
                    // AS qty_0001," is added. The names refer to the qty_ aliases produced by
                    // GetSqlString.
                    sumColumns += " SUM(qty_" + branch.id.Trim() + ") AS qty_" + branch.id.Trim() + ",";
                }
            }
            else
            {
                foreach (BranchDTO branch in list)
                {
                    sumColumns += " SUM(qty_" + branch.id.Trim() + ") AS qty_" + branch.id.Trim() + ",";
                }
            }
            // Removes the trailing comma, leaving for example "  SUM(qty_0001) AS qty_0001,
            // SUM(qty_0002) AS qty_0002", with the leading space from the initial value.
            sumColumns = sumColumns.TrimEnd(',');
            return sumColumns;
        }
    }
}
