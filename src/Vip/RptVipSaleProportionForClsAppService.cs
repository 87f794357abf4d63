/*
 * Builds a sales report per branch and item category, showing total net sales next to sales to
 * members with a card and the member share, in the same shape as the brand report. GetParams reads
 * the conditions into SQL parameters. GetSqlString appends a like clause for each filter it finds
 * under the same keys, so parameters and clauses always pair up. The remaining overrides give the
 * totals expression, the sort column and the percent format for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{

    /// <summary>
    /// One row per branch and category; the properties match the aliases selected by GetSqlString,
    /// item_clsno included.
    /// </summary>
    public class RptVipSaleProportionForClsDTO : BaseReportDTO
    {



        /// <summary>
        /// 部门编号
        /// </summary>
        public string branch_no { get; set; }


        /// <summary>
        /// 部门名称
        /// </summary>
        public string branch_name { get; set; }
        
        
        /// <summary>
        /// 类别编号
        /// </summary>
        public string item_clsno { get; set; }


        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal sale_money { get; set; }


        /// <summary>
        /// 会员销售金额
        /// </summary>
        public decimal vip_salemoney { get; set; }

         /// <summary>
        /// 会员销售占比
        /// </summary>
        public decimal vip_percent { get; set; }


    }

    public class RptVipSaleProportionForClsAppService : BaseReportAppService<RptVipSaleProportionForClsDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            // An absent or blank beginDate keeps the early default, and an absent or blank endDate
            // keeps the far one, so an unbounded side filters nothing.
            var from = new DateTime(1900, 1, 1, 0, 0, 0);
            var to = new DateTime(9999, 1, 1, 0, 0, 0);
            DateTime? value;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                value = conditions["beginDate"].ToObject<DateTime?>();
                if (value.HasValue)
                    from = value.Value;
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                value = conditions["endDate"].ToObject<DateTime?>();
                if (value.HasValue)
                {
                    var compareValue = value.Value;
                    var currentDate = DateTime.Now;
                    // Compare checks the full endDate against midnight today. Any end date on
                    // today or later is capped at the caller's time when one is present. Without a
                    // time, or for a past end date, the bound is 23:59:59 after the given value,
                    // so a midnight end date covers its whole day.
                    if (DateTime.Compare(compareValue,currentDate.Date) >=0 && time.HasValue) {
                        to = time.Value;
                    }
                    else {
                    to = value.Value;
                    to = to.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            parameters.Add(new SqlParameter("@from", from));
            parameters.Add(new SqlParameter("@to", to));

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                // Each filter is a trimmed prefix plus %: "A1" as clsNo becomes "A1%", which
                // matches category codes A1, A101 and so on.
                parameters.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                // saleId is matched against the sale_man column of the sale flow.
                parameters.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
                        
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Unlike the brand report, the outer sums are wrapped in isnull, so a group whose
            // money column sums to null reports 0. Each branch and category gets a net-sales row
            // with member sales 0.00, and a member row from rows with a non-empty card_id, with
            // sales 0.00. The outer query adds the two rows. 'B' sales subtract, 'C' sales count
            // as 0 and all others add. Joining on the first four branch-code characters rolls
            // sub-branches into the branch with that code. Categories missing from t_bd_item_cls
            // are dropped.
            var sql = @"select 
	                            isnull(sum(a.sale_money),0) as sale_money,
	                            isnull(sum(a.vip_salemoney),0) as vip_salemoney,
                                case when isnull(sum(a.sale_money),0)=0 then 0.0 else isnull(sum(a.vip_salemoney),0)/isnull(sum(a.sale_money),0) end as vip_percent,
	                            b.branch_no,
	                            b.branch_name,
	                            c.item_clsno,
	                            c.item_clsname
                            from (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,			
		                            0.00 as vip_salemoney, 
		                            t_rm_saleflow.branch_no as branch_no,
		                            t_bd_item_info.item_clsno as item_clsno
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_clsno
	                            union
	                            select 
		                            0.00 as sale_money,			
		                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney, 
		                            t_rm_saleflow.branch_no as branch_no,
		                            t_bd_item_info.item_clsno
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to  and
                                        t_rm_saleflow.card_id <> '' {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_clsno
                            ) a
                            inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4) = b.branch_no
                            inner join t_bd_item_cls c with(nolock) on a.item_clsno = c.item_clsno
                            group by b.branch_no,c.item_clsno,b.branch_name ,c.item_clsname";

            // The built text replaces {0} in both halves, so the filters apply equally to total
            // sales and member sales.
            var strBuilder = new StringBuilder();

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                strBuilder.Append(" and t_rm_saleflow.branch_no like @branch_no ");
            }

            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                strBuilder.Append(" and t_rm_saleflow.sale_man like @sale_id ");
            }

            
            if (conditions.ContainsKey("clsNo") && !string.IsNullOrWhiteSpace(conditions["clsNo"].ToObject<string>()))
            {
                // The category filter compares the item's own class code, so it applies before the
                // join to t_bd_item_cls.
                strBuilder.Append(" and t_bd_item_info.item_clsno like @item_clsno ");
            }

            return string.Format(sql, strBuilder.ToString());
        }
        protected override string GetSumSqlString()
        {

            // A zero total gives 0.0 instead of dividing by zero. Otherwise the share is summed
            // member money over summed sales, so 50 of 200 gives 0.25, not an average of row
            // shares.
            return @"sum(sale_money) as sale_money,
                    sum(vip_salemoney) as vip_salemoney,
                    case when isnull(sum(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(sum(sale_money),0) end as vip_percent";
        }
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Shows vip_percent as a two-decimal percentage when exported.
            dic.Add("vip_percent", "0.00%");
        }

    }
}
