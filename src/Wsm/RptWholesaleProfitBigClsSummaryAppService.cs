/*
 * Builds the SQL for a wholesale profit report grouped by branch and by the first two characters
 * of the item class code, plus its parameters, totals expression, default sort and export
 * formatting. GetSqlString returns a SELECT whose {0} placeholder is filled with a WHERE clause
 * built from join conditions, optional filters, branch restrictions for the operator and item data
 * rights, followed by a GROUP BY. GetParams must add a parameter for each optional filter
 * GetSqlString adds, and both test the same condition keys with the same emptiness check. SQL rows
 * carry a fixed profit rate text, which the export hooks replace with a computed percentage.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain;



namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleProfitBigClsSummaryAppService : BaseReportAppService<RptWholesaleProfitClsSummaryDTO>
    {
        /// <summary>
        /// Returns the complete report SQL. It reads the beginDate, endDate, branch_no, branch_area
        /// and item_clsno keys from conditions, and uses the operator, branch and area arguments to
        /// limit which branches are visible.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
           string currentOperId,
          string currentBranchNo,
          string currentBranchTradeType,
           bool isAreaLogin,
          string currentAreaNo)
        {
            // Quantities and amounts keep their sign on SO sheets and are negated on any other
            // sheet type. Sales amount falls back to real_qty times valid_price when sub_amt is 0,
            // and that fallback leaves out send_qty. Cost uses the daily cost_price, or 0 when it
            // is missing. For example, an RI line with real_qty 2, send_qty 1, sub_amt 0,
            // valid_price 5 and cost 10 adds -3 to real_qty, -10 to sub_amt, -30 to avg_cost_amt
            // and 20 to profit_amt. The derived table maps an item to its combination parent when
            // a matching combsplit row exists: quantities are divided by item_qty and the price is
            // multiplied by it, so item_qty 6 turns 12 units at 1.5 into 2 at 9.
            string strSql = @" 
            SELECT t_wm_sheet_master.branch_no,--仓库编码
			                left(t_bd_item_info.item_clsno,2) as item_clsno,--类别编码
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

            // Collects AND clauses. The join conditions come first, so the builder is never empty
            // when the WHERE clause is formed.
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND t_wm_sheet_detail.sheet_no = t_wm_sheet_master.sheet_no ");

            sb.Append(" AND t_wm_sheet_detail.item_no = t_da_jxc_daysum.item_no");
            // The daily summary is matched on the first four characters of the sheet branch and on
            // the work date written as yyyy-mm-dd text (style 121, cut to 10 characters).
            sb.Append(" AND substring(t_wm_sheet_master.branch_no,1,4) = t_da_jxc_daysum.branch_no");
            sb.Append(" AND convert(char(10),t_wm_sheet_master.work_date,121) = t_da_jxc_daysum.oper_date");
            sb.Append(" AND t_wm_sheet_detail.item_no  = t_bd_item_info.item_no");
            // Classes are joined on the same two-character prefix that the SELECT and GROUP BY
            // use.
            sb.Append(" AND t_bd_item_cls.item_clsno = left(t_bd_item_info.item_clsno,2)");
            sb.Append(" AND t_wm_sheet_master.approve_flag = '1'");
            sb.Append(" AND t_wm_sheet_master.trans_no in ('SO','RI')");

            sb.Append(" AND t_wm_sheet_master.branch_no = t_bd_branch_info.branch_no");
            //查询日期范围
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The @beginDate value comes from GetParams under the same condition check.
                sb.Append(" AND t_wm_sheet_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_wm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so this is a prefix match; "01" also matches
                // "0101".
                sb.Append(" AND t_wm_sheet_master.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose four-character branch belongs to a branch whose branch_clsno
                // starts with the given area value.
                sb.Append(" AND LEFT(t_wm_sheet_master.branch_no, 4) IN ( SELECT    branch_no FROM      t_bd_branch_info WHERE     branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno like @item_clsno ");
            }

            // The returned grant string is inserted verbatim into the clauses below. When it is
            // empty, the matching branch adds AND 1=2, which returns no rows.
            string branchGrantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every branch restriction below.
            if (currentOperId != "1001")//admin
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(branchGrantStr))
                    {
                        // A header branch sees the branches it heads, plus any trade_type 1 branch
                        // whose code equals the grant string. Other branches see only their own
                        // four-character code.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sb.Append(" AND left(t_wm_sheet_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchGrantStr + " or (trade_type = '1' and branch_no =" + branchGrantStr + ") )");
                        }
                        else
                        {
                            sb.Append(" AND left(t_wm_sheet_master.branch_no,4)=" + branchGrantStr);
                        }
                    }
                    else sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//区域管理
                {
                    if (!String.IsNullOrEmpty(branchGrantStr))//有授权的区域
                    {
                        // An area login is limited to the granted list, and any trade_type 1
                        // branch is always excluded here.
                        sb.Append(" AND left(t_wm_sheet_master.branch_no,4) IN(" + branchGrantStr + ")");
                        sb.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");//有授权的区域，直营门店要单独授权方可查看
                    }
                    else sb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")// 集团管理
                {
                    if (!String.IsNullOrEmpty(branchGrantStr))
                    {
                        //非超级账套仓库过滤
                        var superFlag = (new OperGrantService()).SuperGrant_flag(currentOperId);
                        // Non-super operators lose branches whose header is not 0000 and all
                        // trade_type 1 branches. Super operators get no extra branch filter.
                        if (!superFlag)
                        {
                            sb.Append(" AND left(t_wm_sheet_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else sb.Append(" AND 1=2");
                }
            }

            DataRightType dataRight = DataRightType.none;
            string dataGrantStr = null;
            // Item data rights are applied only when price data authorization is on. In that case
            // a failed CheckDataGrant returns no rows. When it is off, no item filter is added.
            // dataGrantStr is inserted into IN lists unchanged.
            var isUansPriceDataAuth = UsePriceDataAuthorization();
            //商品数据权限
            var isCheck = CheckDataGrant(currentOperId, out dataRight, out dataGrantStr);
            //判断是否使用数据授权和报价数据权限
            if (isUansPriceDataAuth)
            {
                if (isCheck)
                {
                    if (dataRight == DataRightType.brand)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With the setting at 1, brands must match the granted codes exactly.
                        // Otherwise a brand passes when its first two or its first one characters
                        // are granted.
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(
                             " AND (t_bd_item_info.item_brand IN({0})) ", dataGrantStr);
                        }
                        else
                        {
                            sb.AppendFormat(
                             " AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantStr);
                        }
                    }
                    else if (dataRight == DataRightType.clsno)
                    {
                        // A class passes when its first two or its first one characters are in the
                        // granted list.
                        sb.AppendFormat(
                               " AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantStr);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            // GROUP BY is appended to the builder, so it ends up after every WHERE condition. Any
            // clause appended after this line would fall after the grouping.
            sb.Append(@"  GROUP BY t_wm_sheet_master.branch_no, 
			                left(t_bd_item_info.item_clsno,2),
			                t_bd_item_cls.item_clsname,
			                t_bd_branch_info.branch_name    ");
            var sqlWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            // string.Format treats every brace in strSql as format syntax, so the SQL text may
            // contain no braces besides {0}.
            var sqlString = string.Format(strSql, sqlWhere);

            return sqlString;
        }
        /// <summary>
        /// Totals expression over the report rows. profit_per is the raw profit-to-sales ratio as
        /// text, or 0 when total sales are 0. HandleExportSumDatas reformats it on export.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,SUM(profit_amt) AS profit_amt ,convert(varchar,case when sum(sub_amt)<>0 then SUM(profit_amt)/SUM(sub_amt) else 0 end) as profit_per  ";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no asc";
        }

        /// <summary>
        /// Builds the parameters that match the optional filters in GetSqlString. The time argument
        /// only sets the end bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var defaultDateStart = new DateTime(1900, 1, 1, 0, 0, 0);
                // A begin date that converts to null becomes midnight of the year 1900, which
                // leaves the lower bound effectively open.
                if (beginDate != null) defaultDateStart = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", defaultDateStart));
            }
            if (conditions.ContainsKey("endDate") &&
                !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["endDate"].ToObject<DateTime?>();
                var defaultDateStart = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    // If the end date is on or after today and time is given, time becomes the
                    // upper bound. Otherwise the end date is moved to 23:59:59 of that day, so the
                    // whole day is included. A null end date keeps the year-9999 bound.
                    if (DateTime.Compare(beginDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        defaultDateStart = time.Value;
                    }
                    else
                    {
                        defaultDateStart = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", defaultDateStart));
            }
            if (conditions.ContainsKey("branch_no") &&
                !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each of these LIKE filters match by prefix.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") &&
                 !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            return list;
        }
        //处理导出数据
        protected override void HandleExportDatas(List<RptWholesaleProfitClsSummaryDTO> lst)
        {
            // Runs the base handling first, then overwrites each row's profit rate. For example,
            // profit_amt 25 and sub_amt 100 give 0.25, written as "25.00%". A zero or null
            // sub_amt, or a null profit_amt, gives "0.00%".
            base.HandleExportDatas(lst);

            decimal? profit_per;
            foreach (var row in lst)
            {
                profit_per = (row.sub_amt == 0 || row.sub_amt == null) ? 0 : row.profit_amt / row.sub_amt;
                decimal profit;

                if (profit_per.HasValue)
                    profit = profit_per.Value;
                else
                    profit = 0;

                row.profit_per = profit.ToString("0.00%");
            }
        }
        //处理导出数据
        protected override void HandleExportSumDatas(RptWholesaleProfitClsSummaryDTO sum)
        {
            decimal? profit_per;

            // Applies the same ratio rule to the totals row, replacing the raw ratio text produced
            // by GetSumSqlString.
            profit_per = (sum.sub_amt == 0 || sum.sub_amt == null) ? 0 : sum.profit_amt / sum.sub_amt;
            decimal profit;

            if (profit_per.HasValue)
                profit = profit_per.Value;
            else
                profit = 0;

            sum.profit_per = profit.ToString("0.00%");
        }
    }
}
