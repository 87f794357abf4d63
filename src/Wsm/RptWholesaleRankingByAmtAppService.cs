/*
 * Produces a per-customer wholesale ranking. GetSqlString aggregates approved SO and RI sheet
 * details, counting SO as sales and RI as returns, into quantity, amount, cost, gross-profit and
 * tax totals grouped by customer. It then narrows the rows by date, branch, customer, the
 * operator's branch grant and optional brand or class data rights. GetParams supplies the date,
 * branch and customer parameters using the same key checks. Export reruns the query, fills the
 * profit percentage that SQL leaves at '0.00%', appends an optional totals row and writes an Excel
 * file.
 */
using Newtonsoft.Json.Linq;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingByAmtAppService : BaseReportAppService<RptWholesaleRankingByAmtDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Customers (a) are paired with detail lines (b) through the master sheet (c), which
            // must match both the detail's sheet_no and the customer's supcust_no. Line cost is
            // cost_price, or fn_get_avg_cost when cost_price is null, times (real_qty + send_qty)
            // divided by item_qty from tr1, or by 1 when there is no tr1 row. avg_amt is sub_amt
            // minus that cost, negated for RI. Example: an SO line with cost_price 2, real_qty 10,
            // send_qty 0 and sub_amt 30 gives cost_amt 20 and avg_amt 10. sub_amt_tax divides by
            // (1 + tax), so 113 at tax 0.13 gives 100 and total_tax 13.
            string result = @" 
                   SELECT c.supcust_no,  --客户编码 
                          a.sup_name,  --客户名称
                          sum(case c.trans_no when 'SO' then b.real_qty else 0 end) as real_qty,  --销售数量 
                          sum(case c.trans_no when 'RI' then b.real_qty else 0 end)*-1 as return_qty,  --退货数量
                          sum(case c.trans_no when 'SO' then b.real_qty * valid_price else 0 end ) as sub_amt,  --销售金额
                          sum(case c.trans_no when 'RI' then b.real_qty * valid_price else 0 end )*-1 as return_amt  ,--退货金额
                          sum(case c.trans_no when 'SO' then (isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) when 'RI' then -(isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                          sum((case c.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (b.sub_amt - isnull((b.cost_price),dbo.fn_get_avg_cost(b.item_no,c.branch_no)) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                          profit_per='0.00%',---毛利率
                          sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty,0)) as send_qty,  
                 	     sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty * valid_price,0)) as send_amt,
                          sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
                 						when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                 						else 0 end) as sub_amt_tax,  
                          sum(case c.trans_no when 'SO' then (b.real_qty + isnull(b.send_qty,0)) else -(b.real_qty + isnull(b.send_qty,0)) end) as sub_qty, --小计数量
                          sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) as sml_amt ,--小计金额
                         (sum(case c.trans_no when 'SO' then b.real_qty else -b.real_qty end * b.valid_price) - 
                          sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
                 						when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
                 						else 0 end)) as total_tax 
                  FROM t_bd_supcust_info a   
                 inner join t_wm_sheet_detail_origin b on 1=1
                 inner join t_wm_sheet_master c on b.sheet_no = c.sheet_no and c.supcust_no = a.supcust_no
	        	 inner join t_bd_item_info	d on b.item_no = d.item_no
                 left join ( select tc.item_no,max(tc.item_qty) as item_qty 
                            from t_bd_item_info ti 
                            join t_bd_item_combsplit tc on ti.item_no=tc.comb_item_no 
                            where ti.combine_sta='4'
                            group by tc.item_no
                            ) as tr1 on b.item_no=tr1.item_no 
                  {0}";
            // These three fixed filters are always added, so strWhere is never empty and the
            // ternary below always produces the WHERE form. Because trans_no is limited to SO and
            // RI, the SQL branches that negate everything not SO (sub_qty, sml_amt) affect RI rows
            // only.
            StringBuilder strWhere = new StringBuilder();
            strWhere.Append(" AND a.supcust_flag = 'C'");
            strWhere.Append(" AND (c.trans_no = 'SO' or c.trans_no = 'RI')");
            strWhere.Append(" AND c.approve_flag='1'");
            // Dates filter on work_date. branch_no and supcust_no are prefix LIKE matches because
            // GetParams appends % to their values.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND c.supcust_no like @supcust_no");
            }

            //权限
            string grantQueryBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction. For other operators the
            // GetGrantBranch result is spliced into the SQL unquoted, so it must already be valid
            // SQL text: a single value, or a list in the area case. An empty grant adds 1=2, which
            // returns no rows.
            if (currentOperId != "1001") {
                if (currentBranchNo != "0000") {
                    if (!string.IsNullOrEmpty(grantQueryBranchNo)) {
                        //查询门店机构号时，需同时查询权限范围内的门店及权限范围内的门店下属电商机构
                        if (IsBranchHeader(currentBranchNo)) {
                            // Only the first four characters of branch_no are compared. The set is
                            // every branch whose branch_header equals the grant, plus the grant
                            // branch itself when its trade_type is '1'.
                            strWhere.Append(@" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantQueryBranchNo + " or (trade_type = '1' and branch_no =" + grantQueryBranchNo + ")"+ " )");
                        }
                        else {
                            strWhere.Append(" AND left(c.branch_no,4)=" + grantQueryBranchNo);
                        }
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin) {
                    // Area login at "0000" keeps branches in the granted list and removes any
                    // branch with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantQueryBranchNo)) {
                        strWhere.Append(" AND left(c.branch_no,4) IN(" + grantQueryBranchNo + ")");
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000") {
                    // For a non-area login at "0000" the grant is only tested for emptiness. The
                    // filter drops every branch whose branch_header is not '0000' and every branch
                    // with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantQueryBranchNo)) {
                        strWhere.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        strWhere.Append(" AND 1=2");
                }
            }

            // Item filtering applies only when UsePriceDataAuthorization is on. With a grant,
            // changePriceType is inserted as the IN list for brand or class; without a grant, 1=2
            // hides all rows. Any other right type adds no filter, and nothing is added at all
            // when the setting is off.
            DataRightType dataRightType = default(DataRightType);
            string changePriceType = null;
            bool isUsePriceDataAuthorization = UsePriceDataAuthorization();
            bool bl = CheckDataGrant(currentOperId, out dataRightType, out changePriceType);
            if (isUsePriceDataAuthorization) {
                if (bl) {
                    if (dataRightType == DataRightType.ItemBrand) {
                        string one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When brand_one_level_6bit is "1", the full item_brand must appear in the
                        // list. Otherwise the first two or the first one character is matched, so
                        // listing 'A' covers every brand starting with A.
                        if (one_level_6bit == "1") {
                            strWhere.AppendFormat(" AND (d.item_brand IN({0})) ", changePriceType);
                        }
                        else {
                            strWhere.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", changePriceType);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass) {
                        // Class rights match the first two or first one character of item_clsno
                        // against the same list.
                        strWhere.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", changePriceType);
                    }
                }
                else {
                    strWhere.Append(" AND 1=2");
                }
            }

            // GROUP BY is appended to strWhere itself, so it must be the last thing added; any
            // filter appended after it would land after GROUP BY.
            strWhere.Append(@"    group by c.supcust_no,sup_name");
            //添加 WHERE 条件
            string strWhereSql = (strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "");
            // The WHERE text replaces {0} through string.Format, so the SQL template must contain
            // no other braces.
            result = string.Format(result, strWhereSql);

            return result;
        }

        /// <summary>
        /// When a totals object is given, its time is passed to Query as the time argument. Returns
        /// false with error set if no rows come back or any exception occurs; otherwise sets
        /// filePath to the created file and returns true.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptWholesaleRankingByAmtDTO> sum, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try {
                DateTime? time = null;
                if (sum != null) {
                    time = sum.time;
                }
                List<RptWholesaleRankingByAmtDTO> ds = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);

                if (ds.Count == 0) {
                    error = "没有数据导出！";
                    return false;
                }

                //计算字段
                foreach (RptWholesaleRankingByAmtDTO dto in ds) {
                    // Rows with zero sub_amt keep the '0.00%' from SQL. Otherwise profit_per is
                    // avg_amt / sub_amt as a two-decimal percentage: avg_amt 50 on sub_amt 200
                    // gives "25.00%".
                    if (dto.sub_amt != 0) {
                        dto.profit_per = ((dto.avg_amt / dto.sub_amt) * 100).Value.ToString("0.00") + "%";

                    }
                }

                HandleExportDatas(ds);

                // The totals row is formatted by HandleExportSumDatas and appended after the
                // per-row percentages are computed, so its profit_per is not set here.
                if (sum != null && sum.row != null) {
                    HandleExportSumDatas(sum.row);
                    ds.Add(sum.row);
                }

                Dictionary<string, ExcelColumnFormatter> formatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> styleDic = CreateExcelColumnStyleDic();

                // Columns are written in orderIndex order, whatever order they arrive in.
                List<ExcelColumn> columnList = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(ds, columnList, formatterDic, styleDic, conditions);
                return true;
            }
            catch (Exception ex) {
                error = ex.Message;
                return false;
            }
        }

        protected override string GetSumSqlString()
        {
            // Sums each numeric column again over the grouped customer rows. supcust_no, sup_name
            // and the text profit_per are left out. total_tax stays equal to sml_amt minus
            // sub_amt_tax, because both are summed the same way.
            return @"SUM(sub_qty) AS sub_qty,SUM(sml_amt) AS sml_amt,SUM(sub_amt_tax) AS sub_amt_tax,SUM(total_tax) AS total_tax,SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }

        protected override string GetDefaultSort()
        {
            // Default ranking puts the largest net amount sml_amt first, which is sales minus
            // returns at valid_price.
            return @"sml_amt desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            // Date parameters follow the same rules as the wholesale list report: a 1900-01-01 or
            // 9999-01-01 fallback on null conversion, and an end bound of the supplied time when
            // the end date is today or later, otherwise 23:59:59 of that day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime rq = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) {
                    rq = beginDate.Value;
                }
                sqlParameterList.Add(new SqlParameter("@beginDate", rq));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime rq = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue) {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue) {
                        rq = time.Value;
                    }
                    else {
                        rq = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParameterList.Add(new SqlParameter("@endDate", rq));
            }
            // Branch and customer numbers get a trailing % to match the LIKE clauses in
            // GetSqlString.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())) {
                sqlParameterList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            return sqlParameterList;
        }
    }
}
