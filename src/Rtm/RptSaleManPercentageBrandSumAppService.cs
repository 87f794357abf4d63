/*
 * Builds the SQL for a per-branch, per-salesperson, per-brand sales and commission report, and the
 * matching parameters and total-row column list. GetSqlString picks one of two query texts from
 * the salesman profit setting, then fills three WHERE slots. The first slot filters the daily
 * sales rows, the second filters the commission flow rows, and the third filters the joined
 * result. GetParams must add a parameter for exactly the conditions that GetSqlString turned into
 * @-placeholders, so their key tests are kept identical. GetSumSqlString re-reads the same setting
 * so the totals only name columns the chosen query produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSaleManPercentageBrandSumAppService : BaseReportAppService<RptSaleManPercentageBrandSumDTO>
    {
        /// <summary>
        /// Setting source read by both GetSqlString and GetSumSqlString; both branch on
        /// RptSalemanProfit() == 1, so the query shape and the sum column list stay paired.
        /// </summary>
        private ISaleSettingService _saleSet;
        public RptSaleManPercentageBrandSumAppService()
        {
            // Built directly here rather than passed in, so every instance reads settings through
            // a new SaleSettingService.
            _saleSet = new SaleSettingService();
        }
        /// <summary>
        /// Returns a finished query string whose only remaining placeholders are the @ parameters
        /// supplied by GetParams. The result has one row per branch, salesperson and brand from
        /// t_da_saleman_daysum, left-joined to commission totals from t_da_saleman_deduct_flow on
        /// branch, salesperson and brand.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,
            string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            string sql;
            //营业员毛利计算(1.毛利=销售总金额-成本数量*参考进价;0.毛利=销售总金额-成本总金额)
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Profit variant. cost_qty counts sent goods as well as net sales (pos_qty 5,
                // pos_ret_qty 1, pos_send_qty 1 gives sale_qty 4 and cost_qty 5). cp prefers the
                // t_da_jxc_daysum cost for the same item, day and first four characters of the
                // branch, then s.cost_price, then 0. With sale_money 100, cost_qty 5 and cp 16,
                // profit_amt is 20 and profit_rate 0.2; a zero sale total gives rate 0 instead of
                // dividing. The SQL must contain no literal braces besides {0}..{2}, or the later
                // string.Format call fails.
                sql = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_brand,   
                                a.item_brandname, 
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                a.profit_amt,
                                a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) + ISNULL(b.profit_amt, 0) ,
                                deduct_amt = ISNULL(b.deduct_amt, 0),
                                break_amt = ISNULL(b.profit_amt, 0),
                                a.cost_price,--成本价
								a.pos_dct_amt,--优惠金额
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    ( 
                                   SELECT    branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name ,
			                        item_brand,   
                   			        item_brandname,
                                    sale_qty = sum(sale_qty),
                                    send_qty = sum(send_qty),
                                    return_qty = sum(return_qty),
                                    sale_money = sum(sale_money),
                                    profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                    cost_price=sum(cost_price),--成本价
									pos_dct_amt= sum(pos_dct_amt),--优惠金额
                                    case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
          
                                      FROM
                                      (
				                              select f.branch_no ,
						                            f.branch_name ,
						                            saleman.sale_id ,
						                            saleman.sale_name ,
						                            s.oper_date, 
						                            t_bd_item_info.item_brand,   
                   			                        t_bd_item_brand.item_brandname,
                                                    t_bd_item_info.item_clsno,
                                                    t_bd_item_info.item_no,
						                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                    send_qty = s.pos_send_qty ,
                                                    return_qty = s.pos_ret_qty,
						                            sale_money = s.pos_amt - s.pos_ret_amt,
						                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                                    cost_price=s.cost_price ,--成本价
													pos_dct_amt=s.pos_dct_amt,--优惠金额
						                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                              FROM     t_da_saleman_daysum s
				                                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
				                                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
				                                        LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no                    
				                                        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
							                            left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                               and left(s.branch_no,4) =  m.branch_no
								                               and s.oper_date = m.oper_date    
          
                                      )y
                                      {0}  -- WHERE 1=1  --AND y.oper_date >= '20160801'  AND y.oper_date <= '20160831' 
                                      GROUP BY  branch_no ,
                                                branch_name ,
                                                sale_id ,
                                                sale_name,
                                                item_brand,   
			                                    item_brandname
                     ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_bd_item_info.item_brand,   
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_bd_item_info.item_brand
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_brand = b.item_brand
                        {2}";
            }
            else
            {
                // Same shape without cost: the t_da_jxc_daysum join and the profit_amt,
                // profit_rate, cost_price and pos_dct_amt columns are absent. The b subquery is
                // identical in both variants. Flow rows with an empty or null sale_id fold
                // profit_amt into deduct_amt and contribute 0 to break_amt. For example, deduct 3
                // and profit 2 give deduct_amt 5 and break_amt 0 in that case, and 3 and 2
                // otherwise; dpfm_amt is 5 either way. A null sale_id or item_brand on the a side
                // never matches b in SQL, so those rows show zero commission.
                sql = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_brand,   
                                a.item_brandname, 
                                a.sale_qty ,
                                a.send_qty ,
                                a.return_qty,
                                deduct_qty=case when b.deduct_qty is null then 0 else b.deduct_qty end,
                                a.sale_money ,
                                --a.profit_amt,
                                --a.profit_rate,
                                dpfm_amt = ISNULL(b.deduct_amt, 0) + ISNULL(b.profit_amt, 0) ,
                                deduct_amt = ISNULL(b.deduct_amt, 0),
                                break_amt = ISNULL(b.profit_amt, 0),
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    ( 
                                   SELECT    branch_no ,
                                    branch_name ,
                                    sale_id ,
                                    sale_name ,
			                        item_brand,   
                   			        item_brandname,
                                    sale_qty = sum(sale_qty),
                                    send_qty = sum(send_qty),
                                    return_qty = sum(return_qty),
                                    sale_money = sum(sale_money)
                                    --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                    --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
          
                                      FROM
                                      (
				                              select f.branch_no ,
						                            f.branch_name ,
						                            saleman.sale_id ,
						                            saleman.sale_name ,
						                            s.oper_date, 
						                            t_bd_item_info.item_brand,   
                   			                        t_bd_item_brand.item_brandname,
                                                    t_bd_item_info.item_clsno,
                                                    t_bd_item_info.item_no,
						                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                    send_qty = s.pos_send_qty ,
                                                    return_qty = s.pos_ret_qty,
						                            sale_money = s.pos_amt - s.pos_ret_amt
						                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                              FROM     t_da_saleman_daysum s
				                                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
				                                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
				                                        LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no                    
				                                        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
							                            --left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                               --and left(s.branch_no,4) =  m.branch_no
								                               --and s.oper_date = m.oper_date    
          
                                      )y
                                      {0}  -- WHERE 1=1  --AND y.oper_date >= '20160801'  AND y.oper_date <= '20160831' 
                                      GROUP BY  branch_no ,
                                                branch_name ,
                                                sale_id ,
                                                sale_name,
                                                item_brand,   
			                                    item_brandname
                     ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_bd_item_info.item_brand,   
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_bd_item_info.item_brand
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_brand = b.item_brand
                        {2}";
            }


            // Goes into {0}. It filters the detail rows of y before GROUP BY, which is why it can
            // test item_clsno and item_no even though those columns are not grouped.
            StringBuilder sbCondition = new StringBuilder();
            // Goes into {1} and mirrors each sales filter against the deduct flow table, so both
            // sides of the join cover the same dates, branches, salespeople and items.
            StringBuilder sbCondition2 = new StringBuilder();
            // Goes into {2}, applied to the already joined rows through alias a.
            StringBuilder sbWhere = new StringBuilder();
            // A condition counts only when its key exists and its trimmed string is non-empty; a
            // blank value adds no filter and, in GetParams, no parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.oper_date >= @beginDate ");
                sbCondition2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.oper_date <= @endDate ");
                sbCondition2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
            // Each LIKE receives a value that GetParams ends with %, so it acts as a prefix match.
            // y.branch_no comes from the LEFT JOIN to t_bd_branch_info, so daysum rows whose
            // branch is missing there have a null branch_no and drop out under this filter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.branch_no LIKE @branch_no");
                sbCondition2.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.sale_id LIKE @sale_man");
                sbCondition2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.item_clsno LIKE @item_clsno");
                sbCondition2.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.item_brand LIKE @item_brand");
                sbCondition2.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbCondition.Append(" AND y.item_no LIKE @item_no");
                sbCondition2.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            #region 数据权限
            //商品分类数据权限
            string str = this.GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo,
                    currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Permission fragments are appended after "WHERE 1=1" and any earlier conditions, so
            // each returned string must be empty or begin with a connective such as AND.
            sbCondition.Append(str);

            //品牌数据权限
            str = this.GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition.Append(str);


            //商品分类数据权限
            str = this.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo,
                    currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The same class and brand permissions are applied again against t_bd_item_info for
            // the deduct flow subquery; without them b could total commissions on items the a side
            // has hidden.
            sbCondition2.Append(str);

            //品牌数据权限
            str = this.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbCondition2.Append(str);

            //门店数据权限
            str = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The branch permission is applied only to the outer result, after both sides are
            // grouped and joined.
            sbWhere.Append(str);
            #endregion

            // "WHERE 1=1" is emitted only when some fragment exists, so with no filters and no
            // permissions each slot becomes an empty string.
            string whereStr = sbCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition.ToString()) : "";
            string whereStr2 = sbCondition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbCondition2.ToString()) : "";
            string leftStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            // Slot order is fixed: whereStr fills {0}, whereStr2 fills {1} and leftStr fills {2}.
            string queryStr = string.Format(sql, whereStr, whereStr2, leftStr);
            return queryStr;
        }

        /// <summary>
        /// 设置默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // The sort column must be one of the outer SELECT names; branch_no is present in both
            // query variants.
            return "branch_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sp = new List<SqlParameter>();
            DateTime? dt;

            // If the date token converts to null, beginDate keeps its fixed early constant, so the
            // lower bound still exists.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt != null) beginDate = (DateTime)dt;
                sp.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dt = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt != null)
                {
                    // For an end date of today or later, the supplied time becomes the upper bound
                    // when one is passed. If time is null, the else branch still applies to
                    // today's date.
                    if (DateTime.Compare((DateTime)dt, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Turns a date-only value D into D 23:59:59 so rows from the whole final
                        // day pass the <= test.
                        endDate = ((DateTime)dt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sp.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimming and appending % gives prefix matching: a branch_no of "01" becomes
                // "01%" and matches any branch starting with those characters.
                sp.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sp.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            return sp;
        }

        //求和sql
        protected override string GetSumSqlString()
        {
            // Must choose the same branch as GetSqlString, because cost_price, pos_dct_amt and
            // profit_amt exist only in the profit variant's SELECT.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Each alias names a column of the report query. The ratio columns profit_rate and
                // rate appear in neither list.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(cost_price) AS cost_price,SUM(pos_dct_amt) AS pos_dct_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                // Omits the cost and profit columns, which the non-profit query does not produce.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }
    }
}
