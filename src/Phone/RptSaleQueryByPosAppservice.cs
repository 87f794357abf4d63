/*
 * Builds a per-item sales ranking query over t_da_jxc_daysum for the phone report base class. The
 * fixed SQL template takes filter conditions at {0} and an ORDER BY at {1}. GetSqlString fills
 * them from the optional branch and keyword filters, the operator's branch grant and the brand or
 * class data right. GetParams supplies @flag, the date range, the branch prefix and the keyword.
 * Because @flag is always the first CASE value, quantities and amounts come from the front-end POS
 * columns only.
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
    public class RptSaleQueryByPosAppservice : BasePhoneReportAppService<RptSaleQueryByPosDTO>
    {
        #region BasePhoneReportAppService
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
          bool isAreaLogin,
          string currentAreaNo)
        {
            // Composite format template with {0} for WHERE conditions and {1} for ORDER BY. The
            // CASE on @flag picks which columns feed so_qty and so_amt.
            var summPass = "";
            const string sqlText = @"              
select item_no,item_name,so_qty as sale_qty, so_amt as sale_amt
from (
	SELECT 
		A.item_no,B.item_name,
		isnull(sum(
			case @flag 
				when '前台零售'
				then isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)
				when '后台批发'
				then isnull(A.so_qty,0) 
				when '全部'  
				then isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)
				else 0 
			end 
		),0)  as so_qty,
		isnull(sum(
		case @flag 
				when '前台零售'
				then isnull(pos_amt,0) - isnull(pos_ret_amt,0) 
				when '后台批发'
				then isnull(A.so_amt,0)
				when '全部'
				then isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) 
				else 0 
			end 
		),0)  as so_amt,
		isnull(sum(A.avg_cost_amt),0)   as avg_cost_amt,
		isnull(sum(A.avg_profit_amt),0) as avg_profit_amt,
		CASE ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0) WHEN 0 THEN 0  ELSE 
		isnull(sum(A.avg_profit_amt),0)/ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)), 0)  END AS avg_rate
	FROM t_da_jxc_daysum A with(nolock) 
	left join t_bd_item_info  B on   A.item_no = B.item_no
	left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no
	WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0}                                
		and (isnull(A.pos_qty,0) <> 0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
	GROUP BY A.item_no,B.item_name,B.unit_no,B.item_size
) AA where  (so_qty<>0 or so_amt<>0 or avg_cost_amt<>0 or avg_profit_amt<>0 )
{1}

                ";

            // sqlBuilder collects the extra WHERE conditions for {0}, and sortSqlBuilder collects
            // the ORDER BY for {1}.
            var sqlBuilder = new StringBuilder();
            var sortSqlBuilder = new StringBuilder();

            // Only "sale_qty" sorts by quantity, and any other or missing orderBy sorts by amount.
            // Order is always descending, and no client text reaches the SQL.
            if (conditions.ContainsKey("orderBy") && !string.IsNullOrEmpty(conditions["orderBy"].ToObject<string>().Trim()))
            {
                var orderby = conditions["orderBy"].ToObject<string>().Trim();
                if (orderby == "sale_qty")
                {
                    sortSqlBuilder.AppendFormat("order by {0} desc ", "sale_qty");
                }
                else
                {
                    sortSqlBuilder.AppendFormat("order by {0} desc ", "sale_amt");
                }
            }
            else
            {
                sortSqlBuilder.AppendFormat("order by {0} desc ", "sale_amt");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no is the client's prefix plus '%' from GetParams. It is compared with
                // the full branch_no of the sale row.
                sqlBuilder.Append(@" AND a.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                sqlBuilder.Append(@" AND (( a.item_no LIKE @search ) or b.item_subno LIKE @search or b.item_name LIKE @search )  ");
            }
            // Branch scope depends on the operator. Operator "1001" gets no branch restriction.
            // Any other operator with an empty grantBranch gets "1=2", which returns no rows.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch sees the branches it heads plus the trade_type '1'
                        // branch with its own number. A non-header branch sees only its own
                        // four-character branch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sqlBuilder.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            sqlBuilder.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else sqlBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" is limited to its granted branches, with
                        // trade_type '1' branches removed.
                        sqlBuilder.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        sqlBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else sqlBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // At "0000" without an area login, grantBranch is only checked for
                        // emptiness. Rows are limited to branches whose header is '0000' and whose
                        // trade_type is not '1'.
                        sqlBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }else sqlBuilder.Append(" AND 1=2");
                }
            }
            DataRightType dataRightType;
            string authStr;
            var grantflag = UsePriceDataAuthorization();
            var hashGrant = CheckDataGrant(currentOperId, out dataRightType, out authStr);
            // This uses the same data-right rules as the per-item report, applied to the b alias.
            // If authorization is on but the operator has no data grant, the query gets "1=2".
            if (grantflag)
            {
                if (hashGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        var sysFlag = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (sysFlag == "1")
                        {
                            sqlBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", authStr);
                        }
                        else
                        {
                            sqlBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", authStr);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        sqlBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", authStr);
                    }
                }
                else
                {
                    sqlBuilder.Append(" AND 1=2");
                }
            }


            // Conditions fill {0} before GROUP BY, and the sort fills {1} after the outer filter.
            string strSql = string.Format(sqlText, sqlBuilder, sortSqlBuilder);
            return strSql;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var now = DateTime.Now;
            DateTime? today = now;
            var code = new List<SqlParameter>();
            // @flag is fixed to the first CASE value. So so_qty = pos_qty - pos_ret_qty +
            // pos_send_qty and so_amt = pos_amt - pos_ret_amt.
            code.Add(new SqlParameter("@flag", "前台零售"));
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDate2 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginDate2 = beginDate.Value;
                code.Add(new SqlParameter("@beginDate", beginDate2) { SqlDbType = System.Data.SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDate2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date at or after now becomes the current time. A past end date at
                    // midnight becomes 23:59:59 of that day, and any other past end date is kept.
                    if (DateTime.Compare(endDate.Value, DateTime.Now) >= 0 && today.HasValue)
                    {
                        //如果结束日期大于等于当天日期,则直接用当前时间替换
                        endDate2 = today.Value;
                    }
                    else
                    {
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            endDate2 = endDate.Value;
                        }
                        else
                        {
                            endDate2 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                code.Add(new SqlParameter("@endDate", endDate2) { SqlDbType = System.Data.SqlDbType.DateTime });        
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                code.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
            else
            {
                // '%' is the fallback, so the @branch_no parameter always exists.
                code.Add(new SqlParameter("@branch_no", "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            }
                        
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                code.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + '%') { SqlDbType = System.Data.SqlDbType.VarChar, Size = 50 });
            }

            return code;
        }

        protected override string GetDefaultSort()
        {
            // Empty because the ORDER BY is already built into the query text through {1}.
            return string.Empty;
        }
        #endregion
    }
}
