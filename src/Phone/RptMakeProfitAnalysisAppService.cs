/*
 * Builds sales and profit SQL over the sales flow table in one of three shapes chosen by
 * show_type: a per-branch list sorted by profit, a per-day series, or a single total. All three
 * share an inner query that turns each flow row into a signed sale amount, cost amount and
 * quantity, and leaves a {0} slot in its WHERE clause. GetSqlString fills that slot with a
 * fragment built from the branch filter, the operator's branch scope and, when price authorization
 * is in use, the operator's brand or category grant. GetParams supplies the @beginDate, @endDate
 * and @branch_no values the SQL names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 赚钱分析
    /// </summary>
    public class RptMakeProfitAnalysisAppService : BasePhoneReportAppService<RptMakeProfitAnalysisDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
          string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sql stays empty when show_type is missing, blank or not one of the three known
            // values, and the method then returns an empty string.
            string sql = "";
            StringBuilder sbWhere = new StringBuilder(); StringBuilder sbWhere2 = new StringBuilder();
            if (conditions.ContainsKey("show_type") && !string.IsNullOrEmpty(conditions["show_type"].ToObject<string>().Trim()))
            {
                var show_type = conditions["show_type"].ToObject<string>().Trim();
                if (show_type == "show_list")//显示列表
                {
                    // When sell_way is 'B', money, cost and quantity are all negated; when it is
                    // 'C', cost is counted and sale money is 0. Cost is cost_price times quantity.
                    // profit_amt is sale minus cost, and profit_per divides it by sale. For
                    // example, sale 100 and cost 80 give 20 and 0.2. The result is 0 when either
                    // the profit or the sale total is 0, so there is never a division by zero.
                    sql = @"select a.branch_no,a.branch_name,sum(a.sale_amt) as sale_amt,(sum(A.sale_amt)-sum(A.cost_amt)) as profit_amt,
                        case when ((sum(A.sale_amt)-sum(A.cost_amt))=0 or sum(A.sale_amt)=0) then 0 else (sum(A.sale_amt)-sum(A.cost_amt))/sum(a.sale_amt) end as profit_per
                        from(
	                        SELECT a.item_no,left(a.branch_no,4) as branch_no,b.branch_name,
	                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
	                        isnull(case sell_way when 'C' then (cost_price*sale_qnty) when 'B' then (cost_price*sale_qnty*(-1)) else (cost_price*sale_qnty) end,0) as cost_amt,
	                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
	                        from t_rm_saleflow a with(nolock) 
	                        inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4)=b.branch_no 
	                        inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no
	                        where 1=1 and a.oper_date between @beginDate AND @endDate {0}
                        ) a
                        group by a.branch_no,a.branch_name
                        order by profit_amt desc";
                }
                else if (show_type == "show_line")//折线图
                {
                    // Style 121 cut to ten characters keeps only the yyyy-mm-dd part, so all sales
                    // of one day fall into one group; days are listed newest first.
                    sql = @"select a.oper_date,sum(a.sale_amt) as sale_amt,(sum(A.sale_amt)-sum(A.cost_amt)) as profit_amt,
                                case when ((sum(A.sale_amt)-sum(A.cost_amt))=0 or sum(A.sale_amt)=0) then 0 else (sum(A.sale_amt)-sum(A.cost_amt))/sum(a.sale_amt) end as profit_per
                                from(
	                                SELECT a.item_no,left(a.branch_no,4) as branch_no,b.branch_name,CONVERT(varchar(10),a.oper_date,121) as oper_date,
	                                isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
	                                isnull(case sell_way when 'C' then (cost_price*sale_qnty) when 'B' then (cost_price*sale_qnty*(-1)) else (cost_price*sale_qnty) end,0) as cost_amt,
	                                isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
	                                from t_rm_saleflow a  with(nolock)
	                                inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4)=b.branch_no 
	                                inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no
	                                where 1=1 and a.oper_date between @beginDate AND @endDate {0}
                                ) a
                                group by a.oper_date
                                order by a.oper_date desc";
                }
                else if (show_type == "show_pie")//饼状图
                {
                    // Returns a single row with no grouping. Over no matching rows SUM yields
                    // NULL, which isnull turns into 0; no profit percentage is computed here.
                    sql = @"select isnull(sum(a.sale_amt),0) as sale_amt,isnull((sum(A.sale_amt)-sum(A.cost_amt)),0) as profit_amt
                                from(
	                                SELECT a.item_no,left(a.branch_no,4) as branch_no,b.branch_name,
	                                isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
	                                isnull(case sell_way when 'C' then (cost_price*sale_qnty) when 'B' then (cost_price*sale_qnty*(-1)) else (cost_price*sale_qnty) end,0) as cost_amt,
	                                isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
	                                from t_rm_saleflow a with(nolock)
	                                inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4)=b.branch_no 
	                                inner join t_bd_item_info c with(nolock) on a.item_no=c.item_no
	                                where 1=1 and a.oper_date between @beginDate AND @endDate {0}
                                ) a
                               ";
                }

            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Inside the inner query a is the flow table; GetParams adds a trailing %, so this
                // is a prefix match, e.g. 0001 also matches 000101.
                sbWhere.Append(" AND a.branch_no LIKE @branch_no ");
            }

            // Same scope rules as the loss report, tested here on b, the branch info row joined on
            // the first four characters of the flow's branch number.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips the scope filter; for others an empty grant adds " AND 1=2" and
            // no rows come back.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees branches whose branch_header equals the grant,
                            // plus the granted branch itself when its trade_type is '1'.
                            sbWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            sbWhere2.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(b.branch_no,4)=" + grantBranch);
                            sbWhere2.Append(" AND left(b.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                        sbWhere2.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Area login at head office: only the granted branches, excluding
                        // trade_type '1' branches.
                        sbWhere.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        sbWhere2.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        sbWhere2.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                        sbWhere2.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//总部
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Head office login without area: the grant is only checked for emptiness;
                        // branches under another header and trade_type '1' branches are left out.
                        sbWhere.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        sbWhere2.Append(" AND left(b.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                        sbWhere2.Append(" AND 1=2");
                    }
                }
            }

            //数据权限
            var hasAuthorityToViewPrice = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string dataGrantContent;
            // The grant filter applies only when UsePriceDataAuthorization returns true. Then a
            // false return from CheckDataGrant adds " AND 1=2", a brand grant filters on
            // c.item_brand, a category grant on c.item_clsno, and any other type adds nothing.
            var checkDataGrantReturn = CheckDataGrant(currentOperId, out dataRightType, out dataGrantContent);
            if (hasAuthorityToViewPrice)
            {
                if (checkDataGrantReturn)
                {
                    // dataGrantContent is written unchanged into IN(...), so it has to be a
                    // comma-separated list in SQL form already.
                    if (dataRightType == DataRightType.Brand)
                    {
                        // DataGrant = 1 按品牌
                        var oneLevelBrandLength = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", defaultVal: "0");
                        // With brand_one_level_6bit equal to 1 the brand must be in the list
                        // exactly; otherwise a brand matches when its first two characters or its
                        // first character are in the list. The lookup passes 0 as the default.
                        if (oneLevelBrandLength == "1")
                        {
                            sbWhere.AppendFormat(" AND (c.item_brand IN({0})) ", dataGrantContent);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", dataGrantContent);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)
                    {
                        //DataGrant =0 按原部类
                        sbWhere.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", dataGrantContent);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }

            // {0} must be the only brace pair in the SQL text; a literal brace added to it would
            // have to be doubled for Format to accept it.
            string result = string.Format(sql, sbWhere);
            return result;

        }

        /// <summary>
        /// Each parameter is added only when its key is present and non-blank after trimming.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // The current time; an end date at or after now is replaced by this value.
            DateTime? entDt = DateTime.Now;
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var tmp = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback used when the value parses to null.
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tmp != null)
                    begin = tmp ?? new DateTime();
                list.Add(new SqlParameter("@beginDate", begin) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var tmp = conditions["endDate"].ToObject<DateTime?>();
                // Far-future fallback, kept only when the end value parses to null, because the
                // braceless if below takes the whole if/else as its body.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);//endDate精度为天,
                if (tmp != null)
                    //当结束日期>=当前时间
                    if (DateTime.Compare(tmp.Value, DateTime.Now) >= 0 && entDt != null)
                    {
                        end = entDt.Value;
                    }
                    else
                    {
                        // A past end carrying a time of day is used as sent; a bare date is
                        // widened to 23:59:59 of that day, so midnight becomes 23:59:59 the same
                        // day and the whole day counts.
                        if (tmp.Value.TimeOfDay.Ticks > 0)
                        {
                            end = tmp.Value;
                        }
                        else
                        {
                            end = tmp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                list.Add(new SqlParameter("@endDate", end) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in GetSqlString a prefix match; the value is
                // limited to 8 characters.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            return list;
        }

        /// <summary>
        /// No default sort; the list and line shapes carry their own ORDER BY.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
