/*
 * Builds a sales report per branch and brand that shows total net sales next to member-card sales
 * and the member share of the total, for the shared report base class to run. GetParams turns the
 * request conditions into SQL parameters, and GetSqlString builds the query, filling its {0} slot
 * with filter clauses. Both methods test the same condition keys, so each optional @name appears
 * in the SQL only when its parameter is also added. GetSumSqlString, GetDefaultSort and
 * HandleExcelColumnStyleDic supply the totals expression, the sort column and the export format.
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
    /// One row per branch and brand; the property names equal the column aliases selected by
    /// GetSqlString.
    /// </summary>
    public class RptVipSaleProportionForBrandDTO : BaseReportDTO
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
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }


        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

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

    public class RptVipSaleProportionForBrandAppService : BaseReportAppService<RptVipSaleProportionForBrandDTO>
    {
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            // Wide defaults, so a missing or blank date condition leaves that side of the between
            // filter open.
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
                    // An end date of today or later, when the caller supplies a time, uses that
                    // time as the upper bound; any earlier end date runs to 23:59:59 of its day,
                    // so the whole day is included.
                    if (DateTime.Compare(compareValue,currentDate.Date) >=0 && time.HasValue) {
                        to = time.Value;
                    }
                    else {
                    to = value.Value;
                    // Any time already in endDate is added to rather than replaced: 10:00 becomes
                    // 09:59:59 of the next day.
                    to = to.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Both bounds are added on every call because the SQL uses @from and @to
            // unconditionally.
            parameters.Add(new SqlParameter("@from", from));
            parameters.Add(new SqlParameter("@to", to));

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                // Trimmed input plus % gives a prefix match: "01" becomes "01%" and matches 01,
                // 0101 and so on.
                parameters.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim() + "%"));
            }
                        
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // For each branch and brand, the union yields one row of net sales with member sales
            // 0.00, and one row of net sales from rows with a non-empty card_id, with sales 0.00.
            // A null card_id also fails that test. The outer sums merge the two rows. Net sales
            // count sell_way 'C' as 0, 'B' as negative and any other value as positive, so 100, 30
            // (B) and 50 (C) net 70. Branch codes are cut to four characters, which rolls
            // sub-branch sales into that branch. The inner joins drop rows whose brand or branch
            // prefix has no lookup entry.
            var sql = @"select 
	                            sum(a.sale_money) as sale_money,
	                            sum(a.vip_salemoney) as vip_salemoney,
                                case when isnull(sum(a.sale_money),0)=0 then 0.0 else isnull(sum(a.vip_salemoney),0)/isnull(sum(a.sale_money),0) end as vip_percent,
	                            b.branch_no,
	                            b.branch_name,
	                            c.item_brand,
	                            c.item_brandname
                            from (
	                            select  distinct
		                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,			
		                            0.00 as vip_salemoney, 
		                            t_rm_saleflow.branch_no as branch_no,
		                            t_bd_item_info.item_brand as item_brand
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_brand
	                            union
	                            select  distinct
		                            0.00 as sale_money,			
		                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end)  as vip_salemoney, 
		                            t_rm_saleflow.branch_no as branch_no,
		                            t_bd_item_info.item_brand as item_brand
	                            FROM	t_rm_saleflow left join t_bd_item_info on t_rm_saleflow.item_no = t_bd_item_info.item_no
	                            where	t_rm_saleflow.oper_date between @from and @to and
                                        t_rm_saleflow.card_id <> '' {0}
	                            group by t_rm_saleflow.branch_no, t_bd_item_info.item_brand
                            ) a
                            inner join t_bd_branch_info b with(nolock) on left(a.branch_no,4) = b.branch_no
                            inner join t_bd_item_brand c with(nolock) on a.item_brand = c.item_brand
                            group by b.branch_no,b.branch_name ,c.item_brand,c.item_brandname";

            // One clause string fills both {0} slots, so each filter narrows the total half and
            // the member half alike.
            var strBuilder = new StringBuilder();

            // These tests mirror GetParams; a clause added without its parameter would fail on an
            // undeclared variable.
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                strBuilder.Append(" and t_rm_saleflow.branch_no like @branch_no ");
            }

            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                strBuilder.Append(" and t_rm_saleflow.sale_man like @sale_id ");
            }

            
            if (conditions.ContainsKey("brandNo") && !string.IsNullOrWhiteSpace(conditions["brandNo"].ToObject<string>()))
            {
                strBuilder.Append(" and t_bd_item_info.item_brand like @item_brand ");
            }

            return string.Format(sql, strBuilder.ToString());
        }
        protected override string GetSumSqlString()
        {

            // The share is recomputed from the summed money rather than by adding row shares. A
            // zero sales total yields 0.0 instead of a divide-by-zero error. Totals of 200 and 50
            // give 0.25.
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
            // Exports vip_percent as a percentage, so 0.25 shows as 25.00%.
            dic.Add("vip_percent", "0.00%");
        }

    }
}
