/*
 * Builds the SQL for a per-salesperson commission summary report, plus the matching parameters,
 * totals fragment and sort key for the base report class. Each salesperson in t_rm_saleman gets
 * four amounts, one for each deduct_type value ('2', '3', '1' and '0') in
 * t_da_saleman_deduct_flow, and their sum. GetSqlString fills three placeholders from the request
 * conditions. GetParams must add a SqlParameter for every @name that GetSqlString adds to the
 * text. Both methods test the same keys with the same trim-and-empty check, so they stay in step.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// The SELECT aliases (sale_id, sale_name, cls_dpfm_amt and the rest) match the property names
    /// of RptSaleManPercentageSaleSumDTO, so renaming a column on one side means renaming it on the
    /// other.
    /// </summary>
    public class RptSaleManPercentageSaleSumAppService : BaseReportAppService<RptSaleManPercentageSaleSumDTO>
    {
        /// <summary>
        /// Returns the full report query with its filters filled in. Every salesperson row is kept
        /// through LEFT JOINs, and ISNULL turns a missing bucket into 0, so sum_dpfm_amt always
        /// adds four numbers. Example: buckets of 8, none, 2 and none give 8, 0, 2, 0 and a sum of
        /// 10.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = string.Empty;

            // In each bucket the first branch gives profit_amt to sale_id and the second gives
            // deduct_amt to sale_man. When sale_id is empty, sale_man also gets profit_amt.
            // Example: deduct_amt 5 and profit_amt 3 give sale_id 3 and sale_man 5, but with no
            // sale_id sale_man gets 8. UNION ALL keeps both rows when the two branches give identical
            // (sale_id, amount) rows, so the outer SUM counts each of them.
            sql = @"
                    SELECT  
                        t_rm_saleman.sale_id,
                        t_rm_saleman.sale_name,
                        ISNULL(cls.cls_dpfm_amt, 0) AS  cls_dpfm_amt ,
                        ISNULL(brand.brand_dpfm_amt, 0) AS  brand_dpfm_amt ,
                        ISNULL(item.item_dpfm_amt, 0) AS  item_dpfm_amt,
	                    ISNULL(zongh.zongh_dpfm_amt, 0) AS  zongh_dpfm_amt,
                        (ISNULL(cls.cls_dpfm_amt, 0)+ISNULL(brand.brand_dpfm_amt, 0)+ISNULL(item.item_dpfm_amt, 0)+ISNULL(zongh.zongh_dpfm_amt, 0)) as sum_dpfm_amt                        
                    FROM 
                        t_rm_saleman 
                    --类别提成
                    left join 
                    (
						select sale_id,sum(cls_dpfm_amt) as cls_dpfm_amt  from (
							SELECT t_da_saleman_deduct_flow.sale_id ,
										cls_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='2' {0}
								  GROUP BY t_da_saleman_deduct_flow.sale_id
							union all
							SELECT t_da_saleman_deduct_flow.sale_man as sale_id ,
										cls_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='2' {1}
								  GROUP BY t_da_saleman_deduct_flow.sale_man						
							 ) cls1 GROUP BY sale_id 
                     )as cls  on  t_rm_saleman.sale_id=cls.sale_id
                    --品牌提成
                     left join (
							select sale_id,sum(brand_dpfm_amt) as brand_dpfm_amt  from (
							SELECT t_da_saleman_deduct_flow.sale_id ,
										brand_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='3' {0}
								  GROUP BY t_da_saleman_deduct_flow.sale_id
							union all
							SELECT t_da_saleman_deduct_flow.sale_man as sale_id ,
										brand_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='3' {1}
								  GROUP BY t_da_saleman_deduct_flow.sale_man

						 ) brand1 GROUP BY sale_id 

                    )as brand on  t_rm_saleman.sale_id=brand.sale_id

                    --商品提成
                    left join (
						select sale_id,sum(item_dpfm_amt) as item_dpfm_amt  from (
							SELECT t_da_saleman_deduct_flow.sale_id ,
										item_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='1' {0}
								  GROUP BY t_da_saleman_deduct_flow.sale_id
							union all
							SELECT t_da_saleman_deduct_flow.sale_man as sale_id,
										item_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='1' {1}
								  GROUP BY t_da_saleman_deduct_flow.sale_man
						 ) item1 GROUP BY sale_id 
                    )as item  on  t_rm_saleman.sale_id=item.sale_id   

                    --综合提成
                    left join (
						select sale_id,sum(zongh_dpfm_amt) as zongh_dpfm_amt  from (
							SELECT t_da_saleman_deduct_flow.sale_id ,
										zongh_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='0' {0}
								  GROUP BY t_da_saleman_deduct_flow.sale_id
							union all
							SELECT t_da_saleman_deduct_flow.sale_man as sale_id,
										zongh_dpfm_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end)
								  FROM  t_da_saleman_deduct_flow
											INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
								  WHERE t_da_saleman_deduct_flow.deduct_type='0' {1}
								  GROUP BY t_da_saleman_deduct_flow.sale_man
						 ) zh GROUP BY sale_id 
					)as zongh  on  t_rm_saleman.sale_id=zongh.sale_id    {2} ";


            // cond1 fills {0}, used by every first branch (grouped by sale_id). cond2 fills {1},
            // used by every second branch (grouped by sale_man). cond3 fills {2}, the outer filter
            // on t_rm_saleman. Each appended fragment starts with AND, so the order of the appends
            // does not matter.
            StringBuilder cond1 = new StringBuilder();
            StringBuilder cond2 = new StringBuilder();
            StringBuilder cond3 = new StringBuilder();

            // A filter is added only when the key exists and its value is not blank after
            // trimming. GetParams uses the same test, which keeps each @name here paired with a
            // parameter there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date bounds go into both branches, so both halves of a bucket cover the same
                // period.
                cond1.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
                cond2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                cond1.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
                cond2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The salesperson filter targets a different column in each place: sale_id in the
                // first branches, sale_man in the second, and the salesperson table itself in the
                // outer WHERE. GetParams appends %, so "S0" matches every id starting with S0.
                cond1.Append(" AND t_da_saleman_deduct_flow.sale_id LIKE @sale_man");
                cond2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
                cond3.Append(" AND t_rm_saleman.sale_id LIKE @sale_man ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Item filters act on t_bd_item_info, which every branch inner-joins on item_no,
                // so flow rows for items missing from that table never count.
                cond1.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
                cond2.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                cond1.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                cond2.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                cond1.Append(" AND t_bd_item_info.item_no LIKE @item_no");
                cond2.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            //商品类别 
            string  belong_classids11 = base.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The fragment from GrantByClass is appended as is, after any filters above. It must
            // therefore read as a continuation of the AND chain.
            cond1.Append(belong_classids11);
            //商品品牌
            string brandspermission11 = base.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            cond1.Append(brandspermission11);

            // The class and brand grants are fetched again with identical arguments for cond2.
            // This gives both branches of each bucket the same item limits.
            string belong_classids22 = base.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            cond2.Append(belong_classids22);
            string brandspermission22 = base.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            cond2.Append(brandspermission22);

            //门店权限
            string belong_branchIds = base.GrantByBranch("t_rm_saleman", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // cond3 is never empty after this line. The branch fragment sits after 1=1 inside the
            // parentheses and is ORed with branch_no='ALL'. Because AND binds tighter than OR,
            // salespeople with branch 'ALL' appear whatever the branch grant says. An empty
            // fragment makes the whole clause true.
            cond3.Append(" AND (1=1 " + belong_branchIds + " OR 	t_rm_saleman.branch_no='ALL')"); 

            // The " AND 1=1 " wrapper is added only when filters exist. With none, each branch
            // ends at its deduct_type test.
            string cond11 = cond1.Length > 0 ? string.Format(" AND 1=1 {0} ", cond1.ToString()) : "";
            string cond22 = cond2.Length > 0 ? string.Format(" AND 1=1 {0} ", cond2.ToString()) : "";
            // Since cond3 always has text, this always produces a WHERE. That clause follows the
            // last join's ON clause and filters salesperson rows.
            string cond33 = cond3.Length > 0 ? string.Format(" WHERE 1=1 {0} ", cond3.ToString()) : "";

            // Each of {0}, {1} and {2} is replaced at every place it occurs in the four buckets.
            // Any literal brace added to the SQL would have to be doubled, or string.Format
            // throws.
            string sql1 = string.Format(sql,cond11, cond22, cond33);
            return sql1;
        }

        /// <summary>
        /// Gives the totals columns over the output of GetSqlString. Each SUM names a column alias
        /// of that query and reuses the alias for its result.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(cls_dpfm_amt) AS cls_dpfm_amt,
                     SUM(brand_dpfm_amt) AS brand_dpfm_amt,
                     SUM(item_dpfm_amt) AS item_dpfm_amt,
                     SUM(zongh_dpfm_amt) AS zongh_dpfm_amt,
                     SUM(sum_dpfm_amt) AS sum_dpfm_amt";
        }

        /// <summary>
        /// sale_id is a column of the outer SELECT, so it can order the result rows.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            #region 数据库参数

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value converts to null, the bound falls back to a far-past date, which in
                // effect leaves the start unbounded.
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dateFrom = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    dateFrom = beginDate.Value;

                parameters.Add(new SqlParameter("@beginDate", dateFrom));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Same for the end bound: without a usable date, a far-future fallback is used.
                DateTime dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, when time is supplied, uses time as the
                    // bound, so the report counts up to that moment. Any earlier date is moved to
                    // 23:59:59 of that day, so the <= comparison covers the whole day.
                    // DateTime.Now.Date is the server's local date.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)//当天，取当前时间
                    {
                        dateEnd = time.Value;
                    }
                    else
                    {
                        dateEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", dateEnd));

            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The trailing % turns LIKE into a prefix match. Any % or _ the user types still
                // acts as a LIKE wildcard.
                parameters.Add(new SqlParameter("@sale_man",  conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Class, brand and item number get the same trim and trailing % as the salesperson
                // value. The SQL text always references these through LIKE.
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return parameters;
        }
    }
}
