/*
 * Builds the SQL for a commission summary per branch, salesman and item category, choosing between
 * two query shapes depending on whether the sale setting RptSalemanProfit returns 1. GetSqlString
 * assembles the query text and fills three WHERE placeholders: one for the grouped sales rows, one
 * for the commission-flow rows and one for the final joined rows. GetParams supplies the
 * SqlParameter values those clauses reference, so it must apply exactly the same key checks.
 * GetSumSqlString builds the totals expression and consults the same setting again, so its column
 * list matches the chosen query, while GetDefaultSort names the ordering column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// RptSaleManPercentageClassSumAppService:报表 导购员提成汇总(按类别) - 应用服务实现
    /// 创建时间:2017/04/07
    /// 说    明：报表 导购员提成汇总(按类别)应用服务的具体实现
    /// </summary>
    public class RptSaleManPercentageClassSumAppService : BaseReportAppService<RptSaleManPercentageClassSumDTO>
    {
        /// <summary>
        /// Sale settings service whose RptSalemanProfit result picks the query variant in both
        /// GetSqlString and GetSumSqlString.
        /// </summary>
        private ISaleSettingService _saleSet;

        /// <summary>
        /// RptSaleManPercentageClassSumAppService:报表 导购员提成汇总(按类别)服务初始化
        /// </summary>
        public RptSaleManPercentageClassSumAppService()
        {
            // Created here in the constructor, so each instance of this service works with its own
            // settings service object.
            _saleSet = new SaleSettingService();
        }

        /// <summary>
        /// GetSqlString:根据Operid和Branchno实现报表业务数据查询
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">操作员ID</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店类型</param>
        /// <param name="isAreaLogin">是否地区登录</param>
        /// <param name="currentAreaNo">当前地区</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            string sqlString;
            // Both variants share the same joins, grouping and placeholders; only a result of 1
            // adds the cost and profit columns and the stock daily-summary join used to price
            // cost.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Profit variant. Inner rows y compute per-day figures: sale_qty = pos_qty -
                // pos_ret_qty and cost_qty = pos_qty - pos_ret_qty + pos_send_qty, so 10 sold, 2
                // returned and 1 sent give sale_qty 8 and cost_qty 9. Unit cost cp comes from
                // t_da_jxc_daysum matched on item, date and the first four characters of the
                // branch number, falling back to the daily row's cost_price or 0. Grouping a sums
                // these; profit_amt = sales - sum(cost_qty * cp), so 1000 in sales against 700 in
                // cost gives 300 and profit_rate 0.3, with profit_rate 0 whenever sales total 0.
                sqlString = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_clsno,   
                                a.item_clsname,     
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
                                cost_price=a.cost_price,--成本价
								pos_dct_amt=a.pos_dct_amt,--优惠金额
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    ( 
                                   SELECT   branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_clsno,   
			                                item_clsname,  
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
						                        t_bd_item_info.item_clsno,   
						                        t_bd_item_cls.item_clsname, 
                                                s.oper_date,  
                                                item_brand,
                                                t_bd_item_info.item_no,
						                        sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                send_qty = s.pos_send_qty ,
                                                return_qty = s.pos_ret_qty,
						                        sale_money = s.pos_amt - s.pos_ret_amt,
						                        cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                                cost_price=s.cost_price ,--成本价
												pos_dct_amt=s.pos_dct_amt,--优惠金额
						                        case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                          FROM      t_da_saleman_daysum S
							                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no
							                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
							                        LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
							                        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
							                        left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                           and left(s.branch_no,4) =  m.branch_no
								                           and s.oper_date = m.oper_date    
          
                                  )y
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_clsno,   
			                                item_clsname 
                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_bd_item_info.item_clsno,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_bd_item_info.item_clsno
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
                        {2}";

                
            }
            else
            {
                // Variant without profit: same structure with the cost columns and the
                // t_da_jxc_daysum join commented out, so no profit_amt, profit_rate, cost_price or
                // pos_dct_amt columns are returned. In both variants subquery b sums
                // t_da_saleman_deduct_flow per branch, salesman and category. When a flow row's
                // sale_id is null or empty, its profit_amt is folded into deduct_amt; otherwise it
                // stays separate. Deduct 5 and profit 2 therefore yield deduct_amt 7 and break_amt
                // 0, or deduct_amt 5 and break_amt 2, with dpfm_amt 7 either way. rate =
                // deduct_amt / sale_money, e.g. 12 / 400 = 0.03, and 0 when sales are 0.
                sqlString = @"
                        SELECT  a.branch_no ,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_clsno,   
                                a.item_clsname,     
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
                                   SELECT   branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_clsno,   
			                                item_clsname,  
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
						                        t_bd_item_info.item_clsno,   
						                        t_bd_item_cls.item_clsname, 
                                                s.oper_date,  
                                                item_brand,
                                                t_bd_item_info.item_no,
						                        sale_qty = s.pos_qty - s.pos_ret_qty ,
                                                send_qty = s.pos_send_qty ,
                                                return_qty = s.pos_ret_qty,
						                        sale_money = s.pos_amt - s.pos_ret_amt
						                        --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
						                        --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
				                          FROM      t_da_saleman_daysum S
							                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no
							                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
							                        LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
							                        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
							                        --left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                          -- and left(s.branch_no,4) =  m.branch_no
								                          -- and s.oper_date = m.oper_date    
          
                                  )y
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_clsno,   
			                                item_clsname 
                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_bd_item_info.item_clsno,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_bd_item_info.item_clsno
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
                        {2}";

            }
            

            // condition filters the sales rows through alias y ({0}), condition2 filters the
            // commission-flow subquery ({1}), and condition3 filters the outer joined result
            // through alias a ({2}).
            StringBuilder condition = new StringBuilder();
            StringBuilder condition2 = new StringBuilder();
            StringBuilder condition3 = new StringBuilder();


            // A filter is added only when its key exists and its trimmed value is non-empty. It is
            // written for both the sales rows and the flow rows, so the left-joined commission
            // figures cover the same dates, branches and items as the sales. GetParams repeats
            // these exact checks; a predicate added here without its parameter there leaves an
            // undeclared @ name in the SQL.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.oper_date >= @beginDate ");
                condition2.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.oper_date <= @endDate ");
                condition2.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }

            // Branch, salesman, category, brand and item filters use LIKE, and GetParams appends %
            // to each value, which makes them prefix matches.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.branch_no LIKE @branch_no");
                condition2.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.sale_id LIKE @sale_man");
                condition2.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }


            // On the flow side, category and brand predicates reference t_bd_item_info, the item
            // table joined into the flow subquery by item number.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.item_clsno LIKE @item_clsno");
                condition2.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }


            // y carries item_brand and item_no, which are neither grouped nor returned; these two
            // filters are what use them.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.item_brand LIKE @item_brand");
                condition2.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND y.item_no LIKE @item_no");
                condition2.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }



            // GrantByClass and GrantByBrand return further fragments that are appended as they
            // stand. This first pair is scoped to alias y for the sales rows.
            String conditionStr = GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition.Append(conditionStr);


            String conditionStr2 = GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition.Append(conditionStr2);



            // The same two calls, with the same arguments except the alias, are scoped to
            // t_bd_item_info for the flow subquery.
            conditionStr = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition2.Append(conditionStr);


            conditionStr2 = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition2.Append(conditionStr2);



            // The branch restriction goes only into the outer query through alias a, after the
            // join, not into y or the flow rows.
            String conditionStr3 = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            condition3.Append(conditionStr3);

            // WHERE 1=1 lets every appended fragment begin with AND; when a builder is empty, its
            // placeholder becomes an empty string and no WHERE is emitted.
            String where = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";
            String where2 = condition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition2.ToString()) : "";
            String where3 = condition3.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition3.ToString()) : "";

            // Fills {0}, {1} and {2} in the chosen query; the SQL text contains no other braces,
            // so string.Format accepts it.
            string sqlStr = string.Format(sqlString, where, where2, where3);

            return sqlStr;
        }

        /// <summary>
        /// GetDefaultSort:设置默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override String GetDefaultSort()
        {
            // branch_no is an output column of both query variants, so this sort is valid
            // whichever one was built.
            return "branch_no";
        }

        /// <summary>
        /// GetParams:添加参数值
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters for the same @ names GetSqlString writes; time is consulted only
            // for endDate.
            List<SqlParameter> paraValueList = new List<SqlParameter>();


            if ((conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())))
            {
                DateTime? dt = conditions["beginDate"].ToObject<DateTime?>();
                // Sent when the token converts to a null date.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                    beginDate = dt.Value;
                paraValueList.Add(new SqlParameter("@beginDate", beginDate));
            }
            if ((conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())))
            {
                DateTime? dt = conditions["endDate"].ToObject<DateTime?>();
                // Far-future value sent when the token converts to a null date.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dt.HasValue)
                {
                    // When the chosen end day is today or later and the caller supplied time, that
                    // moment caps the range, so rows stamped after it are excluded.
                    if (dt.Value >= DateTime.Now.Date && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end is moved to the last second of the chosen day: a value
                        // at midnight becomes 23:59:59 that day, so the <= comparison covers the
                        // whole day. A value that already carries a time of day is pushed forward
                        // by the same 23:59:59.
                        endDate = dt.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);

                    }
                }
                paraValueList.Add(new SqlParameter("@endDate", endDate));
            }

            if ((conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())))
            {
                // Trimmed and given a trailing %, so with LIKE a value 01 matches 01, 0101 and any
                // other number starting with 01.
                paraValueList.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if ((conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim())))
            {
                paraValueList.Add(new System.Data.SqlClient.SqlParameter("@sale_man", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }


            if ((conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                paraValueList.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }
            if ((conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                paraValueList.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }

            if ((conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())))
            {
                paraValueList.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }


            return paraValueList;
        }

        /// <summary>
        /// Totals expression over the report's output columns. It calls RptSalemanProfit again and
        /// must get the same answer as GetSqlString, because profit_amt, cost_price and pos_dct_amt
        /// exist only in the profit variant. The ratio columns rate and profit_rate are not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(cost_price) AS cost_price,SUM(pos_dct_amt) AS pos_dct_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                // Without profit, the list drops cost_price, pos_dct_amt and profit_amt, the
                // columns the non-profit query does not return.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }
    }
}
