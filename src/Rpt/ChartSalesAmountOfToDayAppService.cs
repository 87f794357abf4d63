/*
 * Builds the SQL for a per-branch daily sales report that sets each day's net sales amount beside
 * the previous day's and derives the growth amount and rate. GetSqlString fills two placeholders
 * in a fixed query: {0} with branch, date and operator data-permission filters, and {1} with brand
 * or category filters on item rows. GetParams supplies the @oper_date and @branch_no parameters,
 * adding each only under the same condition test that GetSqlString uses to reference it.
 * GetSumSqlString and GetDefaultSort give the totals columns and the default ordering over the
 * outer query's aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class ChartSalesAmountOfToDayAppService : BasePhoneReportAppService<RptSalesAmountOfToDayQueryDTO>
    {
        /// <summary>
        /// Assembles the WHERE fragments in two builders and merges them into the template at the
        /// end, so the returned string holds no parameter values, only @ names that GetParams must
        /// supply.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subquery t1 sums each branch and day's net amount (so_amt + pos_amt - pos_ret_amt)
            // and labels the day before as LastDay; t2 sums the same amount per day but labels
            // that day LastDay and the next day SalesDate. A full join on branch and LastDay
            // therefore pairs each day with its previous day, and isnull turns a missing side into
            // 0. For example, today 150 and yesterday 100 give GrowthAmt 50 and growth_rate 0.5,
            // while a previous day of 0 gives a rate of 1, 0 or -1 according to the sign of
            // GrowthAmt. Days whose own amount is 0 are dropped.
            string sql = @"
            select 
	        BranchNo,BranchName as branch_name,
	        SalesQuantity as sale_qty,SalesAmount as sale_amt,
	        SalesDate as oper_date,
	        LastDay,SalesAmountOfLastDay,GrowthAmt,
	        growth_rate=(case when SalesAmountOfLastDay = 0 and GrowthAmt >0 then 1 
            when SalesAmountOfLastDay = 0 and GrowthAmt =0 then 0  
            when SalesAmountOfLastDay = 0 and GrowthAmt <0 then -1 else GrowthAmt/SalesAmountOfLastDay end) 
            from 
            (
	        
            select BranchNo,d.BranchName,D.SalesAmount,d.SalesQuantity,d.SalesDate,LastDay,
            isnull(SalesAmountOfLastDay,0) as SalesAmountOfLastDay,
		    GrowthAmt=(isnull(D.SalesAmount,0) - isnull(d.SalesAmountOfLastDay,0)) 
            from (

            select BranchNo,BranchName,SalesDate,SalesAmount,SalesQuantity,LastDay,SalesAmountOfLastDay from (
            select  isnull(t1.BranchNo,t2.BranchNo) as BranchNo,
		            isnull(t1.BranchName,t2.BranchName) as BranchName,
		            isnull(t1.SalesDate,t2.SalesDate) as SalesDate,
		            isnull(SalesAmount,0) as SalesAmount,
		            isnull(SalesQuantity,0) as SalesQuantity,
		            isnull(t1.LastDay,t2.LastDay) as LastDay,
		            isnull(SalesAmountOfLastDay,0) as SalesAmountOfLastDay from 
	             (SELECT 
		            a.branch_no AS BranchNo,
		            a.oper_date AS SalesDate,
		            c.branch_name AS BranchName,
		            SUM( isnull(a.so_amt,0)+isnull(a.pos_amt,0) -isnull(a.pos_ret_amt,0) )AS SalesAmount,
		            SUM(isnull(a.so_qty,0)+isnull(a.pos_send_qty,0)-isnull(a.pos_ret_qty,0)+isnull(a.pos_qty,0)) AS SalesQuantity,
		            CONVERT(VARCHAR(10),DATEADD(DAY,-1,cast(a.oper_date as datetime)),120) as LastDay
		            FROM t_da_jxc_daysum  A  
		            left join t_bd_item_info i on A.item_no=i.item_no
		            LEFT JOIN dbo.t_bd_branch_info C ON a.branch_no=C.branch_no 
		            WHERE 1=1 {1}
		            GROUP BY a.branch_no,a.oper_date,c.branch_name )t1
            Full join
	            (SELECT
		            a.branch_no AS BranchNo,
		            c.branch_name AS BranchName,
		            a.oper_date AS LastDay,
		            CONVERT(VARCHAR(10),DATEADD(DAY,1,cast(a.oper_date as datetime)),120) as SalesDate,
		            SUM(isnull(a.so_amt,0)+isnull(a.pos_amt,0)-isnull(a.pos_ret_amt,0)) AS SalesAmountOfLastDay
		            FROM t_da_jxc_daysum a
		            left join t_bd_item_info i on a.item_no=i.item_no
		            LEFT JOIN dbo.t_bd_branch_info C ON a.branch_no=C.branch_no 
		            where 1=1 {1}
		            GROUP BY a.branch_no,a.oper_date,c.branch_name
	            )t2
            on t1.BranchNo=t2.branchNo and t1.LastDay=t2.LastDay) t3
            where (SalesAmount!=0 or SalesAmountOfLastDay!=0) {0} 
            ) AS d where isnull(d.SalesAmount,0)!=0

            ) AS list";



            // Goes into {0}, which filters the joined rows, so it can refer only to BranchNo,
            // SalesDate and the other t3 columns.
            StringBuilder sbWhere = new StringBuilder();

            // Goes into {1}, which appears in both t1 and t2, so the current day and the previous
            // day are filtered the same way on the item table alias i.
            StringBuilder sbItem = new StringBuilder();


            // These two tests must match the ones in GetParams; if the SQL named @branch_no or
            // @oper_date without that parameter being added, the query would fail.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // 指定查询店号
                sbWhere.Append(" AND BranchNo like @branch_no ");
            }

            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // 指定查询日期
                sbWhere.Append(" And SalesDate = @oper_date ");
            }

            // 数据权限 -- 添加当前操作员关联的门店数据权限
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch restriction at all; every other operator falls into one
            // of the branch cases below.
            if (currentOperId != "1001")//当管理员时无需添加条件
            {
                if (currentBranchNo != "0000")
                {
                    //当前登录的是门店
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // When IsBranchHeader is true, the first four characters of the branch
                        // number must match a branch under the granted header, or the granted
                        // branch itself if its trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //电商门店登录
                            sbWhere.Append(@" AND left(BranchNo,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            //总部门店登录
                            sbWhere.Append(" AND left(BranchNo,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An empty grant yields a condition that is never true, so the report
                        // returns no rows rather than all branches.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else
                {
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            //地区销售员登录(电商门店除外)
                            sbWhere.Append(" AND left(BranchNo,4) IN(" + grantBranch + ")");
                            // Area logins see only their granted branches and never branches with
                            // trade_type '1'.
                            sbWhere.Append(" AND left(BranchNo,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo == "0000")
                    {
                        // For branch 0000 without an area login, grantBranch is only checked for
                        // being non-empty; the clause keeps branches whose header is '0000' and
                        // whose trade_type is not '1'.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            //总部人员登录
                            sbWhere.Append(" AND left(BranchNo,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            DataRightType priceModelType = default(DataRightType);
            string PriceCodes = null;
            bool PriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant runs before the setting is checked and supplies both the kind of
            // restriction and the code list that is placed inside the IN lists.
            bool IsPriceDataPower = CheckDataGrant(currentOperId, out priceModelType, out PriceCodes);
            string brandLevel;
            if (PriceDataAuthorization)
            {
                if (IsPriceDataPower)
                {
                    if (priceModelType == DataRightType.Brand)
                    {
                        brandLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // A setting value of "1" makes brand codes match exactly; any other value
                        // matches either the first two or the first character of the item brand
                        // against the granted codes.
                        if (brandLevel == "1")
                        {
                              sbItem.AppendFormat(@" AND (i.item_brand IN({0})) ", PriceCodes);
                        }
                        else
                        {
                               sbItem.AppendFormat(@" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", PriceCodes);
                        }
                    }
                    else if (priceModelType == DataRightType.Category)
                    {
                        // Category codes always use the one- or two-character prefix match; a
                        // grant of any other type adds no item filter.
                        sbItem.AppendFormat(@" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", PriceCodes);
                    }
                }
                else                                   // 无品牌权限
                {
                    // With price authorization on and no grant, no item rows qualify.
                    sbItem.Append(" AND 1=2");
                }
            }

            // {0} receives the branch and date filters and {1} the item filters; the
            // StringBuilders are formatted through their text.
            string sql1 = string.Format(sql, sbWhere, sbItem);
            return sql1;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // The date is sent as a yyyy-MM-dd string because t2 builds SalesDate as a
            // 10-character text date, and SalesDate = @oper_date compares it as text; a null value
            // becomes 1900-01-01.
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // 指定查询日期
                DateTime operDate = new DateTime(1900, 1, 1, 0, 0, 0);
                DateTime? qOperDate = conditions["date"].ToObject<DateTime?>();
                if (qOperDate.HasValue)
                    operDate = qOperDate.Value;
                paras.Add(new SqlParameter("@oper_date", operDate.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the trimmed input into a prefix match for the LIKE on
                // BranchNo.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return paras;
        }
        protected override string GetSumSqlString()
        {
            // Totals use the outer query's aliases sale_qty and sale_amt, not the inner column
            // names.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt";
        }

        protected override string GetDefaultSort()
        {
            // Branches with the highest sales amount come first unless another sort is given.
            return "sale_amt desc";
        }

    }
}
