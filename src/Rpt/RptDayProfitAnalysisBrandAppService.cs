/*
 * Builds the SQL for a sales gross-profit report grouped by branch, day, brand, branch area and
 * supplier sale way, read from daily stock-movement sums. GetSqlString fills one query template
 * with a WHERE clause made from the request filters, the branch access string from GrantByBranch,
 * and optional brand or class data rights. GetParams must add the matching parameters under the
 * same tests; it always supplies the date range. GetSumSqlString gives the grand-total expressions
 * over the result columns, and GetDefaultSort gives the default ordering.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售毛利分析-按品牌
    /// </summary>
    public class RptDayProfitAnalysisBrandAppService : BaseReportAppService<RptDayProfitAnalysisBrandDTO>
    {
        /// <summary>
        /// Overridden to return true for this report.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }

        /// <summary>
        /// Placeholder {0} receives the whole WHERE clause built below. Each row's supplier is the
        /// branch-specific one from t_bd_branch_mainsup, looked up by the first four characters of
        /// the branch number, or else the item's main supplier. The inner join on supplier flag 'S'
        /// drops rows where neither resolves.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net sales are so_amt + pos_amt − pos_ret_amt. For sale_way 'A', or a null sale way,
            // cost is avg_cost_amt and profit is avg_profit_amt plus kb_amt2. Any other sale way
            // uses net sales × (1 − sup_rate) as cost and net sales × sup_rate as profit: 1000 at
            // rate 0.2 gives cost 800 and profit 200. avg_percent is profit over net sales as a
            // fraction (0.2), or 0 when net sales are 0. Rows group by the full branch number but
            // display only its first four characters.
            string strSql = @"select left(d.branch_no,4) as branch_no,branch_name = 
                    (select top 1 branch_name from t_bd_branch_info where branch_no = left(d.branch_no,4)),d.oper_date,
                            i.branch_clsno,max(b.item_brand) as item_brand,
                             dbo.fn_get_brand_name(max(b.item_brand)) as item_brandname,
                            ( select top 1 branch_clsname from t_bd_branch_area where i.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                    (case isnull(cc.sale_way,'A') when 'A' then '购销' when 'C' then '联营' when 'B' then '代销' else '扣率代销' end) as item_sup_flag, 
                    sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as sale_qty,
                    sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as sale_amt,
                 --   sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                 --   (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                
           sum((case isnull(cc.sale_way,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0)) 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(cc.sale_way,'A') when 'A' then (isnull(d.avg_profit_amt,0)+isnull(d.kb_amt2,0)) 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                    ,sum(isnull(d.kb_amt2,0)) as kb_sale_amt
from t_da_jxc_daysum d left join t_bd_branch_info i on d.branch_no=i.branch_no
                    left join t_bd_item_info b on  b.item_no=d.item_no 
                    LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no=LEFT(d.branch_no,4) AND bb.item_no=d.item_no
					INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
{0} 
                     GROUP BY d.branch_no,
                                  i.branch_name,d.oper_date,
                                  b.item_brand,   
                                  i.branch_clsno,
                                  isnull(cc.sale_way,'A')";

            //条件
            StringBuilder sbWhere = new StringBuilder();
            // Both bounds are inclusive and always bound by GetParams.
            sbWhere.Append(" where d.oper_date between @beginDate and @endDate ");

            // Keeps only rows with a nonzero sales, delivery or return quantity, or a nonzero
            // kb_amt2.
            sbWhere.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0 or d.kb_amt2<>0)");

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%', so a branch number also selects every branch whose number
                // starts with it.
                sbWhere.Append(@"AND d.branch_no like @branch_no");
            }


            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand is a prefix match in the same way.
                sbWhere.Append(" AND b.item_brand LIKE @item_brand");
            }

            //供应商经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // Sale way is an exact match, with no wildcard added.
                sbWhere.Append(" AND cc.sale_way = @sale_way");
            }

            // Appends whatever GrantByBranch returns for alias d and column branch_no, given the
            // operator and login context.
            string byBranch = GrantByBranch("d", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(byBranch);


            DataRightType type;
            string subTypeVals;
            bool IsOpenAuth = UsePriceDataAuthorization();
            // Data rights narrow rows only when UsePriceDataAuthorization is true. In that case an
            // operator with no grant gets ' AND 1=2', which returns no rows.
            bool IsGrant = this.CheckDataGrant(currentOperId, out type, out subTypeVals);
            if (IsOpenAuth)
            {
                if (IsGrant)
                {
                    if (type == DataRightType.GrantByItem)
                    {
                        // For brand rights, system setting brand_one_level_6bit (default '0')
                        // picks the rule. A value of '1' compares the whole brand code with the
                        // granted list. Any other value compares the brand's first two and first
                        // one characters. subTypeVals goes verbatim into IN(...).
                        string brand_length = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_length == "1")
                        {
                            ////品牌6位
                            sbWhere.AppendFormat(" AND (b.item_brand IN({0})) ", subTypeVals);
                        }
                        else
                        {
                            ////品牌3位
                            sbWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left( b.item_brand,1) IN({0})) ", subTypeVals);
                        }
                    }
                    else if (type == DataRightType.GrantByCls)
                    {
                        // For class rights, the first two and first one characters of the class
                        // code are compared with the granted list.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", subTypeVals);
                    }

                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }
            string strWhere = sbWhere.ToString();
            // The template may contain no braces other than {0}, since string.Format would treat
            // them as format items.
            strSql = string.Format(strSql, strWhere);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // The total avg_percent is recomputed as summed profit over summed sales, not summed
            // itself. Rows of 200/1000 and 50/500 give 250/1500 ≈ 0.1667.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt\r\n"
                   + ",(case SUM(sale_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(sale_amt) end) AS avg_percent\r\n"
                   + ",SUM(kb_sale_amt) AS kb_sale_amt";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no,oper_date";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            DateTime beginDate;
            DateTime endDate;

            //开始时间
            beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? defaultVal;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                defaultVal = conditions["beginDate"].ToObject<DateTime?>();
                if (defaultVal != null)
                    beginDate = defaultVal.Value;
            }
            paras.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                defaultVal = conditions["endDate"].ToObject<DateTime?>();
                if (defaultVal != null)
                {
                    DateTime tempDate = defaultVal.Value;
                    DateTime nowT = DateTime.Now;
                    // An end date of today or later is replaced by the time argument when one is
                    // given, so the range stops at that moment. Otherwise 23:59:59 is added to the
                    // parsed value, so a midnight date covers its whole day.
                    if (DateTime.Compare(tempDate, nowT.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        //结束日，则结束时间为23时59分59秒
                        nowT = defaultVal.Value;
                        endDate = nowT.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", endDate));

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //供应商经营方式
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return paras;
        }
    }
}
