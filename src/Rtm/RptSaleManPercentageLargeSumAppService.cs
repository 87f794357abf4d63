/*
 * Builds the SQL for a report that totals daily salesperson sales per branch, salesperson and
 * two-character item class, then joins the summed deduction flow for the same key. GetSqlString
 * picks one of two query templates by the RptSalemanProfit setting and fills their four
 * placeholders with filter text from the conditions dictionary plus permission text from the base
 * class. GetParams binds the @names that filter text uses, testing each key the same way so every
 * filter has its parameter. GetSumSqlString returns the matching totals list, switched by the same
 * setting.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Domain.Rtm.Contract;
    using System.Text;

    public class RptSaleManPercentageLargeSumAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptSaleManPercentageLargeSumDTO>
    {
        #region 构造函数
        /// <summary>
        /// Read on each call of GetSqlString and GetSumSqlString; both calls need the same value,
        /// because the value-1 totals list sums cost_price, pos_dct_amt and profit_amt, which only
        /// the value-1 query selects.
        /// </summary>
        private ISaleSettingService _saleSet;
        public RptSaleManPercentageLargeSumAppService()
        {
            // Constructed directly, so every instance of this report uses this concrete setting
            // service.
            _saleSet = new EVMETOR.ESHOP5.Domain.Rtm.Implement.SaleSettingService();
        }
        #endregion

        #region implement parent's abstract methods
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
        string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Both templates share subquery b: a flow row with a NULL or empty sale_id has its
            // profit_amt folded into deduct_amt, so deduct 5 and profit 2 give deduct_amt 7 and
            // break_amt 0, while with a sale_id they give 5 and 2; dpfm_amt is 7 either way. b is
            // LEFT JOINed on salesperson, branch and two-character class, so sales without
            // deductions show 0 through ISNULL and deductions without a sales row are dropped.
            string sqlString;
            // A value of 1 selects the template with cost, discount and profit columns; any other
            // value selects the one without them.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                // Each y row takes unit cost cp from t_da_jxc_daysum for the same item, day and
                // branch_no equal to the first four characters of the sales branch, else the
                // daysum cost_price, else 0. cost_qty counts sent goods too: pos_qty 10,
                // pos_ret_qty 2, pos_send_qty 1 and cp 3 give sale_qty 8, cost_qty 9 and cost 27,
                // so profit_amt is sale_money minus 27. profit_rate and rate divide by sale_money
                // and are 0 when it is 0.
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
                                            LEFT(item_clsno,2) item_clsno,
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
						                        t_bd_item_cls.item_clsno,   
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
							                        INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no {3}
							                        LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
							                        LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
							                        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = LEFT(t_bd_item_info.item_clsno,2)
							                        left outer join t_da_jxc_daysum m on s.item_no = m.item_no 
								                           and left(s.branch_no,4) =  m.branch_no
								                           and s.oper_date = m.oper_date    
          
                                  )y
                                  {0}
                                  GROUP BY  branch_no ,
                                            branch_name ,
                                            sale_id ,
                                            sale_name,
                                            LEFT(item_clsno,2) ,   
			                                item_clsname 
                                ) a
                                LEFT JOIN ( SELECT  t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man ,
                                                   -- t_bd_item_info.item_clsno,
                                                    SUBSTRING(item_clsno,1,2) as item_clsno,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                   -- t_bd_item_info.item_clsno
                                                    SUBSTRING(item_clsno,1,2)
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
                        {2}";
            }
            else
            {
                // This template takes the first two characters of the class row joined on the
                // item's full class as item_clsno1, then joins t_bd_item_cls again on that code
                // for item_clsno and item_clsname, so rows group by the same two-character code as
                // b. In both templates that code comes through a LEFT JOIN, so an item whose class
                // row is absent gets a NULL class and matches no deduction row.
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
				                            select branch_no,branch_name,sale_id,sale_name,t.item_clsno,oper_date,item_brand,item_no,sale_qty,send_qty,return_qty,sale_money,t.item_clsname from 
(
 select f.branch_no ,
		f.branch_name ,
		saleman.sale_id ,
		saleman.sale_name , 
		LEFT(t_bd_item_cls.item_clsno,2) as item_clsno1,
		s.oper_date,  
		item_brand,
		t_bd_item_info.item_no,
		sale_qty = s.pos_qty - s.pos_ret_qty ,
		send_qty = s.pos_send_qty ,
		return_qty = s.pos_ret_qty,
		sale_money = s.pos_amt - s.pos_ret_amt
  FROM      t_da_saleman_daysum S
			INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = S.item_no {3}
			LEFT JOIN t_rm_saleman saleman ON saleman.sale_id = S.sale_id
			LEFT JOIN t_bd_branch_info f ON S.branch_no = f.branch_no                    
			LEFT JOIN t_bd_item_cls ON  t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno

	) f	 left join 	t_bd_item_cls t on f.item_clsno1=t.item_clsno
          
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
                                                   -- t_bd_item_info.item_clsno,
                                                    SUBSTRING(item_clsno,1,2) as item_clsno,
                                                    deduct_qty = SUM(t_da_saleman_deduct_flow.deduct_qty),
                                                    deduct_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then t_da_saleman_deduct_flow.deduct_amt + t_da_saleman_deduct_flow.profit_amt else t_da_saleman_deduct_flow.deduct_amt end),
                                                    profit_amt = SUM(case when isnull(t_da_saleman_deduct_flow.sale_id,'') = '' then 0 else t_da_saleman_deduct_flow.profit_amt end)
                                            FROM    t_da_saleman_deduct_flow
                                                    INNER JOIN t_bd_item_info ON t_bd_item_info.item_no = t_da_saleman_deduct_flow.item_no
                                            {1}
                                            GROUP BY t_da_saleman_deduct_flow.branch_no ,
                                                    t_da_saleman_deduct_flow.sale_man,
                                                   -- t_bd_item_info.item_clsno
                                                    SUBSTRING(item_clsno,1,2)
                                          ) b ON b.sale_man = a.sale_id  AND b.branch_no = a.branch_no AND a.item_clsno = b.item_clsno
                        {2}";
            }
            // sqlWhere fills {0}, sqlDeduct fills {1}, sqlBranch fills {2} and sqlItem fills {3}.
            StringBuilder sqlWhere = new StringBuilder();
            StringBuilder sqlDeduct = new StringBuilder();
            StringBuilder sqlBranch = new StringBuilder();
            StringBuilder sqlItem = new StringBuilder();
            //BeginDate,EndDate
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A filter is added only when its key exists and its trimmed value is non-empty,
                // the same test GetParams uses. Each date bound goes to both the sales rows and
                // the deduction flow so both join sides cover the same period.
                sqlWhere.Append(" AND y.oper_date >= @beginDate ");
                sqlDeduct.Append(" AND t_da_saleman_deduct_flow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams moves a past end date to 23:59:59, so with <= sales on the end day
                // itself are included.
                sqlWhere.Append(" AND y.oper_date <= @endDate ");
                sqlDeduct.Append(" AND t_da_saleman_deduct_flow.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the trimmed value, making LIKE a prefix match: 01 selects
                // 01, 0101 and 01A.
                sqlWhere.Append(" AND y.branch_no LIKE @branch_no");
                sqlDeduct.Append(" AND t_da_saleman_deduct_flow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sales side names this column sale_id and the deduction flow sale_man; both
                // bind to the one @sale_man prefix.
                sqlWhere.Append(" AND y.sale_id LIKE @sale_man");
                sqlDeduct.Append(" AND t_da_saleman_deduct_flow.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class filter goes into the INNER JOIN on the sales side instead of sqlWhere,
                // because y carries only the top-level class code while t_bd_item_info has the
                // full code, so a prefix such as 0102 can narrow to subclasses; on an INNER JOIN
                // this drops rows just as a WHERE would.
                sqlDeduct.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
                sqlItem.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand and item number filter y's own columns on the sales side and the joined
                // t_bd_item_info on the deduction side.
                sqlWhere.Append(" AND y.item_brand LIKE @item_brand");
                sqlDeduct.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND y.item_no LIKE @item_no");
                sqlDeduct.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            //权限
            string itemClsnoGrant = this.GrantByClass("y", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // Permission text is appended after the user filters and ends up after WHERE 1=1, so
            // any non-empty text has to open with its own connective. Class and brand grants are
            // built twice because the sales side reaches the columns through y and the deduction
            // side through t_bd_item_info.
            sqlWhere.Append(itemClsnoGrant);
            string itemBrandGrant = this.GrantByBrand("y", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlWhere.Append(itemBrandGrant);
            itemClsnoGrant = this.GrantByClass("t_bd_item_info", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlDeduct.Append(itemClsnoGrant);
            itemBrandGrant = this.GrantByBrand("t_bd_item_info", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlDeduct.Append(itemBrandGrant);
            // Branch permission applies only to the joined result through alias a; deduction rows
            // are limited to permitted branches only through their join to a.
            string branchGrant = this.GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sqlBranch.Append(branchGrant);
            // WHERE 1=1 lets every fragment start with AND; an empty builder gives an empty string
            // and no WHERE at all. With only beginDate set, {0} becomes " WHERE 1=1  AND
            // y.oper_date >= @beginDate ".
            string where = sqlWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string deduct = sqlDeduct.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlDeduct.ToString()) : "";
            string branch = sqlBranch.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlBranch.ToString()) : "";
            // {3} follows the ON condition of an INNER JOIN, so it extends that condition with and
            // instead of opening a WHERE.
            string item = sqlItem.Length > 0 ? string.Format(" and 1=1 {0}", sqlItem.ToString()) : "";
            // string.Format treats every brace in the templates as a placeholder, so any literal
            // brace added to the SQL must be doubled.
            string finalSql = string.Format(sqlString, where, deduct, branch, item);
            return finalSql;
        }

        /// <summary>
        /// branch_no is a column of both templates' results, so it can be used as the default
        /// order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Only the end date uses time; the string filters are trimmed before binding.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? objTime;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                objTime = conditions["beginDate"].ToObject<DateTime?>();
                // A begin date that converts to null falls back to the start of 1900, leaving the
                // lower bound open.
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (objTime != null)
                    date = objTime.Value;
                parameters.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                objTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (objTime != null)
                {
                    // When the end date is today or later and a time was given, that time is the
                    // upper bound instead of end of day; the check uses the server's local date.
                    if (objTime >= DateTime.Now.Date && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // The 23:59:59 is added to whatever time objTime carries, so a date-only
                        // value ends at 23:59:59 that day, while one at 12:00 would end at
                        // 11:59:59 the next day.
                        endDate = objTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match; a % or _ typed by the user also acts
                // as a LIKE wildcard.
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
            return parameters;
        }

        /// <summary>
        /// The value-1 list adds cost_price, pos_dct_amt and profit_amt, which only the value-1
        /// query selects. rate and profit_rate are left out because a sum of row ratios would not
        /// equal the overall ratio.
        /// </summary>
        protected override string GetSumSqlString()
        {
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(cost_price) AS cost_price,SUM(pos_dct_amt) AS pos_dct_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
            else {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(deduct_amt) AS deduct_amt,SUM(break_amt) AS break_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty";
            }
        }
        #endregion
    }

}
