/*
 * Builds the SQL Server query for a wholesale gross-profit report summed by warehouse and item
 * class, along with its parameters, totals expressions and export formatting. GetSqlString
 * produces a statement whose filters, access limits and GROUP BY all fill one {0} slot. GetParams
 * must supply a value for each @ placeholder that the statement uses. Both methods apply the same
 * present-and-not-blank test to each condition key, so the placeholders and parameters stay in
 * step. Before export, the two Handle methods replace profit_per with a percentage computed from
 * profit and sales amounts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 批发毛利分析表(按类别)
    /// </summary>
    public class RptWholesaleProfitClsSummaryAppService : Application.Core.BaseReportAppService<RptWholesaleProfitClsSummaryDTO>
    {
        #region  Reset GetSqlString
        /// <summary>
        /// Returns the full report SQL. The user filters come from conditions, and the branch and
        /// data-right limits come from the current operator and login. Values typed by the user are
        /// bound through @ parameters, while grant lists are written straight into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The sales sign rule is that SO lines count positive and RI lines negative. For
            // example, real_qty 5 and send_qty 2 count as +7 on an SO line and -7 on an RI line.
            // Sales amount uses sub_amt, or real_qty * valid_price when sub_amt is 0. Cost uses
            // quantity times the day's cost_price, or 0 if none. Profit is sales minus cost. The
            // derived table maps a component of a combination item with combine_sta '4' onto that
            // combination item. Component item_qty 4 turns real_qty 8 into 2 and valid_price 3
            // into 12.
            var sql = @" 
            SELECT t_wm_sheet_master.branch_no,--仓库编码
			                t_bd_item_info.item_clsno,--类别编码
			                t_bd_item_cls.item_clsname,--类别名称
                           '' as item_no,--款号
                          	''as item_subno, --自编码  
                           '' as item_name, --品名
                           '' as supcust_name, --主供应商 
                          	'' as item_brand,--品牌编码
                          	'' as item_brandname,--品牌名称
                            sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end)) 
                                           as real_qty,-- 销售数量   
                            sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                            t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                            t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end ) as sub_amt,---销售金额
                          	sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                            -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) * isnull(t_da_jxc_daysum.cost_price,0)) as avg_cost_amt,---成本金额
                          (sum(case when t_wm_sheet_detail.sub_amt = 0 then (case when t_wm_sheet_master.trans_no = 'SO' then 
                                           t_wm_sheet_detail.real_qty else -t_wm_sheet_detail.real_qty end) * t_wm_sheet_detail.valid_price else (case when 
                                           t_wm_sheet_master.trans_no = 'SO' then t_wm_sheet_detail.sub_amt else -t_wm_sheet_detail.sub_amt end) end )- sum((case when t_wm_sheet_master.trans_no = 'SO' then (t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) else 
                                           -(t_wm_sheet_detail.real_qty + isnull(t_wm_sheet_detail.send_qty,0)) end) *  isnull(t_da_jxc_daysum.cost_price,0))) as  profit_amt,--毛利
                          	profit_per='0.00%',---毛利率
                          
                          t_bd_branch_info.branch_name ---仓库名称
                          FROM  --t_wm_sheet_detail,  
                          (

							  select item_no =ISNULL(
														  (
														   SELECT top 1 a.comb_item_no
														   FROM t_bd_item_combsplit a, t_bd_item_info b 
														   WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														  ),t_wm_sheet_detail.item_no),
							   real_qty /ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														),1) as real_qty,
                              send_qty/ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														),1) as send_qty,
                              sub_amt,valid_price*ISNULL((SELECT top 1 a.item_qty FROM t_bd_item_combsplit a, t_bd_item_info b 
														WHERE a.comb_item_no = b.item_no AND a.item_no = t_wm_sheet_detail.item_no AND b.combine_sta = '4'
														),1) as valid_price,
                              sheet_no
							  from t_wm_sheet_detail
							 
                          ) as  t_wm_sheet_detail,
                          
                                t_wm_sheet_master,t_bd_item_info,t_da_jxc_daysum,t_bd_item_cls,
                          		t_bd_branch_info
            {0}";

            // Joins are written as comma-separated tables in FROM, so the join conditions live
            // here with the filters. Every fragment starts with AND so it can follow the "WHERE
            // 1=1" seed.
            StringBuilder whereSql = new StringBuilder();

            // t_wm_sheet_detail here is the derived table, so the class and cost joins below use
            // the mapped combination item_no.
            whereSql.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");
            whereSql.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            // Cost rows are keyed by the first 4 characters of the sheet branch and the work date
            // as yyyy-mm-dd text (style 121). Lines with no matching day-summary row do not
            // appear.
            whereSql.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            whereSql.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            whereSql.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            whereSql.Append(" AND t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno");
            whereSql.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            // Only approved sheets of types SO and RI reach the sign rules in the SELECT.
            whereSql.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");
            whereSql.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            // Each optional filter is added only when its key is present and not blank. GetParams
            // uses the same test, so @beginDate exists exactly when this clause does.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to the value, so this is a prefix match on branch_no.
                whereSql.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose 4-character branch prefix belongs to a branch whose
                // branch_clsno starts with the given area value.
                whereSql.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_clsno like @item_clsno ");
            }   


            // The grant string is spliced into the SQL below, either as a single value or as the
            // contents of an IN list.
            string grantBranchno = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips every branch restriction. For other operators, an empty grant
            // string adds "1=2", which returns no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchno))
                    {
                        // For a header branch, sheets qualify when their branch has that header or
                        // is the granted branch itself with trade_type '1'. For any other branch,
                        // the branch prefix must equal the grant.
                        if (IsBranchHeader(currentBranchNo))
                            whereSql.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchno + " or (trade_type = '1' and branch_no =" + grantBranchno + ") )");
                        else
                            whereSql.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranchno);
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                //登录机构为区域机构
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranchno))
                    {
                        // With an area login, the branch prefix must be in the granted list, and
                        // branches with trade_type '1' are excluded.
                        whereSql.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranchno + ")");
                        whereSql.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchno))
                    {
                        //判断当前操作员是否为超级管理员，如果非超级管理员（总部管理员）则过滤客户方及所有未开通店铺
                        var srv = new OperGrantService();
                        var isSuperAdmin = srv.SuperGrant_flag(currentOperId);
                        // Only when SuperGrant_flag returns false are branches excluded that have
                        // a header other than '0000' or trade_type '1'. A super admin gets no
                        // branch filter here.
                        if (!isSuperAdmin)
                        {
                            whereSql.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
            }


            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType grantType;
            string grantWhere;
            bool isUseDataAuth = UsePriceDataAuthorization();//该参数用于当品牌级别不一致时，用于触发数据权限
            bool isUsed = CheckDataGrant(currentOperId, out grantType, out grantWhere);
            // Data-right filtering applies only when UsePriceDataAuthorization is on. It then
            // returns no rows if CheckDataGrant reports no grant. Grant types other than Brand and
            // Class add nothing.
            if (isUseDataAuth)
            {
                if (isUsed)
                {
                    if (grantType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // With setting brand_one_level_6bit = "1", brands must match grantWhere
                        // exactly. Otherwise a brand matches when its first 2 or first 1
                        // characters are in the list.
                        string brandClicyType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandClicyType == "1")
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantWhere);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantWhere);
                        }
                    }
                    else if (grantType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Class grants match on the first 2 or first 1 characters of item_clsno.
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantWhere);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }


            // GROUP BY is appended last, after every filter, because the whole builder is placed
            // after WHERE. Any filter added after this line would produce invalid SQL.
            whereSql.Append(@"  GROUP BY t_wm_sheet_master.branch_no, 
			                t_bd_item_info.item_clsno,
			                t_bd_item_cls.item_clsname,
			                t_bd_branch_info.branch_name    ");


            // whereSql always holds at least the join conditions, so the WHERE branch is always
            // taken.
            string where = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            string sql_str = string.Format(sql, where);

            return sql_str;
        }

        /// <summary>
        /// Totals expressions over the report's output columns. profit_per here is the raw ratio
        /// converted to text, or 0 when total sales are 0. HandleExportSumDatas reformats it for
        /// export.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,\r\n                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// Builds parameters for the same keys that GetSqlString tests, using the same
        /// present-and-not-blank rule.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ret = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the lower bound falls back to 1900-01-01.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                var dat = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue) dat = date.Value;
                ret.Add(new SqlParameter("@beginDate", dat));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                var dat = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // An end date of today or later, when a time is supplied, is capped at that
                    // time. Any other end date is pushed to 23:59:59 of that day, so the whole day
                    // is included.
                    if (date.Value >= DateTime.Now.Date && time != null)
                    {
                        dat = time.Value;
                    }
                    else
                    {
                        dat = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                ret.Add(new SqlParameter("@endDate", dat ));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes these LIKE filters prefix matches.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
           
           
            return ret;
        }

        #endregion
        /// <summary>
        /// Recomputes each row's profit_per after the base handling. Profit 25 on sales 100 gives
        /// 0.25, which the "0.00%" format renders as "25.00%". Zero sales give 0. A null profit or
        /// sales amount makes the ratio null, which is also shown as "0.00%".
        /// </summary>
        protected override void HandleExportDatas(List<RptWholesaleProfitClsSummaryDTO> lst)
        {
            base.HandleExportDatas(lst);
            foreach (var item in lst)
            {
                decimal? rate = (item.sub_amt == 0) ? 0 : item.profit_amt / item.sub_amt;
                decimal per = 0;
                if (rate.HasValue) per = rate.Value; else per = 0;
                item.profit_per = per.ToString("0.00%");
            }
        }
        /// <summary>
        /// Applies the same percentage rule to the totals row, replacing the raw ratio text
        /// produced by GetSumSqlString.
        /// </summary>
        protected override void HandleExportSumDatas(RptWholesaleProfitClsSummaryDTO sum)
        {
            decimal? rate = (sum.sub_amt == 0) ? 0 : sum.profit_amt / sum.sub_amt;
            decimal per = 0;
            if (rate.HasValue) per = rate.Value; else per = 0;
            sum.profit_per = per.ToString("0.00%");
        }
    }
}
