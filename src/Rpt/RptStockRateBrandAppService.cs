/*
 * Builds the per-branch, per-brand stock turnover report from the monthly ledger. An inner query
 * sums sales, opening and closing stock amounts, closing quantity and cost per branch and brand.
 * The outer select derives average stock, average price, turnover and turnover days from those
 * sums. GetSqlString combines the join terms, user filters, branch access rules and brand or class
 * data rights into one WHERE clause. GetParams supplies @month, @monthdaynum and @branch_no to
 * match.
 */
using Newtonsoft.Json.Linq;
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
    /// 品牌库存周转率报表
    /// </summary>
    public class RptStockRateBrandAppService : BaseReportAppService<RptStockRateBrandDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType
            ,bool isAreaLogin, string currentAreaNo)
        {
            // Average stock is (opening + closing) / 2: 100 and 300 give 200. Turnover is cost
            // over average stock, so cost 400 gives 2. c_zj is also 0 when quantity or cost is 0,
            // and c_velocity is also 0 when the stock sum is not positive. c_zj_stock returns 0
            // when average stock or cost is zero and is rounded to one decimal place. {0} takes
            // the WHERE clause and {1} closes the derived table t.
            string sql = @"select 
                        t.item_brand,           --品牌编码
                        t.item_brandname,         --品牌名称
                        t.sale_qty,             --销售数量
                        t.sale_amt,             --销售金额
                        c_avg_amt=case when t.init_amt+t.remain_amt=0 then 0 else (t.init_amt+t.remain_amt)/2 end,              --本月平均库存金额
                        c_sale_avgamt = case  when t.sale_amt=0 or t.sale_qty=0 then 0 else t.sale_amt/t.sale_qty end,--平均销售金额
                        c_zj= case when t.init_amt+t.remain_amt=0 or sale_qty=0 or cost_amt=0 then 0 else cost_amt/((t.init_amt+t.remain_amt)/2) end ,--品牌周转率
                        t.in_qty,               --总库存数量
                        t.cost_amt,             --总销售成本金额
                        c_velocity = case when t.init_amt+t.remain_amt<=0 or cost_amt=0 then 0 else cost_amt/((t.init_amt+t.remain_amt)/2) end,--分店库存周转率 
                        c_zj_stock= case when (convert(decimal(16,4),round(case when t.init_amt+t.remain_amt=0 or cost_amt=0 or cost_amt/((t.init_amt+t.remain_amt)/2)=0 then 0 else @monthdaynum/(cost_amt/((t.init_amt+t.remain_amt)/2)) end,1) ))<0 then 0 
                        else (convert(decimal(16,4),round(case when t.init_amt+t.remain_amt=0 or cost_amt=0 or cost_amt/((t.init_amt+t.remain_amt)/2)=0 then 0 else 365/(cost_amt/((t.init_amt+t.remain_amt)/24)) end,1) )) end,--库存周转天数
                        (select e.branch_name from dbo.t_bd_branch_info e where e.branch_no=t.branch_no) as branch_name, --仓库编码
                        t.branch_no 
                        from 
                        (select a.branch_no,
                        c.item_brand,
                        c.item_brandname,
                        sum(a.so_qty + a.pos_qty)  as sale_qty,
                        sum(isnull(a.so_amt,0) + isnull(a.pos_amt,0))  as sale_amt,
                        sum(isnull(a.init_amt,0))            as init_amt,
                        sum(a.settle_amt)          as remain_amt,
                        sum(a.settle_qty ) as in_qty,
                        sum(a.avg_cost_amt)        as cost_amt 
                        from t_da_jxc_month a,
                        t_bd_item_info b,
                        t_bd_item_brand c
          {0} {1}";

          StringBuilder whereSql = new StringBuilder();
            // The three tables are listed comma-style, so these terms are the joins. Dropping
            // either key term would multiply rows across items or brands.
            whereSql.Append(" AND b.item_stock='1'");
            whereSql.Append(" AND a.item_no = b.item_no");
            whereSql.Append(" AND c.item_brand = b.item_brand  ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Pairs with the @branch_no parameter that GetParams builds with a trailing %, so
                // branches match by prefix.
                whereSql.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // Added under the same check that makes GetParams add @month, so the parameter is
                // always present when referenced.
                whereSql.Append(" AND (convert(varchar(6),a.oper_date) like @month)");
            }
            // The branch filter value is pasted straight into the SQL, so GetGrantBranch must
            // return text that is already valid at each place it is used. In every branch of the
            // checks below, an empty value adds 1=2 and returns no rows.
            string dataGrandFilter = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!String.IsNullOrEmpty(dataGrandFilter))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Only the first four characters of a.branch_no are compared, so
                            // longer sub-codes roll up to their four-character branch. For a head
                            // branch, the allowed set is the branches under it plus itself when
                            // its trade_type is 1.
                            whereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + dataGrandFilter + " or (trade_type = '1' and branch_no =" + dataGrandFilter + ") )");
                        }
                        else
                        {
                            whereSql.Append(" AND left(a.branch_no,4)=" + dataGrandFilter + "");
                        }
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!String.IsNullOrEmpty(dataGrandFilter))
                    {
                        whereSql.Append(" AND left(a.branch_no,4) IN(" + dataGrandFilter + ")");
                        // For an area login, the allowed set is the returned list minus every
                        // branch whose trade_type is 1.
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!String.IsNullOrEmpty(dataGrandFilter))
                    {
                        // Here the filter value serves only as a non-empty test. Access is set by
                        // excluding branches that have a head other than 0000 or a trade_type of
                        // 1.
                        whereSql.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereSql.Append(" AND 1=2");
                }
            }

            // 数据权限控制

            DataRightType grantDataType;
            string grantDataValues;
            var priceDataAuthorization = UsePriceDataAuthorization();
            var hasPriceDataValue = CheckDataGrant(currentOperId, out grantDataType, out grantDataValues);
            // Applies only when price data authorization is on. An operator with no grant values
            // then sees nothing. With authorization off, no brand or class limit is added.
            if (priceDataAuthorization)
            {
                if (hasPriceDataValue)
                {
                    if (grantDataType == DataRightType.Brand)
                    {
                        // 品牌权限
                        string braodOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When the system setting brand_one_level_6bit is 1, brands must match the
                        // granted values exactly. Otherwise a brand passes if its first two or
                        // first one characters are in the list.
                        if (braodOneLevel6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", grantDataValues);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", grantDataValues);
                        }
                    }
                    else if (grantDataType == DataRightType.Cls)
                    {
                        // 分类权限
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantDataValues);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }
            string groupSql = "  group by a.branch_no,c.item_brand,c.item_brandname ) as t  ";
            // whereSql always holds the join terms at this point, so WHERE is always emitted. The
            // leading 1=1 lets every fragment begin with AND.
            string where = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            string mysql = string.Format(sql, where, groupSql);
            return mysql;
        }

        protected override string GetSumSqlString()
        {
            string str =
                @"(case  when SUM(sale_amt)=0 or SUM(sale_qty)=0 then 0 else SUM(sale_amt)/SUM(sale_qty) end) AS c_sale_avgamt,SUM(in_qty) AS in_qty,SUM(cost_amt) AS cost_amt,
SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
            return str;
        }
        protected override string GetDefaultSort()
        {
            return "branch_no , item_brand"; //库存周转报表 
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();

            // 月份条件
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // 月份折天数
                int year = Convert.ToInt32(conditions["month"].ToObject<string>().Trim().Substring(0, 4));
                // Expects @month as yyyyMM. sqlParameters[0] is @month only because it was added
                // first, so this step must keep that order. A value shorter than six characters
                // makes Substring throw.
                int month = Convert.ToInt32(sqlParameters[0].Value.ToString().Substring(4, 2));
                sqlParameters.Add(new SqlParameter("@monthdaynum", DateTime.DaysInMonth(year, month)));
            }
            else
            {
                // Always supplied, because the SQL uses @monthdaynum even when no month is
                // selected.
                sqlParameters.Add(new SqlParameter("@monthdaynum", 31));
            }

            // 门店条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            return sqlParameters;
        }

    }
}
