/*
 * Returns today's totals for the permitted branches as one row: goods sales, gross profit, and
 * four kinds of top-up or package income. GetSqlString fills eight placeholders in a cross join of
 * six single-row aggregates. The branch-grant clause goes into every subquery, and the price
 * data-rights clause goes only into the sale and profit subqueries. GetParams fixes the date
 * window to the current day and passes branch and area as values or NULL. The SQL's "@x is null
 * or" tests then switch each of those filters off. MChartTodaySalesDTO adds the sale and top-up
 * figures into sum_amt.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MChartTodaySalesAppService : BasePhoneReportAppService<MChartTodaySalesDTO>
    {
        /// <summary>
        /// Builds the grant clause and the price clause separately, then formats them into their
        /// placeholders.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            OperGrantService srvOperGrant = new OperGrantService();
            string SQL = "";
            StringBuilder commonStrCondition = new StringBuilder();
            StringBuilder priceStrCondition = new StringBuilder();

            // Each subquery aliases its main table as a, so one grant clause fits all of them;
            // only sale and profit join item info as i. Branches count when their first four
            // characters name a branch with trade_type 0, 3, 8 or 1, and, if an area is given,
            // whose class number starts with it. sale_amt adds so_amt, unless @inwholeseale is
            // '0', plus pos_amt minus pos_ret_amt: 50 + 100 - 10 = 140, or 90 with '0'. Profit
            // takes net POS amount minus (sold - returned + sent quantity) × cost: 100 - 10 - (8 -
            // 1 + 2) × 5 = 45. ISNULL turns empty totals into 0.00.
            SQL = @"select isnull(sale.sale_amt,0.00) sale_amt,isnull(profit.profit_amt,0.00) profit_amt
,isnull(cz.amt,0.00) czcz_amt,isnull(charge.amt,0.00) xmcz_amt,isnull(qb.amt,0.00) qb_amt, isnull(jc.amt,0.00) jc_amt
from
(
--销售数量销售额
select sum(isnull(case @inwholeseale when '0' then 0 else a.so_amt end,0)+ISNULL(a.pos_amt,0)-ISNULL(a.pos_ret_amt,0)) as sale_amt 
from t_da_jxc_daysum a with(nolock)
left join t_bd_item_info i with(nolock) on a.item_no=i.item_no
where oper_date>=@begin_date and oper_date<@end_date
and (@branch_no is null or branch_no like @branch_no)
and left(branch_no,4) in (select branch_no from t_bd_branch_info where trade_type in ('0','3','8','1') and (@branch_area is null or left(branch_clsno,len(@branch_area))=@branch_area) ) {0} {1}
) 
sale ,
(
-- 毛利
select SUM(Isnull(pos_amt,0) - Isnull(pos_ret_amt,0) - 
( Isnull(pos_qty,0) - Isnull(pos_ret_qty,0) + Isnull(pos_send_qty,0) ) * Isnull(cost_price,0)) as profit_amt
from t_da_jxc_daysum a with(nolock)
left join t_bd_item_info i with(nolock) on a.item_no=i.item_no
where oper_date>=@begin_date and oper_date<@end_date
and (@branch_no is null or branch_no like @branch_no)
and left(branch_no,4) in (select branch_no from t_bd_branch_info where trade_type in ('0','3','8','1') and (@branch_area is null or left(branch_clsno,len(@branch_area))=@branch_area) ) {2} {3}

) profit ,

(
--储值充值
select 
--sum(case db_flag when 1 then isnull(consum_amt,0) when -1 then -isnull(consum_amt,0) else 0 end) as amt
sum(isnull(consum_amt,0)) as amt
from t_rm_vip_savelist a with(nolock) 
where oper_type ='4' AND  db_flag=1 AND ope_date>=@begin_date and ope_date<@end_date 
and (@branch_no is null or branch_no like @branch_no)
and left(branch_no,4) in (select branch_no from t_bd_branch_info with(nolock) where trade_type in ('0','3','8','1') and (@branch_area is  null or left(branch_clsno,len(@branch_area))=@branch_area) ) {4}
) cz ,
(
--项目充值
select sum(isnull(sheet_amt,0)) as amt 
from t_rm_tend_vip_conver_master a with(nolock) 
where oper_date>=@begin_date and oper_date<@end_date 
and (@branch_no is null or branch_no like @branch_no)
and left(branch_no,4) in (select branch_no from t_bd_branch_info with(nolock) where trade_type in ('0','3','8','1') and (@branch_area is null or left(branch_clsno,len(@branch_area))=@branch_area) ) {5}
) charge ,
(
--券包
select sum(isnull(certbags_price,0)*isnull(sale_num,0)) as amt 
from t_vip_certbags_flow a with(nolock) 
where oper_date>=@begin_date and oper_date<@end_date 
and (@branch_no is null or branch_no like @branch_no)

and left(branch_no,4) in (select branch_no from t_bd_branch_info with(nolock) where trade_type in ('0','3','8','1') and (@branch_area is null or left(branch_clsno,len(@branch_area))=@branch_area) ) {6}
) qb ,
(
--计次充值
select sum(isnull(ret_amt,0)) as amt 
from t_rm_vip_stored a with(nolock) 
where oper_date>=@begin_date and oper_date<@end_date and approve_flag='1' 
and (@branch_no is null or branch_no like @branch_no)
and left(branch_no,4) in (select branch_no from t_bd_branch_info with(nolock) where trade_type in ('0','3','8','1')  and (@branch_area is null or left(branch_clsno,len(@branch_area))=@branch_area)) {7}
)  jc";


            // Alias "a" is used because every subquery names its main table a.
            string strB = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            commonStrCondition.Append(strB);

            DataRightType dataType = default(DataRightType);
            string dataValues = null;
            bool blnUse = UsePriceDataAuthorization();
            // CheckDataGrant runs even when price data rights are off; its outputs are used only
            // inside the blnUse branch.
            bool blnDataGrant = CheckDataGrant(currentOperId, out dataType, out dataValues);
            if (blnUse)
            {
                if (blnDataGrant)
                {
                    // dataValues is placed verbatim inside IN(...), so it must already be valid
                    // SQL list content.
                    if (dataType == DataRightType.BrandRights)
                    {
                        string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // With the setting at "1", brands match exactly. Otherwise a brand matches
                        // when its first two or first one characters are in the list. Rights types
                        // other than brand and index add no clause.
                        if (brand_one_level_6bit == "1")//启用一级品牌6位维护
                        {
                            priceStrCondition.AppendFormat(" AND (i.item_brand IN({0})) ", dataValues);
                        }
                        else
                        {
                            priceStrCondition.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataValues);
                        }
                    }
                    else if (dataType == DataRightType.IndexRights)
                    {
                        priceStrCondition.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataValues);
                    }
                }
                else
                {
                    // With price rights on but no grant, 1=2 empties the sale and profit
                    // subqueries, so both return 0.00. The top-up figures are not affected.
                    priceStrCondition.Append(" AND 1=2");
                }
            }


            // The argument order follows the placeholders: grant, price, grant, price, then grant
            // for {4} to {7}.
            string sql = string.Format(SQL, commonStrCondition.ToString(), priceStrCondition.ToString(), commonStrCondition.ToString(),
                priceStrCondition.ToString(), commonStrCondition.ToString(), commonStrCondition.ToString(),
                commonStrCondition.ToString(), commonStrCondition.ToString());
            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            DateTime? systemDate = DateTime.Now;
            List<SqlParameter> results = new List<SqlParameter>();

            // The window runs from today's date to tomorrow's, as yyyy-MM-dd strings, and the SQL
            // compares the end with "<". That covers the whole current day, whatever time the
            // report runs.
            results.Add(new SqlParameter("@begin_date", systemDate.Value.ToString("yyyy-MM-dd")) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });
            results.Add(new SqlParameter("@end_date", systemDate.Value.AddDays(1).ToString("yyyy-MM-dd")) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 10 });

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus "%" gives a prefix LIKE. A blank value becomes NULL, and
                // the SQL then skips the branch filter.
                results.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                results.Add(new SqlParameter("@branch_no", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A NULL area disables the prefix test on branch_class in every subquery.
                results.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                results.Add(new SqlParameter("@branch_area", DBNull.Value) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            // Only the exact value '0' removes so_amt from sales. A missing key defaults to "1",
            // and any other value, empty included, keeps so_amt.
            if (conditions.ContainsKey("inwholeseale"))
            {
                results.Add(new SqlParameter("@inwholeseale", conditions["inwholeseale"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            else
            {
                results.Add(new SqlParameter("@inwholeseale", "1") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            return results;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Carries the one row of today's figures, named after the query's column aliases. The query
    /// replaces NULLs with 0.00.
    /// </summary>
    public class MChartTodaySalesDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// Nulls count as zero, so this is never null. Profit is part of the sale and is not added:
        /// sale 100, profit 30 and stored-value top-up 20 with the rest null give 120.
        /// </summary>
        public decimal? sum_amt
        {
            get
            {
                return (this.sale_amt.HasValue ? this.sale_amt.Value : 0)
                    + (this.czcz_amt.HasValue ? this.czcz_amt.Value : 0)
                    + (this.xmcz_amt.HasValue ? this.xmcz_amt.Value : 0)
                    + (this.qb_amt.HasValue ? this.qb_amt.Value : 0)
                    + (this.jc_amt.HasValue ? this.jc_amt.Value : 0);
            }
        }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        public decimal? czcz_amt { get; set; }
        public decimal? xmcz_amt { get; set; }
        public decimal? qb_amt { get; set; }
        public decimal? jc_amt { get; set; }
    }
}
