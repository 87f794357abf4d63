/*
 * Builds a SQL Server report that totals approved sales ('SO') and return ('RI') sheets for each
 * customer and each top-level item class, the first two characters of item_clsno. GetSqlString
 * fills the grouped SELECT template with a WHERE clause. That clause combines request filters,
 * branch permission filters and brand or class permission filters. GetParams creates the matching
 * SqlParameter values. Each optional filter is tested by the same key-present and non-blank check
 * in both methods, so a placeholder is in the SQL only when its parameter is added.
 * GetSumSqlString supplies totals over the report's column aliases, and GetDefaultSort names the
 * customer code column for ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Each row groups one customer and one two-character class prefix joined to t_bd_item_cls, and
    /// the inner joins keep only detail lines with matching brand, sheet, customer and class rows.
    /// cost_amt takes cost_price, or dbo.fn_get_avg_cost for the item and branch when it is null.
    /// It multiplies that by (real_qty + send_qty) divided by tr1.item_qty, which is the largest
    /// item_qty among split rows for this item whose combined item has combine_sta '4', or 1 when
    /// there are none. For example, 10 sold plus 2 sent over item_qty 4 costs 3 units. avg_amt is
    /// sub_amt minus that cost, negated for RI.
    /// </summary>
    public class RptCustSaleQueryCusBigClsAppService : BaseReportAppService<RptCustSaleQueryCusClsDTO>
    {
        /// <summary>
        /// Returns the full query: the template below with its {0} slot filled by the WHERE clause
        /// and GROUP BY. Condition values are read as strings and trimmed, and a key that is
        /// missing or blank adds no filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            #region ====SQL====
            // Amounts are real_qty times valid_price. For example, an SO row of 10 at 5 and an RI
            // row of 2 at 5 give sub_amt 50, return_amt -10 and sml_amt 40. sub_amt_tax removes
            // tax as real_qty*valid_price/(1+tax), so 10 at 11.3 with tax 0.13 gives 100, and
            // tax_amt, which is sml_amt minus sub_amt_tax, is 13. profit_per is avg_amt over the
            // SO amount, or 0 when that amount is 0, so 12 over 50 gives 0.24.
            string selectAndJoinSql = @" 
                          SELECT	t_bd_supcust_info.supcust_no as sup_no, --客户编码
		                            t_bd_supcust_info.sup_name as sup_name, --客户名称
		                            LEFT(t_bd_item_info.item_clsno,2) AS item_clsno, --类别编码
		                            t_bd_item_cls.item_clsname, --类别名称
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty else 0 end) as real_qty, ---销售数量 
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then (t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0)) else 0 end)) as sml_qty, --小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty else 0 end)*-1 as return_qty, ---退货数量
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ) as sub_amt,  --销售金额
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ) as sml_amt,--小计金额
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )*-1 as return_amt  ,---退货金额
                                    sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail_origin.send_qty,0)) as send_qty,  
		                            sum((case t_wm_sheet_master.trans_no when 'RI' then -1 else 1 end)* isnull(t_wm_sheet_detail_origin.send_qty * valid_price,0)) as send_amt,  
                                    sum(case t_wm_sheet_master.trans_no when 'SO' then (isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) 
                                            when 'RI' then -(isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                                     sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail_origin.real_qty * 
                                    t_wm_sheet_detail_origin.valid_price  / (1 + t_wm_sheet_detail_origin.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail_origin.real_qty * 
                                    t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  / (1 + 
                                    t_wm_sheet_detail_origin.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                                    t_wm_sheet_detail_origin.tax) * -1
                                    else 0 end) as sub_amt_tax ,--不含税售价金额
                                    profit_per= (CASE (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ))
                                    WHEN 0 THEN 0
                                    ELSE
                                (sum((case t_wm_sheet_master.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (t_wm_sheet_detail_origin.sub_amt - isnull((t_wm_sheet_detail_origin.cost_price),dbo.fn_get_avg_cost(t_wm_sheet_detail_origin.item_no,t_wm_sheet_master.branch_no)) *((t_wm_sheet_detail_origin.real_qty + isnull(t_wm_sheet_detail_origin.send_qty,0))/isnull(tr1.item_qty,1))) ))/(sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end ))
                                    END),--'0.00%',---毛利率
                                    (sum(case t_wm_sheet_master.trans_no when 'SO' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )-
                                    sum(case t_wm_sheet_master.trans_no when 'RI' then t_wm_sheet_detail_origin.real_qty * valid_price  else 0 end )-
                                    sum(case when t_wm_sheet_master.trans_no ='SO' then t_wm_sheet_detail_origin.real_qty * 
                                    t_wm_sheet_detail_origin.valid_price  / (1 + t_wm_sheet_detail_origin.tax)
                                    when t_wm_sheet_master.trans_no ='RI' then t_wm_sheet_detail_origin.real_qty * 
                                    t_wm_sheet_detail_origin.valid_price / (1 + t_wm_sheet_detail_origin.tax) * -1
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='SO' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price  / (1 + 
                                    t_wm_sheet_detail_origin.tax)
                                    when t_wm_sheet_master.trans_no ='CO' and 
                                    left(t_wm_sheet_master.voucher_no,2)='RI' then t_wm_sheet_detail_origin.real_qty * t_wm_sheet_detail_origin.valid_price / (1 + 
                                    t_wm_sheet_detail_origin.tax) * -1
                                    else 0 end)) as tax_amt --税额 
                           from t_bd_item_info
                                inner join t_bd_item_brand on t_bd_item_info.item_brand=t_bd_item_brand.item_brand
                                inner join t_wm_sheet_detail_origin on t_bd_item_info.item_no=t_wm_sheet_detail_origin.item_no
                                inner join t_wm_sheet_master on t_wm_sheet_master.sheet_no=t_wm_sheet_detail_origin.sheet_no
                                inner join t_bd_supcust_info on t_wm_sheet_master.supcust_no=t_bd_supcust_info.supcust_no
                                inner join t_bd_item_cls on t_bd_item_cls.item_clsno=LEFT(t_bd_item_info.item_clsno,2) 
                                left join (  select tc.item_no,max(tc.item_qty) as item_qty 
                                            from t_bd_item_info ti 
                                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                                            where ti.combine_sta='4'
                                            group by tc.item_no
                                            ) as tr1 on t_wm_sheet_detail_origin.item_no=tr1.item_no 
            {0}";
            #endregion

            // Every piece appended here starts with AND and follows WHERE 1=1. The GROUP BY is
            // appended last, so any new filter has to be added before that append.
            var whereSql = new StringBuilder();
            // Restricts rows to the two sheet types that the CASE expressions count, SO as
            // positive and RI as negative.
            whereSql.Append(@" AND (t_wm_sheet_master.trans_no='SO' or t_wm_sheet_master.trans_no='RI')");

            //已审核状态
            whereSql.Append(@" AND t_wm_sheet_master.approve_flag='1'");
            // Only rows whose customer has supcust_flag 'C' are reported.
            whereSql.Append(@" AND t_bd_supcust_info.supcust_flag = 'C'");
            // This key-present and non-blank test is repeated in GetParams. Changing one without
            // the other leaves a placeholder with no parameter, or a parameter with no
            // placeholder.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The bound is inclusive, and GetParams supplies the value.
                whereSql.Append(@" AND t_wm_sheet_master.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Inclusive as well. GetParams stretches the end date to the day's last second or
                // to the supplied time.
                whereSql.Append(@" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                whereSql.Append(@" AND t_wm_sheet_master.pay_way = @pay_way ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to this and the following like values, making them prefix
                // matches: branch_no '01' matches '0101' and '01A'.
                whereSql.Append(@" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(@" AND t_wm_sheet_master.supcust_no like @supcust_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(@" AND t_bd_item_info.item_no like @item_no");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(@" AND t_bd_item_info.item_brand like @item_brand");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(@" AND t_bd_item_info.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Compares the first four characters of the sheet's branch_no with branches whose
                // branch_clsno begins with the given area value.
                whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                // Keeps customers flagged 'C' whose class code begins with the given value.
                whereSql.Append(@" AND t_wm_sheet_master.supcust_no in (select supcust_no from t_bd_supcust_info where supcust_flag ='C' and supcust_clsno like @supcust_clsno)");
            }
            #region=== 分公司权限控制 ===
            // grantBranch goes into the SQL text as-is, not as a parameter. The branches below use
            // it either as a single value or inside an IN list.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no branch filter at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees branches whose branch_header is grantBranch, plus
                        // grantBranch itself when its trade_type is '1'. Any other branch sees
                        // only its own four-character prefix.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // A branch login with no granted branch gets an always-false condition, so
                        // the report is empty.
                        whereSql.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login at "0000", sheets must come from the granted branch
                        // list, and branches with trade_type '1' are removed by the next line.
                        whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4) IN(" + grantBranch + ")");
                        whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // An area login with no granted branches returns no rows.
                        whereSql.Append(@" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        IOperGrantService operGrantSrv = new OperGrantService();
                        // Outside area login at "0000", an operator with super grant sees every
                        // branch.
                        var supperGrant = operGrantSrv.SuperGrant_flag(currentOperId);
                        if (!supperGrant)
                        {
                            // An operator without super grant loses branches headed by anything
                            // other than "0000", and branches with trade_type '1'.
                            whereSql.Append(@" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                    {
                        // An empty grant still blocks all rows here, even for an operator who
                        // would otherwise see everything.
                        whereSql.Append(@" AND 1=2");
                    }
                }
            }
            #endregion
            #region=== 品牌类别权限控制 ===
            DataRightType rightType;
            string grantInfo;
            var usePriceDataAuth = UsePriceDataAuthorization();
            // CheckDataGrant runs in every case, but its results are used only when
            // usePriceDataAuth is true. Otherwise no brand or class filter is added.
            var grantFlag = CheckDataGrant(currentOperId,out rightType,out grantInfo);
            if (usePriceDataAuth)
            {
                if (grantFlag)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // The system value brand_one_level_6bit defaults to "0". With "1", whole
                        // brand codes are compared. With any other value, the first two or first
                        // character of the brand is compared, so a grant code '31' covers brand
                        // '3105'.
                        var brandClsSql = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandClsSql == "1")
                        {
                            // grantInfo fills IN(...) directly, so it has to be in SQL list form
                            // already.
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantInfo);
                        }
                        else
                        {
                            // The same grantInfo list is used in both prefix tests.
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantInfo);
                        }
                    }
                    if (rightType == DataRightType.Class)
                    {
                        // Class rights use the same one- or two-character prefix test, applied to
                        // item_clsno.
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantInfo);
                    }
                }
                else
                {
                    // Data rights are switched on but the operator has no grant, so no rows are
                    // returned.
                    whereSql.Append(" AND 1=2");
                }
            }
            #endregion
            // These grouping expressions match the non-aggregated SELECT columns, including
            // LEFT(item_clsno,2) written the same way. Changing one side alone makes the query
            // invalid.
            whereSql.Append("  group by t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name,LEFT(t_bd_item_info.item_clsno,2),t_bd_item_cls.item_clsname   ");
            // whereSql always holds at least the SO/RI filter, so the result always starts with
            // WHERE 1=1 and ends with the GROUP BY.
            string whereClause = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // Puts the clause into the {0} slot at the end of the template.
            string sqlstring = string.Format(selectAndJoinSql, whereClause);
            return sqlstring;
        }

        /// <summary>
        /// Returns the column expressions for a totals row over the report's aliases. profit_per is
        /// recomputed from summed avg_amt over summed sub_amt rather than summed, so 30 over 120
        /// gives 0.25. It is 1 when the total sub_amt is 0.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sml_qty) AS sml_qty,SUM(sml_amt) AS sml_amt,
                     SUM(sub_amt_tax) AS sub_amt_tax,SUM(tax_amt) AS tax_amt,
                     SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt, (case SUM(sub_amt) when 0 then 1 else  (SUM(avg_amt)/SUM(sub_amt)) end)  AS profit_per";
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by the customer code alias.
            return "sup_no";
        }

        /// <summary>
        /// Builds parameters for GetSqlString, adding each one under the same test that added its
        /// placeholder. When time is given, it caps an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var @params = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin value that converts to null falls back to this early default, so the >=
                // test keeps every row.
                var dtmBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    dtmBegin = beginDate.Value;
                @params.Add(new SqlParameter("@beginDate", dtmBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // An end value that converts to null keeps this far-future default.
                var dtmEnd = new DateTime(9999, 1, 1, 0, 0, 0);

                if (endDate.HasValue)
                {
                    // An end date of today or later becomes time when it is provided, so the range
                    // stops at that moment. Otherwise the date is stretched to 23:59:59 of that
                    // day, so rows from any time on that day pass the <= test.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtmEnd = time.Value;
                    }
                    else
                    {
                        dtmEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                @params.Add(new SqlParameter("@endDate", dtmEnd));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way gets no wildcard, so it is compared exactly.
                @params.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the like into a prefix match.
                @params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>().Trim()))
            {
                @params.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Parameters are matched to the SQL by name, so their order in the list does not
            // matter.
            return @params;
        }

        /// <summary>
        /// The totals row is exported as computed, with no adjustment.
        /// </summary>
        protected override void HandleExportSumDatas(RptCustSaleQueryCusClsDTO sum)
        {
        }
    }
}
