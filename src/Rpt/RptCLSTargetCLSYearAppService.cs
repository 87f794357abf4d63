/*
 * Builds the SQL for a yearly report that compares each item class's sales and profit targets with
 * the amounts recorded for that year. GetSqlString fills a fixed query template with WHERE
 * fragments chosen from the request conditions and the operator's data rights. GetParams supplies
 * the parameters those fragments reference, using the same condition checks so each referenced
 * parameter exists. GetSumSqlString and GetDefaultSort give the totals expression and the sort
 * column for the columns the query returns.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 分类目标达成情况统计报表
    /// </summary>
    public class RptCLSTargetCLSYearAppService : BaseReportAppService<RptCLSTargetCLSYearDTO>
    {
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query reads class targets with time_type '1' and plan_type '1'. For each
            // one it sums monthly so_amt plus pos_amt, and avg_profit_amt, over items whose
            // oper_date starts with year_month and whose class code starts with the target's class
            // code, giving 0 when nothing matches. The outer query formats the ratios: yearamt
            // 1500 against targetamt 2000 gives 75, shown as '75.00%'. A zero sales target shows
            // '0.00', and a zero profit target shows '100.00%'.
            string strSql = @"select a.year_month,a.code_id,a.codeName,a.targetamt,a.yearamt,
                            case when a.targetamt=0 then '0.00' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.yearamt/a.targetamt*100))+'%'  end as yearper
                            ,a.targetprofit_amt,a.profit_amt,
                            case when a.targetprofit_amt=0 then '100.00%' else CONVERT(varchar(10),CONVERT(decimal(16,2),a.profit_amt/a.targetprofit_amt*100))+'%'  end as profit_amtper
                            from 
                            (
                                select a.year_month,a.code_id,b.item_clsname as codeName,a.sale_amt as targetamt,
                                isnull(
                                (	
                                    Select sum(isnull(so_amt,0) + isnull(pos_amt,0) ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where left(oper_date,4) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
                                ),0.00) as yearamt 
                                ,a.profit_amt as targetprofit_amt,
                                isnull(
                                (	
                                    Select sum( avg_profit_amt ) 
                                    from t_da_jxc_month e
                                    inner join t_bd_item_info f on e.item_no=f.item_no
                                    where left(oper_date,4) = a.year_month and left(f.item_clsno,LEN(b.item_clsno)) = b.item_clsno
                                ),0.00) as profit_amt 
                                from t_da_sale_target a
                                inner join t_bd_item_cls b on a.code_id=b.item_clsno
                                where a.time_type='1' and a.plan_type='1' {0} {1} 
                            )a";

            // sbWhere fills placeholder {0} and sbWhere2 fills {1}. Both land in the inner WHERE
            // after the fixed type filters, so each fragment must begin with AND.
            StringBuilder sbWhere = new StringBuilder();

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // GetParams appends '%', so a class code of '01' also selects sub-classes such as
                // '0102'.
                sbWhere.Append(" and a.code_id like @code_id ");
            }

            StringBuilder sbWhere2 = new StringBuilder();
            //年份
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                // GetParams binds the year without a wildcard, so this LIKE matches the exact text
                // unless the caller's value itself contains wildcards.
                sbWhere2.Append(" and a.year_month like @year_month ");
            }

            //商品部门完善商品分类权限
            DataRightType type;
            string subTypeVals;
            bool IsOpenAuth = UsePriceDataAuthorization();
            // The restriction below applies only when price-data authorization is on. subTypeVals
            // is spliced verbatim into IN(...), so it must already form a valid SQL list.
            bool IsGrant = this.CheckDataGrant(currentOperId, out type, out subTypeVals);
            if (IsOpenAuth)
            {
                if (IsGrant)
                {
                    if (type == DataRightType.GrantByItem)
                    {
                    }
                    else if (type == DataRightType.GrantByCls)
                    {
                        // Matches the first two and the first one characters of the class code
                        // against the granted values; for example, a granted '01' admits '0105'.
                        sbWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", subTypeVals);
                    }
                }
            }

            string strWhere = sbWhere.ToString();
            string strWhere2 = sbWhere2.ToString();

            strSql = string.Format(strSql, strWhere, strWhere2);

            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // Totals only the numeric columns; the percentage columns are text and are left out.
            return " sum(targetamt) as targetamt,sum(yearamt) as yearamt,sum(targetprofit_amt) as targetprofit_amt,sum(profit_amt) as profit_amt ";
        }

        protected override string GetDefaultSort()
        {
            return "code_id";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();

            //itmClsNo
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@code_id", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //year
            if (conditions.ContainsKey("year_month") && !string.IsNullOrEmpty(conditions["year_month"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_month", conditions["year_month"].ToObject<string>().Trim()));
            }

            return paras;
        }
    }
}
