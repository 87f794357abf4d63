/*
 * Builds the SQL text and parameters for a supplier sale summary over the daily sales table
 * t_da_jxc_daysum, grouped by supplier. GetSqlString fills one shared where fragment and places it
 * into two query templates. The first template finds the supplier through A.main_sup, and the
 * second through the branch price table. The second is unioned in only when the current branch
 * trade type is "1". GetParams must supply every @ parameter that the where fragment names.
 * GetSumSqlString and GetDefaultSort give the totals row and the default order used with that
 * query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSupplierSaleRankingSumAppService : BaseReportAppService<RptSupplierSaleRankingSumDTO>
    {
        #region 基类方法重写
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sqlString = new StringBuilder();
            // Net quantity is so_qty + pos_qty - pos_ret_qty + pos_send_qty, with each null
            // counted as 0. For example, 10 + 5 - 2 + 1 = 14. Profit adds kb_amt2 to
            // avg_profit_amt, and the rate divides that by net sale amount. For example, (30 + 10)
            // / 200 = 0.2, and the rate is 0 when the net amount is 0. {0} receives the where
            // fragment. Rows where every listed sale column is zero are skipped.
            sqlString.Append(@"SELECT D.supcust_no,D.sup_name,D.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=D.sale_way) AS sale_wayname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as sale_amt,
                             ISNULL(SUM(avg_cost_amt), 0) AS avg_cost_amt ,  
                              --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) -ISNULL(A.cost_price, 0) *( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0))), 0) AS avg_profitamt ,
                             --isnull(sum(A.avg_profit_amt),0) as avg_profitamt,
                             --case when isnull(sum(A.so_amt + pos_amt - pos_ret_amt ),0)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0) / ISNULL(SUM(A.so_amt+ pos_amt- pos_ret_amt),0) end as avg_rate                            
                             (sum(isnull(A.avg_profit_amt,0))+sum(isnull(A.kb_amt2,0))) as avg_profitamt,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)=0 then 0 ELSE (sum(isnull(A.avg_profit_amt,0))+sum(isnull(A.kb_amt2,0))) / ISNULL(SUM(isnull(A.so_amt,0)+ isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) end as avg_rate
                             ,kb_sale_amt=sum(isnull(A.kb_amt2,0))
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B on   A.item_no = B.item_no
                        inner join t_bd_supcust_info  D on   A.main_sup = D.supcust_no  and D.supcust_flag='S'
                        left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and 
                        (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                        GROUP BY D.supcust_no,D.sup_name,D.sale_way ");
            var sqlStringOthers = new StringBuilder();
            // Same columns as the first query, but the supplier comes from t_pc_branch_price,
            // matched on item and the first four characters of branch_no. Because this is an inner
            // join, items without a price row for that branch drop out. Rows where only kb_amt2 is
            // nonzero are also kept here.
            sqlStringOthers.Append(@" SELECT D.supcust_no,D.sup_name,D.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=D.sale_way) AS sale_wayname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as sale_amt,
                             ISNULL(SUM(avg_cost_amt), 0) AS avg_cost_amt ,  
                            --isnull(sum(A.avg_profit_amt),0) as avg_profitamt,
                            --case when isnull(sum(A.so_amt + pos_amt - pos_ret_amt ),0)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0) / ISNULL(SUM(A.so_amt+ pos_amt- pos_ret_amt),0) end as avg_rate                            
                           (sum(isnull(A.avg_profit_amt,0))+sum(isnull(A.kb_amt2,0))) as avg_profitamt,
                             case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)=0 then 0 ELSE (sum(isnull(A.avg_profit_amt,0))+sum(isnull(A.kb_amt2,0))) / ISNULL(SUM(isnull(A.so_amt,0)+ isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) end as avg_rate
                             ,kb_sale_amt=sum(isnull(A.kb_amt2,0))
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B on   A.item_no = B.item_no 
	                    join t_pc_branch_price P on b.item_no=p.item_no and p.branch_no = left(A.branch_no,4)
                       inner join t_bd_supcust_info  D on   p.supcust_no = D.supcust_no  and D.supcust_flag='S'
                        left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between  @beginDate and @endDate)  {0} and
                        (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0 or isnull(A.kb_amt2,0) <> 0)
                        GROUP BY D.supcust_no,D.sup_name,D.sale_way ");
            // Each optional filter below uses the same presence-and-nonblank test as GetParams. If
            // the two tests differ, the SQL names a parameter that was never supplied.
            var sqlWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND C.branch_clsno like @branch_area ");
            }

            // For any operator id other than "1001", suppliers are narrowed by d.branch_grant
            // according to the current branch's settings.
            if (currentOperId != "1001")
            {
                BranchService branchSrv = new BranchService();
                var branchInfo = branchSrv.GetBranchInfo(currentBranchNo);
                if (branchInfo != null)
                {
                    // This branch applies when the branch trades with type "1" or has a header
                    // other than "0000". A type "1" branch uses its own number as the grant value;
                    // any other branch uses its header.
                    if (branchInfo.trade_type == "1" || branchInfo.branch_header != "0000")
                    {
                        string branchHeader = branchInfo.trade_type == "1" ? branchInfo.branch_no : branchInfo.branch_header;
                        if (branchInfo.trade_type == "1")
                        {
                            // Single quotes are doubled because the value is written into the SQL
                            // as a literal.
                            sqlWhere.AppendFormat(@" and ( d.branch_grant = '{0}' ", (branchHeader ?? "").Replace("'", "''"));
                            if (branchInfo.isSupVisible == "1")
                            {
                                sqlWhere.AppendFormat(@" or d.branch_grant = '{0}' ", "0000");
                            }
                            sqlWhere.Append(" )");
                        }
                        else
                        {
                            // The clause starts with 1=2, so nothing matches unless an OR is
                            // added. If the branch has isSupVisible "1", its header's suppliers
                            // match. If the header itself also has isSupVisible "1", "0000"
                            // suppliers match as well.
                            sqlWhere.AppendFormat(@" and ( 1=2 ");
                            if (branchInfo.isSupVisible == "1")
                            {
                                sqlWhere.AppendFormat(@" or d.branch_grant = '{0}' ", (branchHeader ?? "").Replace("'", "''"));

                                var headerBranchInfo = branchSrv.GetBranchInfo(branchHeader);
                                if (headerBranchInfo != null && headerBranchInfo.isSupVisible == "1")
                                {
                                    sqlWhere.AppendFormat(@" or d.branch_grant = '{0}' ", "0000");
                                }
                            }
                            sqlWhere.Append(" )");
                        }
                    }
                    else
                    {
                        // This is a branch whose header is "0000" and whose trade type is not "1".
                        // It sees "0000" suppliers if it has isSupVisible "1" or is "0000" itself;
                        // otherwise the result is empty.
                        if (branchInfo.isSupVisible == "1" || currentBranchNo == "0000")
                        {
                            sqlWhere.AppendFormat(@" and d.branch_grant = '{0}' ", "0000");
                        }
                        else
                        {
                            sqlWhere.Append(" and 1=2 ");
                        }
                    }
                }
                else
                {
                    // An unknown current branch yields an empty result.
                    sqlWhere.Append(" and 1=2 ");
                }
            }
            // Appends the base class's branch grant fragment for column a.branch_no.
            var grantStr = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlWhere.Append(grantStr);

            // The default value only satisfies the out parameter. CheckDataGrant sets the real
            // type.
            DataRightType type = DataRightType.小类;
            string targetIds = "";
            // Item data rights apply only when UsePriceDataAuthorization is on. If it is off, no
            // brand or class filter is added.
            var isDataRightValid = UsePriceDataAuthorization();
            if (isDataRightValid)
            {
                var hasDataGrant = CheckDataGrant(currentOperId, out type, out targetIds);
                if (hasDataGrant)
                {
                    if (type == DataRightType.品牌)
                    {
                        // The system value brand_one_level_6bit chooses the matching mode. With
                        // "1", the whole brand code must be in the list. Otherwise, the first two
                        // or the first one characters of the brand must be in it.
                        var bit6 = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (bit6 == "1")
                        {
                            // targetIds is placed directly inside IN(...), so it must already be a
                            // valid SQL value list.
                            sqlWhere.AppendFormat(" AND (B.item_brand IN({0})) ", targetIds);
                        }
                        else
                        {
                            sqlWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", targetIds);
                        }
                    }
                    else if (type == DataRightType.小类)
                    {
                        // A class matches when its first two or its first one characters are in
                        // the granted list.
                        sqlWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", targetIds);
                    }
                }
                else
                {
                    // Data rights are on but the operator holds no grant, so the result is empty.
                    sqlWhere.Append(" AND 1=2");
                }
            }
            // The same where fragment goes into both templates, so both apply identical filters.
            var query = string.Format(sqlString.ToString(), sqlWhere, currentBranchNo);
            var query1 = string.Format(sqlStringOthers.ToString(), sqlWhere, currentBranchNo);
            if (currentBranchTradeType == "1")
            {
                // The two result sets are unioned and totalled per supplier. The rate is
                // recomputed from the summed totals, not by adding rates. For example, 20/100 and
                // 10/100 give 30/200 = 0.15. UNION also drops rows that are identical in every
                // column.
                query = string.Format(
                    @"select supcust_no,sup_name,sale_way,sale_wayname,sum(sale_qty) as sale_qty,sum(sale_amt)as sale_amt,sum(avg_cost_amt) as avg_cost_amt,
                                    sum(avg_profitamt) as avg_profitamt,case when sum(sale_amt)=0 then 0 else sum(avg_profitamt)/sum(sale_amt) end as avg_rate,sum(kb_sale_amt) as kb_sale_amt
                                    FROM({0} union {1})tb group by supcust_no,sup_name,sale_way,sale_wayname", query, query1);
            }
            // Unless the trade type is "1", only the main supplier query is returned.
            return query;
        }

        protected override string GetSumSqlString()
        {
            // The totals row recomputes the rate from summed profit and sales. For example, 40 /
            // 400 = 0.1, and the rate is 0 when total sales are 0.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
        /// <summary>
        /// If no begin or end date is given, the wide fallback values written here stand in, so the
        /// date range never has an open end.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();
            var orderDateTimeStart = new DateTime(1900, 1, 1, 0, 0, 0);
            var orderDateTimeEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? dtTmp;
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dtTmp = conditions["beginDate"].ToObject<DateTime?>();
                if (dtTmp.HasValue) orderDateTimeStart = dtTmp.Value;
            }
            sqlParams.Add(new SqlParameter("@beginDate", orderDateTimeStart));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dtTmp = conditions["endDate"].ToObject<DateTime?>();
                if (dtTmp.HasValue)
                {
                    // If the end day is today or later and a time was passed, that time becomes
                    // the upper bound. Otherwise the bound is the end of the given day, at
                    // 23:59:59.
                    if (DateTime.Compare(dtTmp.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        orderDateTimeEnd = time.Value;
                    }
                    else
                    {
                        orderDateTimeEnd = dtTmp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", orderDateTimeEnd));
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes each filter a prefix match. For example, "01" becomes "01%",
                // which matches "0101" and "0102".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
        #endregion
    }
}
