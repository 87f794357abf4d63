/*
 * Builds the SQL for a per-customer wholesale ranking report, along with its parameters, its
 * totals row and the Excel export. GetSqlString fills one SELECT template with a WHERE clause and
 * a GROUP BY. That clause is built from the optional date, branch and customer filters, the
 * operator's branch grant and the item data-right grant. GetParams must add a parameter for
 * exactly the same filter keys that GetSqlString tests, or the query will reference an undefined @
 * name. Export re-runs the query, fills in the margin percentage that SQL leaves as a constant,
 * appends the totals row and writes the file.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using ExcelColumn = EVMETOR.ESHOP5.Common.ExcelColumn;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptWholesaleRankingByNumAppService : BaseReportAppService<RptWholesaleRankingByNumDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Each detail line counts positive on an SO sheet and negative on an RI sheet, and the
            // return columns are negated back to positive. cost_amt divides (real_qty + send_qty)
            // by item_qty from tr1, which is the largest split quantity for items with combine_sta
            // '4', or 1 when there is none. For example, cost_price 10, real_qty 6, send_qty 2 and
            // item_qty 4 give 20. sub_amt_tax removes tax as price/(1+tax): 2 × 113 / 1.13 = 200,
            // so total_tax = 226 − 200 = 26. The {0} slot receives both the WHERE clause and the
            // GROUP BY.
            string tempSql = @" 
              SELECT c.supcust_no,  --客户编码  
                     a.sup_name,  --客户名称
                     sum(case c.trans_no when 'SO' then b.real_qty else 0 end) as real_qty,  --销售数量  
                     sum(case c.trans_no when 'RI' then b.real_qty else 0 end)*-1 as return_qty,  --退货数量 
                     sum(case c.trans_no when 'SO' then b.real_qty * valid_price else 0 end ) as sub_amt,  --销售金额 
                     sum(case c.trans_no when 'RI' then b.real_qty * valid_price else 0 end )*-1 as return_amt  ,--退货金额
                     sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty,0)) as send_qty,  
	                 sum((case c.trans_no when 'RI' then -1 else 1 end)* isnull(b.send_qty * valid_price,0)) as send_amt,  
                     sum(case c.trans_no when 'SO' then (isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) when 'RI' then -(isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) else 0 end ) as cost_amt,  --成本金额
                     sum((case c.trans_no when 'RI' then -1 when 'SO' then 1 else 0 end)* (b.sub_amt - isnull((b.cost_price),0) *((b.real_qty + isnull(b.send_qty,0))/isnull(tr1.item_qty,1))) ) as avg_amt, 
                     profit_per='0.00%',---毛利率
	                 sum(case when c.trans_no ='SO' then b.real_qty * b.valid_price / (1 + b.tax)
					 when c.trans_no ='RI' then b.real_qty * b.valid_price / (1 + b.tax) * -1
						  else 0 end) as sub_amt_tax,   
                     sum(case c.trans_no when 'SO' then (b.real_qty + isnull(b.send_qty,0)) else -(b.real_qty + isnull(b.send_qty,0)) end) as sub_qty,  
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
            StringBuilder sbCondition = new StringBuilder();

            sbCondition.Append(" AND a.supcust_flag = 'C'");
            sbCondition.Append(" AND (c.trans_no = 'SO' or c.trans_no = 'RI') ");
            sbCondition.Append(" AND c.approve_flag='1'");
            // A filter is applied only when its key exists and its trimmed text is non-empty.
            // GetParams repeats this same test for each key, so the two must change together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so the LIKE is a prefix match.
                sbCondition.Append(" AND c.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND c.supcust_no like  @supcust_no");
            }
            // grantSupcustNo is spliced directly into the SQL text below, either as a single value
            // or inside IN(...).
            string grantSupcustNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The admin operator skips branch filtering entirely.
            if (currentOperId != OperConsts.ADMIN_ID)
            {
                if (currentBranchNo != BranchConsts.ProductCenterNo)
                {
                    if (!string.IsNullOrEmpty(grantSupcustNo))
                    {
                        // A branch header sees branches whose header is the grant value, plus the
                        // grant branch itself when its trade_type is '1'. Any other branch must
                        // match the first four characters of the branch number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbCondition.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSupcustNo + " or (trade_type = '1' and branch_no =" + grantSupcustNo + ") )");
                        }
                        else
                        {
                            sbCondition.Append(" AND left(c.branch_no,4)=" + grantSupcustNo);
                        }
                    }
                    else sbCondition.Append(" AND 1=2");
                }
                else if (currentBranchNo == BranchConsts.ProductCenterNo && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantSupcustNo))
                    {
                        sbCondition.Append(" AND left(c.branch_no,4) IN(" + grantSupcustNo + ")");
                        sbCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )" );
                    }
                    else sbCondition.Append(" AND 1=2");
                }
                else if (currentBranchNo == BranchConsts.ProductCenterNo)
                {
                    // Here the grant value is used only as a non-empty check. The filter keeps
                    // branches headed by the product center whose trade_type is not '1'.
                    if (!string.IsNullOrEmpty(grantSupcustNo))
                    {
                        sbCondition.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '" + BranchConsts.ProductCenterNo + "' or trade_type='1' )");
                    }
                    else sbCondition.Append(" AND 1=2");
                }
            }

            // The initial value is overwritten by the out parameter of CheckDataGrant.
            DataRightType grantType = DataRightType.商品大类;
            string grantItemNos = "";
            bool secondHandBrandReportDataAuthorization = UsePriceDataAuthorization();

            bool branchHasDataRight = CheckDataGrant(currentOperId, out grantType, out grantItemNos);
            // The item data-right filter applies only when UsePriceDataAuthorization is on. When
            // it is off, no item filter is added.
            if (secondHandBrandReportDataAuthorization)
            {
                if (branchHasDataRight)
                {
                    if (grantType == DataRightType.商品品牌)
                    {
                        // 过滤权限
                        string sysVal = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", BoolConsts.False, true);
                        // With the setting on, brands must match exactly. With it off, a brand
                        // passes if its first two or first one characters are in the grant list,
                        // so brand "0312" passes when "03" is granted.
                        if (sysVal == BoolConsts.True)
                        {
                            sbCondition.AppendFormat(" AND (d.item_brand IN({0})) ", grantItemNos);
                        }
                        else
                        {
                            sbCondition.AppendFormat(" AND (left(d.item_brand,2) IN({0}) OR  left(d.item_brand,1) IN({0})) ", grantItemNos);
                        }

                    }
                    else if (grantType == DataRightType.商品大类)
                    {
                        // 过滤权限
                        sbCondition.AppendFormat(" AND (left(d.item_clsno,2) IN({0}) OR left(d.item_clsno,1) IN({0})) ", grantItemNos);
                    }
                }
                else
                {
                    // If the setting is on but the operator has no data right, the report is
                    // empty.
                    sbCondition.Append(" AND 1=2");
                }
            }
            // GROUP BY is appended to the condition text so that it lands after the WHERE clause
            // in the {0} slot.
            sbCondition.Append(@"    group by c.supcust_no,sup_name");
            string strCondition = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string returnStr = string.Format(tempSql, strCondition);
            return returnStr;
        }

        /// <summary>
        /// Returns false with a message in error on empty data or any exception; otherwise it
        /// returns true and sets filePath.
        /// </summary>
        public override bool Export(string sort, bool asc, ReportSumDTO<RptWholesaleRankingByNumDTO> sum, List<ExcelColumn> columns, Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, ref string filePath, ref string error)
        {
            try
            {
                DateTime? time = null;
                // The totals row's time, if any, is handed to Query together with the filters.
                if (sum != null) time = sum.time;
                List<RptWholesaleRankingByNumDTO> list = Query(null, null, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin,  currentAreaNo, time);
                if (list.Count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                foreach (RptWholesaleRankingByNumDTO dto in list)
                {
                    //商品批零没有计算毛利率,在此进行计算
                    if (dto.sub_amt != 0 && dto.sub_amt != null)
                    {
                        dto.profit_per = ((dto.avg_amt / dto.sub_amt) * 100).Value.ToString("0.00") + "%";
                    }
                }
                HandleExportDatas(list);
                // The totals row is formatted and appended last. Its profit_per is not computed by
                // the loop above.
                if (sum != null && sum.row != null)
                {
                    HandleExportSumDatas(sum.row);
                    list.Add(sum.row);
                }
                Dictionary<string, ExcelColumnFormatter> formatterDic = CreateExcelColumnFormatterDic();
                Dictionary<string, string> formatterDic1 = CreateExcelColumnStyleDic();
                // Columns are written in orderIndex order, not in the order they were received.
                List<ExcelColumn> sortedColumns = columns.OrderBy(e => e.orderIndex).ToList<ExcelColumn>();
                filePath = createExcel(list, sortedColumns, formatterDic, formatterDic1, conditions);
                return true;
            }
            catch (Exception ex)
            {

                error = ex.Message;
                return false;
            }
        }
        protected override string GetSumSqlString()
        {
            // Only additive numeric columns are summed for the totals row; customer names and
            // profit_per are left out.
            return @"SUM(sub_qty) AS sub_qty,SUM(sml_amt) AS sml_amt,SUM(sub_amt_tax) AS sub_amt_tax,SUM(total_tax) AS total_tax,SUM(real_qty) AS real_qty
                    ,SUM(sub_amt) AS sub_amt,SUM(return_qty) AS return_qty,SUM(return_amt) AS return_amt,
                     SUM(send_qty) AS send_qty,SUM(send_amt) AS send_amt,SUM(cost_amt) AS cost_amt,
                     SUM(avg_amt) AS avg_amt";
        }

        protected override string GetDefaultSort()
        {
            // Ranks customers by net quantity, highest first.
            return "sub_qty desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> listPars = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date, the lower bound falls back to the start
                // of 1900.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue) beginDate = dt.Value;
                listPars.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // If the end date is today or later and a snapshot time is supplied, that time
                    // becomes the upper bound. Otherwise a past date is extended to 23:59:59 on
                    // the same day, so the whole day is included.
                    if (DateTime.Compare(dt.Value, DateTime.Now.Date) >= 0 && time.HasValue)//查询条件中含有当天日期则替换成createTime
                    {
                        endDate = time.Value;
                    }
                    else endDate = dt.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                listPars.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes "01" match "0102" and every other number with that
                // prefix.
                listPars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                listPars.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            return listPars;
        }
    }
}
