/*
 * Builds the SQL text and parameters for a per-store sales report that shows net sold quantity and
 * amount per item and store between two dates. GetSqlString assembles a query template with two
 * format slots. Slot {0} takes the ORDER BY clause and slot {1} takes branch and data-permission
 * predicates, and both are filled in one string.Format at the end. GetParams binds the values the
 * text refers to: @beginDate and @endDate from the date conditions, @branch_no always, and @search
 * only when a search term is given. RptSaleQueryByStoreDTO holds one result row, and its property
 * names equal the query's column aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSaleQueryByStoreAppservice : BasePhoneReportAppService<RptSaleQueryByStoreDTO>
    {
        /// <summary>
        /// 获取要查询的sql语句
        /// </summary>
        /// <param name="conditions">前端传递过来的过滤条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sql = "";
            // dataWhere collects every predicate that lands in slot {1}, and orderWhere holds the
            // text for slot {0}; both are inserted together at the final string.Format.
            var dataWhere = new StringBuilder();
            var orderWhere = new StringBuilder();
            var sqlBuild = new StringBuilder();
            OperGrantService operSrv = new OperGrantService();

            // Net figures are sales minus returns, with each side wrapped in ISNULL, so sale_qty
            // 10 with ret_qty NULL gives 10. The outer ISNULL turns an empty SUM into 0. Rows join
            // the branch table on the first four characters of rm.branch_no, so longer branch
            // codes roll up under their four-character store. The date test compares a
            // 'yyyy-mm-dd' string with datetime values, so each day is tested at its midnight.
            sqlBuild.Append(@"SELECT rm.item_no,item.item_name,ISNULL(SUM(ISNULL(rm.sale_qty,0)-ISNULL(rm.ret_qty,0)),0)   as sale_qty,
ISNULL(SUM(ISNULL(rm.sale_amt,0)-ISNULL(rm.ret_amt,0)),0)   as sale_amt,info.branch_name 
 FROM	t_rm_daysum rm with(nolock) left join   t_da_jxc_daysum dy   with(nolock) 
 on (rm.item_no=dy.item_no and rm.oper_date=dy.oper_date and  left(rm.branch_no,4)=dy.branch_no) 
inner join	t_bd_item_info item with(nolock) on rm.item_no=item.item_no 
inner join	t_bd_branch_info info with(nolock) on info.branch_no=LEFT(rm.branch_no,4) 
WHERE (CONVERT(varchar(10),rm.oper_date,20) between  CONVERT(datetime, @beginDate)  and  CONVERT(datetime,@endDate) )");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Matched with LIKE against a prefix pattern that GetParams builds, so "01"
                // selects every store whose code starts with 01.
                sqlBuild.Append(" AND info.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // The same @search pattern is tested against item number, sub-number, name and
                // item_rem. Because GetParams wraps the term in %, this is a contains match.
                sqlBuild.Append(" AND (( rm.item_no LIKE @search ) or item.item_subno LIKE @search or item.item_name LIKE @search or item.item_rem LIKE @search ) ");
            }
            // Slot {1} sits after all WHERE predicates and before GROUP BY, and slot {0} comes
            // last. Because string.Format is applied to this template, it must contain no other
            // brace characters.
            sqlBuild.Append("  {1} group by   rm.item_no,item.item_name,info.branch_name {0} ");
            //排序字段
            if (conditions.ContainsKey("sortField") && !string.IsNullOrEmpty(conditions["sortField"].ToObject<string>().Trim())
                && Regex.IsMatch(conditions["sortField"].ToObject<string>().Trim(), @"^[A-Za-z_][A-Za-z0-9_\.]*$"))
            {
                // The regex only admits identifiers made of letters, digits, underscores and dots,
                // because the value is written straight into ORDER BY. Any other value falls
                // through to the default sort.
                string sortfield = conditions["sortField"].ToObject<string>().Trim();
                string sortDirect = conditions.ContainsKey("sortDirect") ? conditions["sortDirect"].ToObject<string>() : "";
                // A missing, empty or "0" direction gives DESC, and any other value gives ASC. For
                // example, sortField "sale_qty" with sortDirect "1" yields "order by sale_qty
                // ASC".
                sortDirect = string.IsNullOrEmpty(sortDirect) || sortDirect == "0" ? "DESC" : "ASC";
                orderWhere.AppendFormat("order by {0} {1} ", sortfield, sortDirect);
            }
            else
            {
                orderWhere.AppendFormat("order by {0} desc ", "sale_amt");
            }
            #region 可以查询的分店权限
            //获取实际可查询的分店范围
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips this whole block, so no branch restriction is added for it.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//自己是分店,查看自己和下级的数据
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches whose branch_header equals
                        // grantBranch, plus grantBranch itself when its trade_type is '1'. Any
                        // other branch sees only rows whose four-character branch equals
                        // grantBranch. grantBranch is written into the SQL text as it is, not as a
                        // parameter, so it must already be valid SQL at that position.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            dataWhere.Append(" AND left(rm.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            dataWhere.Append(" AND left(rm.branch_no,4)=" + grantBranch);
                        }
                    }
                    else//没有权限,返回空白记录
                    {
                        // A predicate that is always false keeps the query valid but returns no
                        // rows.
                        dataWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//自己是本地区总店,查看本地区下的分店，但是不查询直接加盟分店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // grantBranch goes inside IN(...) here, so for area logins it is used as a
                        // list of branch values.
                        dataWhere.Append(" AND left(rm.branch_no,4) IN(" + grantBranch + ")");
                        if (!operSrv.SuperGrant_flag(currentOperId))
                        {
                            // Operators without the super-grant flag also lose every branch whose
                            // trade_type is '1'.
                            dataWhere.Append(" AND left(rm.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                    }
                    else//没有权限,返回空白记录
                    {
                        dataWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//自己是总部总店,查看总部下的分店，但是不查询直接加盟分店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (!operSrv.SuperGrant_flag(currentOperId))
                        {
                            // Head-office operators get no IN restriction. Without the super-grant
                            // flag, they see only branches whose header is '0000' and whose
                            // trade_type is not '1'.
                            dataWhere.Append(" AND left(rm.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                    {
                        dataWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            DataRightType dataType;
            string dataFilter;
            var useDataGrant = this.UsePriceDataAuthorization();
            //数据权限
            var isDataGrant = this.CheckDataGrant(currentOperId, out dataType, out dataFilter);
            // Item-level permission applies only when UsePriceDataAuthorization is on. In that
            // case a failed CheckDataGrant empties the result, and a DataRightType other than
            // Brand or ProductType adds no filter.
            if (useDataGrant)
            {
                if (isDataGrant)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string brandLevelValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the system value brand_one_level_6bit is "1", brands must match
                        // dataFilter exactly. Otherwise a brand passes if its first two or its
                        // first one characters appear in dataFilter, so brand '0312' passes with
                        // '03' or '0' in the list.
                        if (brandLevelValue == "1")
                        {
                            dataWhere.AppendFormat(" AND (item.item_brand IN({0})) ", dataFilter);
                        }
                        else
                        {
                            dataWhere.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", dataFilter);
                        }

                    }
                    else if (dataType == DataRightType.ProductType)
                    {
                        // Category codes are tested by their first two or first one characters, in
                        // the same way as the brand prefixes.
                        dataWhere.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", dataFilter);
                    }
                }
                else
                {
                    dataWhere.Append(" AND 1=2");
                }
            }
            // orderWhere fills {0} and dataWhere fills {1}; an empty builder leaves that slot
            // blank.
            sql = string.Format(sqlBuild.ToString(), orderWhere, dataWhere);
            return sql;
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Now is read once so that a future end date is capped to the same instant for the
            // whole request.
            DateTime? curTime = DateTime.Now;
            var param = new List<SqlParameter>();
            //操作标志
            if (conditions.ContainsKey("flag") && !string.IsNullOrEmpty(conditions["flag"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@flag", conditions["flag"].ToObject<string>().Trim() ?? ""));
            }
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime d = new DateTime(1900, 1, 1, 0, 0, 0);
                // A beginDate that converts to null falls back to the lower bound 1900-01-01.
                if (date.HasValue) d = date.Value;
                param.Add(new SqlParameter("@beginDate", d) { SqlDbType = SqlDbType.DateTime });
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // A null endDate falls back to a far upper bound in year 9999.
                DateTime d = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date at or after the current time is replaced by curTime, so the
                    // range stops at the present.
                    if (DateTime.Compare(date.Value, DateTime.Now) >= 0 && curTime.HasValue)
                    {
                        d = curTime.Value;
                    }
                    else
                    {
                        //其他日期,不含时间部份的则加入23:59:59
                        if (date.Value.TimeOfDay.Ticks > 0)
                        {
                            d = date.Value;
                        }
                        else
                        {
                            // A past end date with no time part is pushed to 23:59:59 on the same
                            // day, so the whole day is included; a value such as 14:30 keeps its
                            // time.
                            d = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                param.Add(new SqlParameter("@endDate", d) { SqlDbType = SqlDbType.DateTime });
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Builds a prefix pattern such as "01" → "01%". With Size 8 the pattern, including
                // the %, is limited to 8 characters.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // "%" matches every branch, so @branch_no is always bound; GetSqlString writes the
                // predicate only when a branch is given.
                param.Add(new SqlParameter("@branch_no", "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // The char '%' joined to a string gives "%term%", a contains pattern capped at 50
                // characters.
                param.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + '%') { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }
            return param;
        }

        /// <summary>
        /// 特殊的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // No default sort is supplied here, because GetSqlString already writes its own ORDER
            // BY.
            return string.Empty;
        }
    }

    /// <summary>
    /// 店面销售统计表返回类
    /// </summary>
    public class RptSaleQueryByStoreDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        private string itemNo;
        public string item_no { get => itemNo; set => itemNo = value; }
        /// <summary>
        /// 商品名称
        /// </summary>
        private string itemName;
        public string item_name { get => itemName; set => itemName = value; }
        /// <summary>
        /// 分店名称
        /// </summary>
        private string branchName;
        public string branch_name { get => branchName; set => branchName = value; }
        /// <summary>
        /// 销售数量
        /// </summary>
        private decimal? saleQty;
        /// <summary>
        /// Quantity sold net of returns, summed per item and store.
        /// </summary>
        public decimal? sale_qty { get => saleQty; set => saleQty = value; }
        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? saleAmt;
        /// <summary>
        /// Amount sold net of returns, summed per item and store; the query's default order is by
        /// this value descending.
        /// </summary>
        public decimal? sale_amt { get => saleAmt; set => saleAmt = value; }

    }
}
