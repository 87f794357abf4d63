/*
 * Builds the SQL text, the parameters and the totals column list for a salesperson
 * sales-and-deduction report with one row per store, salesperson and item. GetSqlString picks one
 * of two query templates from a sales setting, then fills three WHERE slots: one for daily sales
 * rows, one for deduction-flow rows and one for the outer joined result. GetParams must add a
 * SqlParameter for every placeholder that GetSqlString wrote, so both methods run the same
 * key-present-and-not-blank test on each condition. GetSumSqlString checks the same setting,
 * because the profit_amt total only exists when the profit template was chosen.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售人员业绩商品流水
    /// </summary>
    public class RptSaleManPercentageItemDetailAppService : BaseReportAppService<RptSaleManPercentageItemDetailDTO>
    {

        /// <summary>
        /// GetSqlString and GetSumSqlString each read the setting from this service separately, so
        /// the two results must agree or the totals list will name a profit_amt column that the
        /// query does not return.
        /// </summary>
        private Domain.Rtm.Contract.ISaleSettingService _saleSet;
        public RptSaleManPercentageItemDetailAppService() {

            // The constructor builds the concrete setting service directly rather than taking it
            // as a parameter, so a different implementation can only be used by changing this
            // line.
            _saleSet = new Domain.Rtm.Implement.SaleSettingService();

        }



        /// <summary>
        /// 获取查询语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            string sql;
            // A setting value of 1 selects the template that also computes profit_amt and
            // profit_rate from cost prices; any other value selects the template without the cost
            // join.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Inner rows y take daily salesperson sums, net of returns, and filter them with
                // {0} before grouping them into a, one row per store, salesperson and item. Cost
                // cp comes from t_da_jxc_daysum for the same item, date and first four branch
                // characters, else from the daily cost, else 0. Cost quantity includes gifts. For
                // example, 10 sold, 2 returned, 1 given, 100 sold less 20 returned, and cp 5 give
                // sale_qty 8, sale_money 80, cost 9×5=45, profit 35 and rate 0.4375. Deduction
                // flow rows filtered by {1} form b, and left joining b keeps items that have no
                // deductions.
                sql = @"
                        SELECT  a.branch_no ,a.item_clsname,a.item_brandname,a.item_clsno,a.item_brand,
main_supcust,sup_name,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_no,   
                                a.item_name,        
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
                                (CASE a.sale_money WHEN 0 THEN 0 ELSE ISNULL(b.deduct_amt, 0) / a.sale_money END) AS rate
                        FROM    (
                                     SELECT  branch_no ,item_clsname,item_brandname,item_clsno,item_brand,
 main_supcust,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money),
                                            profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no ,  t_bd_item_cls.item_clsname,
t_bd_item_info.main_supcust,
                                            t_bd_item_brand.item_brandname,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt,
                                            cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
					  FROM      t_da_saleman_daysum s
												INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
												INNER JOIN dbo.t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
												INNER JOIN dbo.t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
                                                LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
												LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
												left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
																			and left(s.branch_no,4) =  m.branch_no
																			and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name,item_clsname,item_brandname,
                                            item_brand,item_clsno
 ,main_supcust

                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_da_saleman_deduct_flow.item_no,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_da_saleman_deduct_flow.item_no
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no  AND a.item_no=b.item_no
	LEFT JOIN t_bd_supcust_info sup ON   a.main_supcust=supcust_no   
                        {2}";
            }
            else
            {

                // This template has the same shape and the same placeholders as the profit
                // template, but it leaves out the cost join and the profit columns. Its output
                // therefore has no profit_amt or profit_rate column.
                sql = @"
                        SELECT  a.branch_no ,a.item_clsname,a.item_brandname,a.item_clsno,a.item_brand,
								main_supcust,sup_name,
                                a.branch_name ,
                                sale_man=a.sale_id ,
                                a.sale_name ,
                                a.item_no,   
                                a.item_name,        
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
                                     SELECT  branch_no ,item_clsname,item_brandname,item_clsno,item_brand,
											 main_supcust,
                                            branch_name ,
                                            sale_id ,
                                            sale_name ,
                                            item_no,   
			                                item_name,  
			                                sale_qty = sum(sale_qty),
                                            send_qty = sum(send_qty),
                                            return_qty = sum(return_qty),
                                            sale_money = sum(sale_money)
                                            --profit_amt = sum(sale_money) - sum(cost_qty * cp),
                                            --case when isnull(sum(sale_money),0)=0 then 0 else isnull(sum(sale_money) - sum(cost_qty * cp),0)/isnull(sum(sale_money),0) end profit_rate
                                           
                                  from 
                                  (
                                      SELECT    f.branch_no , t_bd_item_cls.item_clsname,
											t_bd_item_info.main_supcust,
                                            t_bd_item_brand.item_brandname,
                                            f.branch_name ,
                                            saleman.sale_id ,
                                            saleman.sale_name ,
                                            s.oper_date,
                                            t_bd_item_info.item_no,
                                            t_bd_item_info.item_name,
                                            t_bd_item_info.item_clsno,
                                            t_bd_item_info.item_brand,
                                            sale_qty = s.pos_qty - s.pos_ret_qty ,
                                            send_qty = s.pos_send_qty ,
                                            return_qty = s.pos_ret_qty,
                                            sale_money = s.pos_amt - s.pos_ret_amt
                                            --cost_qty = s.pos_qty - s.pos_ret_qty + s.pos_send_qty,
                                            --case when m.cost_price is null then  isnull(s.cost_price,0) else  m.cost_price end as cp
									  FROM      t_da_saleman_daysum s
												INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = s.item_no
                                                INNER JOIN dbo.t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
												INNER JOIN dbo.t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
												LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = s.sale_id
												LEFT JOIN t_bd_branch_info f ON s.branch_no = f.branch_no
												--left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
																			--and left(s.branch_no,4) =  m.branch_no
																			--and s.oper_date = m.oper_date    
                                  )y
                                                                 
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            item_no,   
				                            item_name,item_clsname,item_brandname,
                                            item_brand,item_clsno
											 ,main_supcust
                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                    t_da_saleman_deduct_flow.item_no,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                    t_da_saleman_deduct_flow.item_no
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no  AND a.item_no=b.item_no
								LEFT JOIN t_bd_supcust_info sup ON   a.main_supcust=supcust_no                                              
                        {2}";

            }





            // The three builders fill {0}, {1} and {2} in that order. Each condition is added to
            // both the sales and the deduction builders so that the deduction totals cover the
            // same dates, stores, salespeople and items as the sales they are joined to.
            StringBuilder saleWhere = new StringBuilder();
            StringBuilder deductWhere = new StringBuilder();
            StringBuilder outerWhere = new StringBuilder();

     

            // This key-present, trimmed and non-empty test must stay identical to the one in
            // GetParams. Otherwise the SQL would name @beginDate without a parameter being
            // supplied, or the reverse.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.oper_date >= @beginDate ");
                deductWhere.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.oper_date <= @endDate ");
                deductWhere.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
      
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the value, so LIKE here matches on a prefix: a branch
                // value of 01 also matches 0101.
                saleWhere.Append(" AND y.branch_no LIKE @branch_no");
                deductWhere.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.sale_id LIKE @sale_man");
                deductWhere.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }
            // The deduction subquery has no class, brand or item columns of its own, so these
            // filters go through its inner join to t_bd_item_info.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.item_clsno LIKE @item_clsno");
                deductWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.item_brand LIKE @item_brand");
                deductWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                saleWhere.Append(" AND y.item_no LIKE @item_no");
                deductWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            // Because this supplier flag condition is always added, outerWhere is never empty.
            // Rows whose main supplier has no row in t_bd_supcust_info, or has a different flag,
            // are dropped even though the join is a LEFT JOIN.
            outerWhere.Append(" and sup.supcust_flag='S' ");//供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                outerWhere.Append(" AND a.main_supcust LIKE @supcust_no ");//供应商
            }


            // The class and brand grant fragments are requested twice with different table
            // aliases, y for the sales side and t_bd_item_info for the deduction side, so that
            // each fragment refers to columns visible inside its own subquery. Each fragment is
            // appended directly after the other conditions, so it has to be empty or start with a
            // conjunction.
            String classGrant = GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            saleWhere.Append(classGrant);

            String brandGrant = GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            saleWhere.Append(brandGrant);

            classGrant = GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            deductWhere.Append(classGrant);

            brandGrant = GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            deductWhere.Append(brandGrant);


            // The store grant is applied only once, to the outer query on alias a, so it also
            // limits the joined deduction rows through the join on branch_no.
            string branchGrant = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            outerWhere.Append(branchGrant);
            


            // The prefix WHERE 1=1 lets every appended fragment start with AND. An empty builder
            // yields no WHERE clause at all, which leaves that subquery unfiltered.
            string saleWhereSql = saleWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", saleWhere.ToString()) : "";
            string deductWhereSql = deductWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", deductWhere.ToString()) : "";
            string outerWhereSql = outerWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", outerWhere.ToString()) : "";
            // String.Format puts the three clauses into {0}, {1} and {2}, so any literal brace
            // added to a template would need to be doubled.
            String result = String.Format(sql, saleWhereSql, deductWhereSql, outerWhereSql);
            return result;
        }


        protected override string GetDefaultSort()
        {
            // branch_no is a column in the output of both templates, so this default sort works
            // whichever template is chosen.
            return "branch_no";
        }

        /// <summary>
        /// 参数化查询条件
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // Each parameter is added under the same test that GetSqlString uses to write its
            // placeholder. The names, including the @ prefix, must match the SQL text exactly.
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that is not blank but cannot be read as a date falls back to an early
                // fixed date, which leaves the lower bound effectively open.
                var date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime value = new DateTime(1900, 1, 1);
                if (date.HasValue)
                    value = date.Value;
                parameters.Add(new SqlParameter("@beginDate", value));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var date = conditions["endDate"].ToObject<DateTime?>();
                // If the end date is today or later and the caller supplies a time, that time
                // becomes the bound. Otherwise a given day is widened to 23:59:59 on that day so
                // that all of its rows are included. When no date can be read, a far-future fixed
                // date is used instead.
                DateTime value = new DateTime(9999, 1, 1);
                if (date.HasValue)
                {
                    if (date.Value >= DateTime.Now.Date && time.HasValue)
                        value = time.Value;
                    else
                        value = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", value));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value with % appended turns each LIKE filter into a prefix match, so
                // 01 is sent as 01%.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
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
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));//供应商
            }


            return parameters;
        }




        /// <summary>
        /// 获取合计sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // This list totals columns of the chosen query. The profit variant adds
                // SUM(profit_amt), which is valid only when GetSqlString used the profit template.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else
            {
                // Without the profit setting the list leaves out profit_amt, because the cost-free
                // template does not return that column.
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(send_qty) AS send_qty,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }

        }

    } 
}
