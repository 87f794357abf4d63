/*
 * Builds the per-item profit report query with its parameters, totals and default sort. Till sales
 * from t_rm_saleflow and approved RI/SO warehouse sheets are signed line by line and grouped per
 * item and four-character branch. The two sets are joined by UNION ALL, linked to item and
 * supplier data, and regrouped by item_no and item_name. GetParams declares the @ parameters under
 * the same key tests GetSqlString uses to emit them. GetSumSqlString and GetDefaultSort name
 * columns of the final SELECT.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Rows are RptTransferProfitItemDTO. The final SELECT yields item_no, item_name, sale_amt,
    /// profit_amt, sale_qty and source_amt.
    /// </summary>
    public class RptTransferProfitItemAppService : BaseReportAppService<RptTransferProfitItemDTO>
    {
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        /// <summary>
        /// Absent or blank condition keys omit their filter, while a key holding JSON null fails at
        /// Trim. Filter values are bound as parameters, except DisFilter and the data-right
        /// content, which go into the SQL text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A missing DisFilter counts as '0' and keeps everything. '1' keeps only rows where
            // source_amt and sale_amt differ. Other strings, or null, fail both tests and return
            // nothing.
            string disFilter = conditions.Keys.Contains("DisFilter") ? conditions["DisFilter"].ToObject<string>() : "0";
            // Quotes are doubled because the value is formatted into quoted SQL literals at three
            // points.
            if (disFilter != null) disFilter = disFilter.Replace("'", "''");
            StringBuilder sbInStockWhere = new StringBuilder();
            sbInStockWhere.Append("(");

            sbInStockWhere.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            sbInStockWhere.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
            sbInStockWhere.Append(" from ( ");



            // sell_way 'B' flips the sign of amount, source value and quantity. 'C' adds source
            // value with zero sale amount, making the full source value profit. Other values count
            // as is. E.g. a 'C' line with qty 1 and source_price 8 gives sale 0, source 8 and
            // profit 8.
            sbInStockWhere.Append(
                            @" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,
                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,
                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no 
                             ");

            sbInStockWhere.Append(" where 1=1 ");
            // oper_date is compared with the inclusive BETWEEN window built in GetParams.
            sbInStockWhere.Append(" and A.oper_date between @adt_from AND @adt_to ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbInStockWhere.Append(" and A.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Uses the branch row found through the four-character prefix, so lines without
                // one fail this test.
                sbInStockWhere.Append(" and B.branch_clsno like @as_branch_clsno ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbInStockWhere.Append(" and item_no like @as_item_no ");
            }
            
             sbInStockWhere.Append(" )A ");
            // Filtering happens per line before the sum. Zero lines and, under DisFilter '1',
            // lines with source equal to sale never reach the group.
            sbInStockWhere.Append(" where 1=1 ");
            sbInStockWhere.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbInStockWhere.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);
            sbInStockWhere.Append(" group by item_no,left(branch_no,4),branch_name  ");

             // UNION ALL keeps identical rows, so a till row and a sheet row with equal item, branch,
             // name and totals both appear.
             sbInStockWhere.Append(" union all ");
             // The sheet half must keep this column order, since UNION ALL pairs columns by
             // position, not by alias.
             sbInStockWhere.Append("SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
             sbInStockWhere.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");
             sbInStockWhere.Append(" from (");

            // For sheets, the branch comes from the master. 'RI' lines are negated, and quantity
            // is real_qty plus send_qty with null as 0. Example: an 'SO' line with real_qty 4,
            // send_qty 1, orgi_price 2 and sub_amt 9 gives sale 9, source 10 and qty 5.
            sbInStockWhere.Append(
                             @" select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,
                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,
                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,
                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty 
                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  
                                   
             ");
            sbInStockWhere.Append(" where 1=1 ");
            // Only approved ('1') RI and SO sheets count, dated by the master's work_date within
            // the same window as the till half.
            sbInStockWhere.Append(" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // B is the sheet master, so filtering uses the sheet's branch.
                sbInStockWhere.Append(" and B.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbInStockWhere.Append(" and C.branch_clsno like @as_branch_clsno  ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbInStockWhere.Append(" and A.item_no like @as_item_no ");
            }

            sbInStockWhere.Append(" )A");
            sbInStockWhere.Append(" where 1=1 ");
            sbInStockWhere.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbInStockWhere.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);
            sbInStockWhere.Append("  group by A.item_no,left(A.branch_no,4),A.branch_name "); 
            // Ends the derived table that AppendFormat inlines as A below.
            sbInStockWhere.Append(" )");

            StringBuilder sbSelect = new StringBuilder();
            sbSelect.Append("SELECT ");
            // Final grouping is per item. profit_amt is summed source minus summed sale, e.g. 50
            // and 44 give 6.
            sbSelect.Append("B.item_no,B.item_name,sum(A.sale_amt) as sale_amt,");
            sbSelect.Append("(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");
            // No class table is joined here. The INNER JOINs drop rows whose item is missing from
            // item info, or whose resolved supplier has no supcust_info row with supcust_flag 'S'.
            // The supplier is the branch main supplier, else main_supcust.
            sbSelect.AppendFormat(@" from {0} A 
                               INNER join t_bd_item_info B on A.item_no=B.item_no  
                               LEFT JOIN t_bd_branch_mainsup AS bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
						       INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S' ", sbInStockWhere.ToString());
            // The {0} is filled by string.Format after the derived table is already inlined, so
            // that text must stay free of braces.
            sbSelect.Append(" {0}");
            sbSelect.Append(" GROUP BY B.item_no,B.item_name");
            string strSelect = sbSelect.ToString();

            // Conditions for the final WHERE. They filter union rows before the item grouping.
            StringBuilder sbWhere = new StringBuilder();
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class filter reads item_clsno straight from item info as a prefix pattern.
                sbWhere.Append(" and b.item_clsno like @as_item_cls");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and b.item_brand like @as_item_brand");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Matched against the supplier resolved by the cc join, not against main_supcust
                // alone.
                sbWhere.Append(" and cc.supcust_no like @as_sup_no");
            }
            // Repeated at item/branch level, since lines can pass individually yet total zero or
            // net source equal to sale.
            sbWhere.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            sbWhere.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disFilter);

            //数据权限追加
            var condition = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(condition); 

            DataRightType type;
            string content;
            var onlyPriceGrant = UsePriceDataAuthorization();
            // Called before the onlyPriceGrant test, so it runs for every request. type and
            // content are only read when price authorization is on.
            var hasDataGrant = CheckDataGrant(currentOperId, out type, out content);
            if (onlyPriceGrant)
            {
                if (hasDataGrant)
                {
                    // content is inlined into IN(...), so it must arrive as valid list text.
                    if (type == DataRightType.Brand)
                    {
                        string oneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit");
                        // '1' compares whole brand codes. Otherwise the first one or two
                        // characters must be listed, e.g. an entry '3' admits brand 305 through
                        // left(...,1).
                        if (oneLevel6Bit == "1")
                        {
                            sbWhere.AppendFormat(" AND (B.item_brand IN({0})) ", content);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", content);
                        }
                    }
                    else if (type == DataRightType.Class)
                    {
                        // Class rights likewise accept a match on the first one or two characters
                        // of item_clsno.
                        sbWhere.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", content);

                    }
                }
                else
                {
                    // No data grant under price authorization means an always-false condition and
                    // an empty report.
                    sbWhere.Append(" AND 1=2");
                }
            }

            string condStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // Places the WHERE just ahead of GROUP BY, between the joins and the item grouping.
            string taleString = string.Format(strSelect, condStr);

            return taleString;
        }

        /// <summary>
        /// Totals over the result aliases. Renaming an alias in GetSqlString requires the same
        /// rename here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        /// Default sort. It must name a column of the final SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var parms = new List<SqlParameter>();
         
            
            // These defaults leave a side of the window effectively open when its date is missing
            // or null.
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0),
                      endTime = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? objDate;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                objDate = conditions["beginDate"].ToObject<DateTime?>();
                if (objDate != null) beginTime = (DateTime)objDate;
            }
            parms.Add(new SqlParameter("@adt_from", beginTime));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                objDate = conditions["endDate"].ToObject<DateTime?>();
                     if (objDate != null)
                {
                    DateTime datInput = (DateTime)objDate;
                    // An end date on or after today, with time given, ends the window at time.
                    // Otherwise the end is pushed to 23:59:59 of that day. With time null, today's
                    // date also takes the 23:59:59 end.
                    if (DateTime.Compare(datInput,DateTime.Now.Date)>=0 && time!=null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = ((DateTime)objDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    
                }
              
            }
            parms.Add(new SqlParameter("@adt_to", endTime));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' gives a prefix match, e.g. '0002' becomes '0002%'.
                parms.Add(new SqlParameter("@as_branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supNo = conditions["sup_no"].ToObject<string>().Trim();
                // The bracketed form '[code]rest' yields just the code, with no '%'. E.g.
                // '[A7]Supplier' becomes 'A7'. Plain text becomes a prefix pattern.
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))
                {
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@as_sup_no", supNo));
                }
                else
                {
                    parms.Add(new SqlParameter("@as_sup_no", supNo + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The key item_clsno feeds @as_item_cls. Key and parameter names differ here.
                parms.Add(new SqlParameter("@as_item_cls", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@as_branch_clsno", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern used by both union halves.
                parms.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return parms;
        }

    }
}
