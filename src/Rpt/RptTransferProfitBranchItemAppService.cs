/*
 * Builds the SQL for a margin report with one row per four-character branch and item, taking
 * sales-flow lines and approved RI or SO warehouse sheets. GetSqlString groups both sources per
 * item and truncated branch and joins them by UNION ALL. It then adds item, class, brand and
 * supplier data in an outer query, with the caller's filters and the operator's data rights.
 * GetParams fills the @ parameters used in that text, taken from the same condition keys.
 * GetSumSqlString and GetDefaultSort refer to aliases of the outer SELECT.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Item-level variant of the branch margin report; the base class calls its overrides to get
    /// the SQL, parameters, totals and sort.
    /// </summary>
    public class RptTransferProfitBranchItemAppService : BaseReportAppService<RptTransferProfitBranchItemDTO>
    {
        /// <summary>
        /// Always true; the base class reads this to decide its history-database setting for this
        /// report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }
        /// <param name="currentOperId">当前的操作员</param>
        /// <param name="currentBranchNo">当前的门店</param>
        /// <param name="currentBranchTradeType">当前门店类型</param>
        /// <param name="isAreaLogin">当前登录用户是不是区域登录</param>
        /// <param name="currentAreaNo">当前登录区域号</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // With no DisFilter key the value is "0", which lets every row through the filter
            // built below.
            string disFilter = conditions.Keys.Contains("DisFilter") ? conditions["DisFilter"].ToObject<string>() : "0";
            // Single quotes are doubled because the value is written inside quoted SQL literals.
            disFilter = (disFilter ?? string.Empty).Replace("'", "''");
            StringBuilder tmpBuilder0 = new StringBuilder();
            tmpBuilder0.Append(@"(");
            // left(...,4) merges every branch code that shares its first four characters.
            tmpBuilder0.Append(@" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            tmpBuilder0.Append(@" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            tmpBuilder0.Append(@" from ( ");
            // A 'B' sell_way line counts negatively in amount, cost and quantity. A 'C' line has
            // no sales amount but still carries cost, so sale_money 20 with cost 3×5 gives 0 and
            // 15.
            tmpBuilder0.Append(@" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,
                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,
                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no 
                             ");
            tmpBuilder0.Append(@" where 1=1 ");
            // The range parameters are shared by both halves of the union; sales lines use
            // oper_date.
            tmpBuilder0.Append(@" and A.oper_date between @adt_from AND @adt_to ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and A.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and B.branch_clsno like @as_branch_clsno ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and item_no like @as_item_no ");
            }
            // The filters that follow test each signed line before it is summed.
            tmpBuilder0.Append(@" )A ");
            tmpBuilder0.Append(@" where 1=1 ");
            tmpBuilder0.Append(@" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            // DisFilter '1' keeps lines whose cost and sales amount differ, '0' keeps all lines,
            // and any other value keeps none.
            tmpBuilder0.AppendFormat(@" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);

            // Per-item grouping keeps item_no available for the joins to item, class, brand and
            // supplier.
            tmpBuilder0.Append(@" group by item_no,left(branch_no,4),branch_name  ");

            // Both sources are kept with UNION ALL and summed together in the outer query.
            tmpBuilder0.Append(@" union all ");
            tmpBuilder0.Append(@"SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            tmpBuilder0.Append(@" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            // Sheet quantity is real_qty plus send_qty with null counted as 0. RI sheets are
            // negated, so qty 3, orgi_price 4 and sub_amt 15 give -15, -12 and -3.
            tmpBuilder0.Append(@" from (
                                        select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,
                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,
                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,
                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty 
                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  
                                   
             ");
            tmpBuilder0.Append(@" where 1=1 ");
            // Counts only sheets with approve_flag '1' of type RI or SO, dated by work_date.
            tmpBuilder0.Append(@" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and B.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and C.branch_clsno like @as_branch_clsno  ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                tmpBuilder0.Append(@" and A.item_no like @as_item_no ");
            }
            tmpBuilder0.Append(@" )A");
            tmpBuilder0.Append(@" where 1=1 ");
            tmpBuilder0.Append(@" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            tmpBuilder0.AppendFormat(@" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);

            tmpBuilder0.Append(@"  group by A.item_no,left(A.branch_no,4),A.branch_name ");

            // Closes the union so it can be placed as derived table A.
            tmpBuilder0.Append(@" )");

            StringBuilder builder = new StringBuilder();
            // Class and brand names come from LEFT joins, so an item without a matching class or
            // brand still appears with a null name.
            builder.Append(@"SELECT A.branch_no,A.branch_name,C.item_clsname,D.item_brandname,");
            builder.Append(@" B.item_no,B.item_name,sum(A.sale_amt) as sale_amt,");
            builder.Append(@"(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");
            // Items missing from item_info, or with no supplier flagged 'S' after the fallback
            // from the branch main supplier to main_supcust, are dropped by the INNER joins.
            builder.AppendFormat(@" from {0} A 
                                INNER join t_bd_item_info B on A.item_no=B.item_no 
                                left join t_bd_item_cls C on  B.item_clsno = C.item_clsno 
                                left join t_bd_item_brand D on  B.item_brand = D.item_brand 
                                LEFT JOIN t_bd_branch_mainsup AS bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
						        INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S' ", tmpBuilder0.ToString());
            // Left as a literal {0} and filled by the final string.Format.
            builder.Append(@" {0}");
            // The class and brand names are in the GROUP BY because they are selected without
            // aggregation.
            builder.Append(@" GROUP BY A.branch_no,A.branch_name,B.item_no,B.item_name,C.item_clsname,D.item_brandname");

            string sql = builder.ToString();
            StringBuilder sqlWhereBuilder = new StringBuilder();
            // These conditions reference alias b (item_info) and cc (supplier), so they belong to
            // the outer WHERE clause.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(@" and b.item_clsno like @as_item_cls");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(@" and b.item_brand like @as_item_brand");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sqlWhereBuilder.Append(" and cc.supcust_no like @as_sup_no");
            }
            // The zero-row and DisFilter tests run again on the union rows before the outer
            // grouping.
            sqlWhereBuilder.Append(@" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sqlWhereBuilder.AppendFormat(@" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);

            //当前登录用户的数据权限
            string authorizedSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo); //看门店的权限 门店列 "branch_no"
            // Adds the branch-right condition for column branch_no of alias a.
            sqlWhereBuilder.Append(authorizedSql);

            DataRightType datarighttype = default(DataRightType);
            string qxString = null;
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();  //检查，已确定是实价数据权限后，还要看用户组的权限，
            // The grant result matters only when price data authorization is on; otherwise no
            // brand or class limit is added.
            bool hasGrant = CheckDataGrant(currentOperId, out datarighttype, out qxString);
            //实价数据权限间设置是否启用 以及 检查
            if (usePriceDataAuthorization)
            {
                if (hasGrant) //有数据权限才做同步到商品实价分布的筛选
                {
                    // Only brand and itemcls rights add a filter; any other right type leaves the
                    // query unchanged.
                    if (datarighttype==DataRightType.brand) //启用了商品品牌权限
                    {
                        // A system value of "1" requires exact brand matches, and any other value
                        // matches brand prefixes.
                        string systemvalue = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");  //商品品牌权限是否管门类级别
                        if (systemvalue == "1")
                        {
                            sqlWhereBuilder.AppendFormat(@" AND (B.item_brand IN({0})) ", qxString);
                        }
                        else
                        {
                            // For example, a granted entry "AB" admits every brand beginning with
                            // "AB", and a one-character entry admits every brand with that first
                            // character.
                            sqlWhereBuilder.AppendFormat(@" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ",qxString);
                        }
                    }
                    else if (datarighttype == DataRightType.itemcls) //启用了商品类别权限
                    {
                        // Class rights compare the first one or two characters of item_clsno with
                        // the granted list.
                        sqlWhereBuilder.AppendFormat(@" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", qxString);
                    }
                }
                else
                {
                    // Without a grant, this always-false condition empties the report.
                    sqlWhereBuilder.Append(@" AND 1=2");
                }
            }
            // The fragments all start with "and", so WHERE 1=1 goes in front of them.
            string whereStr = sqlWhereBuilder.Length > 0 ? string.Format(@" WHERE 1=1 {0}", sqlWhereBuilder.ToString()) : "";
            // Puts the WHERE clause into the {0} placeholder of the outer query.
            string finalSql = string.Format(sql, whereStr);
            return finalSql;
        }
        /// <summary>
        /// Totals over the report's output aliases, used by the base class for its summary row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        /// 默认的排序方式，这是个系统行为
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Sorts by truncated branch first, then by item within each branch.
            return "branch_no,item_no";
        }

        /// <summary>
        /// Returns the parameters for GetSqlString. Each optional one is added under the same
        /// condition that adds its placeholder there.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // Wide default bounds apply when a date condition is missing, blank or converts to
            // null.
            DateTime begin = new DateTime(1900, 1, 1);
            DateTime end = new DateTime(9999, 1, 1);

            DateTime? dTemp = null;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dTemp = conditions["beginDate"].ToObject<DateTime?>();
                if (dTemp != null)
                    begin = (DateTime)dTemp;
            }
            list.Add(new SqlParameter("@adt_from", begin));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dTemp = conditions["endDate"].ToObject<DateTime?>();
                if (dTemp != null)
                {
                    DateTime d = (DateTime)dTemp;
                    // When the end date is today or later and a time is supplied, the range ends
                    // at that time.
                    if (DateTime.Compare(d, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        // Otherwise the range ends at 23:59:59 on the end date, so the last day is
                        // fully included.
                        end = d.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@adt_to", end));


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Adding % turns each of these LIKE filters into a prefix match.
                list.Add(new SqlParameter("@as_branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string _tmpStr = conditions["sup_no"].ToObject<string>().Trim();
                // A value starting with '[' that also contains ']' is read as a bracketed supplier
                // code.
                if (_tmpStr.IndexOf('[') == 0 && _tmpStr.Contains('[') && _tmpStr.Contains(']'))
                {
                    // The code between '[' and the first ']' is used without a wildcard, so
                    // "[S001]abc" matches supplier S001 only.
                    _tmpStr = _tmpStr.Substring(1, _tmpStr.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@as_sup_no", _tmpStr));
                }
                else
                {
                    // Any other supplier value matches suppliers whose code starts with it.
                    list.Add(new SqlParameter("@as_sup_no", _tmpStr + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_cls", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_branch_clsno", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return list;
        }
    }
}
