/*
 * Builds a daily sales report per branch that sets each day's net sales against the day before and
 * derives growth amount and rate. The SQL template has two format slots. Slot {0} takes branch,
 * date and branch-permission filters on the combined rows, which are named BranchNo and SalesDate.
 * Slot {1} takes item-permission filters and appears in both inner aggregates, so current and
 * previous days are filtered alike. GetParams binds @branch_no and @oper_date under the same tests
 * GetSqlString uses before writing those predicates.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Phone;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class RptSalesAmountOfToDayQueryAppservice : BasePhoneReportAppService<RptSalesAmountOfToDayQueryDTO>
    {
        /// <summary>
        /// 获取要查询的sql语句
        /// </summary>
        /// <param name="conditions">前端传递过来的过滤条件</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId
            , string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // t1 sums each branch and day and labels the previous day as LastDay. t2 sums each
            // branch and day and shifts that day forward as SalesDate, so t2's row for day D-1
            // meets t1's row for day D on LastDay. The full join keeps days present on only one
            // side, and ISNULL takes whichever side exists. Rows with zero current sales are
            // dropped in list. When the previous day is zero, growth_rate is 1, 0 or -1 by the
            // sign of the change; otherwise 1200 against 1000 gives 200/1000 = 0.2.
            var sql = @"
with D as 
(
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
 ),
 list as 
 (
	select 
		BranchNo,d.BranchName,D.SalesAmount,d.SalesQuantity,d.SalesDate,LastDay,isnull(SalesAmountOfLastDay,0) as SalesAmountOfLastDay,
		GrowthAmt=(isnull(D.SalesAmount,0) - isnull(d.SalesAmountOfLastDay,0)) 
	from D where isnull(D.SalesAmount,0)!=0
 )
select 
	BranchNo,BranchName as branch_name,
	SalesQuantity as sale_qty,SalesAmount as sale_amt,
	SalesDate as oper_date,
	LastDay,SalesAmountOfLastDay,GrowthAmt,
	growth_rate=(case when SalesAmountOfLastDay = 0 and GrowthAmt >0 then 1 when SalesAmountOfLastDay = 0 and GrowthAmt =0 then 0  when SalesAmountOfLastDay = 0 and GrowthAmt <0 then -1 else GrowthAmt/SalesAmountOfLastDay end) 
from list order by oper_date; 
";


            // queryWhere fills {0} on the joined rows; dataWhere fills {1} inside both subqueries.
            var queryWhere = new StringBuilder();
            var dataWhere = new StringBuilder();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the joined BranchNo column; GetParams appends the %.
                queryWhere.Append(" AND BranchNo like @branch_no ");
            }
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                // SalesDate is compared with a 'yyyy-MM-dd' string that GetParams formats.
                queryWhere.Append(" And SalesDate = @oper_date ");
            }
            #region 可以查询的分店权限
            //获取实际可查询的分店范围
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips all branch restriction in this block.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")//自己是分店,查看自己和下级的数据
                { 
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Same header and single-branch rules as the per-store report, applied to
                        // the joined BranchNo column. grantBranch is written into the text as it
                        // is, so it must already be valid SQL.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            queryWhere.Append(" AND left(BranchNo,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            queryWhere.Append(" AND left(BranchNo,4)=" + grantBranch);
                        }
                    }
                    else//没有权限,返回空白记录
                    {
                        // A predicate that is always false keeps the query valid but returns no
                        // rows.
                        queryWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin)//自己是本地区总店,查看本地区下的分店，但是不查询直接加盟分店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        queryWhere.Append(" AND left(BranchNo,4) IN(" + grantBranch + ")");
                        // This report checks no super-grant flag, so branches with trade_type '1'
                        // are always excluded for area logins.
                        queryWhere.Append(" AND left(BranchNo,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else//没有权限,返回空白记录
                    {
                        queryWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//自己是总部总店,查看总部下的分店，但是不查询直接加盟分店
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Head-office logins likewise always exclude branches with trade_type '1'
                        // and branches whose header is not '0000'.
                        queryWhere.Append(" AND left(BranchNo,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        queryWhere.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            DataRightType dataType;
            string dataFilter;
            var useDataGrant = this.UsePriceDataAuthorization();
            //数据权限
            var isDataGrant = this.CheckDataGrant(currentOperId, out dataType, out dataFilter);
            // Item-level permission applies only when UsePriceDataAuthorization is on. A failed
            // CheckDataGrant empties the report, and other DataRightType values add nothing.
            if (useDataGrant)
            {
                if (isDataGrant)
                {
                    if (dataType == DataRightType.Brand)
                    {
                        string brandLevelValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandLevelValue == "1")
                        {
                            // Alias i is the item table inside both subqueries, which is where
                            // slot {1} is placed.
                            dataWhere.AppendFormat(" AND (i.item_brand IN({0})) ", dataFilter);
                        }
                        else
                        {
                            // Without the brand_one_level_6bit setting, a brand passes if its
                            // first two or its first one characters are listed in dataFilter.
                            dataWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataFilter);
                        }

                    }
                    else if (dataType == DataRightType.ProductType)
                    {
                        // Category codes are tested by their first two or first one characters.
                        dataWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataFilter);
                    }
                }
                else
                {
                    dataWhere.Append(" AND 1=2");
                }
            }
            // {1} occurs twice in the template, so dataWhere is inserted into both t1 and t2.
            sql = string.Format(sql, queryWhere, dataWhere);
            return sql;
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var param = new List<SqlParameter>();

            //销售日期
            if (conditions.ContainsKey("date") && !string.IsNullOrEmpty(conditions["date"].ToObject<string>().Trim()))
            {
                DateTime MinDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                var date = conditions["date"].ToObject<DateTime?>();
                // A date that converts to null falls back to 1900-01-01, which in practice matches
                // no sales day.
                if (date.HasValue) MinDateTime = date.Value;
                // Sent as a 10-character 'yyyy-MM-dd' string to match the text form that SalesDate
                // is compared with.
                param.Add(new SqlParameter("@oper_date", MinDateTime.ToString("yyyy-MM-dd")) { SqlDbType = SqlDbType.VarChar, Size = 10 });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix pattern such as "01" → "01%". There is no fallback here, because the
                // predicate is written only when a branch is given.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            }
            return param;
        }


        /// <summary>
        /// 特殊的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // No default sort is supplied; the query already ends with ORDER BY oper_date.
            return string.Empty;
        }
    }

    /// <summary>
    /// 当日销售统计返回类
    /// </summary>
    public class RptSalesAmountOfToDayQueryDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 销售时间
        /// </summary>
        private string operDate;
        /// <summary>
        /// Sales day as text, taken from the SalesDate column.
        /// </summary>
        public string oper_date { get => operDate; set => operDate = value; }

        /// <summary>
        /// 分店名称
        /// </summary>
        private string branchName;
        public string branch_name { get => branchName; set => branchName = value; }
        /// <summary>
        /// 销售数量
        /// </summary>
        private decimal? saleQty;
        public decimal? sale_qty { get => saleQty; set => saleQty = value; }
        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? saleAmt;
        public decimal? sale_amt { get => saleAmt; set => saleAmt = value; }
        /// <summary>
        /// 增长比率
        /// </summary>
        private decimal? growthRate;
        /// <summary>
        /// Growth as a fraction of the previous day's amount, for example 0.2 for a rise from 1000
        /// to 1200. The value is 1, 0 or -1 when the previous day had no sales.
        /// </summary>
        public decimal? growth_rate { get => growthRate; set => growthRate = value; }

    }
}
