/*
 * Builds the SQL and parameters for a report that totals daily stock records per store and per
 * four-character item class over a date range. The report covers opening and closing stock,
 * purchases, sales, till returns, transfers, cost change, and derived margin and sales-share
 * ratios. SumTypeSql supplies the grouped query, GetSumSqlString the aggregate list for a totals
 * row over its output columns, and GetDefaultSort the ordering by class prefix. GetParams turns
 * the condition dictionary into @beginDate and @endDate, which are always present, plus optional
 * prefix filters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptFreshItemJXCAnalysisClassMAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptFreshItemJXCAnalysisClassMDTO>
    {
        protected string SumTypeSql()
        {
            // Opening and closing stock come from subquery f, which holds one row per item and
            // store; it is joined only to the first daily row of that pair in the range, so each
            // value is summed once per item and store.
            string sql = @"
                        SELECT 			 
			                     t_da_jxc_daysum.branch_no,
			                     t_bd_branch_info.branch_name,
			                     t_bd_branch_info.branch_clsno as branch_clsno,
			                     (select top 1 branch_clsname from t_bd_branch_area 
				                    where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
			                     left(t_bd_item_info.item_clsno,4) as item_clsno,
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(t_bd_item_info.item_clsno,4)),
		                         --初期数量 
		                         init_qty =SUM(f.init_qty),   
			                     --初期成本金额
			                     init_amt =SUM(f.init_amt),   
			                     --初期零售金额
		                         init_amt2=SUM(f.init_amt2),

			                     sum(t_da_jxc_daysum.avg_cost_amt) as avg_cost_amt ,   
			                     sum(t_da_jxc_daysum.avg_profit_amt) as  avg_profit_amt,  
			                     sum(t_da_jxc_daysum.pi_qty) as  pi_qty,   
			                     sum(t_da_jxc_daysum.pi_amt) as  pi_amt,  
			                     sum(t_da_jxc_daysum.so_qty) as so_qty ,   
			                     sum(t_da_jxc_daysum.so_amt) as  so_amt,   
			                     --sum(mi_qty ) as  mi_qty,   
			                     --sum(mi_amt ) as mi_amt ,   
			                     --sum(mo_qty ) as  mo_qty,   
			                     --sum(mo_amt ) as mo_amt ,  
                                 --
			                     --sum(di_qty) as  di_qty,   
			                     --sum(di_amt) as di_amt ,   
			                     --sum(do_qty) as  do_qty,   
			                     --sum(do_amt) as do_amt ,  

                                 sum(isnull(mi_qty,0)) + sum(isnull(di_qty,0)) as mi_qty,   
                                 sum(isnull(mi_amt,0)) + sum(isnull(di_amt,0)) as mi_amt,   
                                 sum(isnull(mo_qty,0)) + sum(isnull(do_qty,0))  as mo_qty,   
                                 sum(isnull(mo_amt,0)) + sum(isnull(do_amt,0)) as mo_amt, 

			                     sum(pos_qty ) as pos_qty, 
		                         sum(pos_amt) as pos_amt, 
		     
		                         sum(pos_ret_qty) as pos_ret_qty, 
		                         sum(pos_ret_amt) as pos_ret_amt, 
		     
		                         sum(pos_send_qty) as pos_send_qty,
		                         sum(t_da_jxc_daysum.pos_send_amt) as pos_send_amt  ,
		     
		                         sum(t_da_jxc_daysum.oo_qty) as  oo_qty,   
		                         sum(t_da_jxc_daysum.oo_amt) as oo_amt ,  
		                         --结存数量
		                         settle_qty=SUM(f.settle_qty),   
		                         --结存成本金额
		                         settle_amt=SUM(f.settle_amt),  
		                         --结存售价金额 
		                         settle_amt2=SUM(f.settle_amt2),  
                                 cost_change_amt=SUM(f.cost_change_amt),  
		     
		                         compute_settle_amt=
		                             SUM(isnull(f.settle_amt,0)- 
		                             (
		     		                      isnull(f.init_amt,0)
		     		                     +isnull(t_da_jxc_daysum.pi_amt,0)
		     		                     -isnull(t_da_jxc_daysum.avg_cost_amt,0)
		                             +(
			    		                    isnull(t_da_jxc_daysum.mi_amt,0)+ 
			    		                    isnull(t_da_jxc_daysum.di_amt,0)
			                             ) 
			                             -(
			    		                    isnull(t_da_jxc_daysum.mo_amt,0) + 
			    		                    isnull(t_da_jxc_daysum.do_amt,0)
			    	                     ) + isnull(t_da_jxc_daysum.oo_amt,0))),  
			    
			    	                    --不含税结存成本金额
			                      sum((f.settle_amt) /(1+t_bd_item_info.purchase_tax)) as nosettle_amt,
			  
			                      SUM(ISNULL(t_da_jxc_daysum.pi_amt,0)/(1+isnull(t_bd_item_info.purchase_tax,0))) as pi_amt_notax,			  		                      
			  
			                      --销售合计列
			                      sale_total = (ISNULL(sum(t_da_jxc_daysum.so_amt),0) + 
			  		                      ISNULL(sum(t_da_jxc_daysum.pos_amt),0) - 
			  		                      ISNULL(sum(t_da_jxc_daysum.pos_ret_amt),0)),  
			  		          cost_sum=SUM(ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0)),

			                      kb_sale_amt=isnull(sum(t_da_jxc_daysum.kb_amt2),0),
                                  (case sum(isnull(t_da_jxc_daysum.so_amt,0)+isnull(t_da_jxc_daysum.pos_amt,0)-isnull(t_da_jxc_daysum.pos_ret_amt,0)) when 0 then 0 else (sum(t_da_jxc_daysum.avg_profit_amt)/sum(isnull(t_da_jxc_daysum.so_amt,0)+isnull(t_da_jxc_daysum.pos_amt,0)-isnull(t_da_jxc_daysum.pos_ret_amt,0))) end) as profit_per,
                (case SUM(ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0)+(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+(isnull(t_da_jxc_daysum.pi_amt,0))) when 0 then 0.00 else 
                SUM(t_da_jxc_daysum.oo_amt)/SUM(ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0)+(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+(isnull(t_da_jxc_daysum.pi_amt,0))) end) as jo_rate,
                (case ISNULL(ff.rate,0) when 0 then 0.00 else SUM(isnull(t_da_jxc_daysum.so_amt,0) + isnull(t_da_jxc_daysum.pos_amt,0) - isnull(t_da_jxc_daysum.pos_ret_amt,0) )/ISNULL(ff.rate,0) end) as rate
                    FROM t_da_jxc_daysum left join
	                     (
		                    select 
			                    v.item_no,
			                    v.branch_no,		                    
			                    init_qty =   --初期数量
		    		                    isnull(case 
		    			                    when  @beginDate = @endDate then
		    				                    isnull(sum(v.init_qty),0.0000)
		    			                    else
		    			                    (
		    				                    select isnull(a.settle_qty ,0.0000)
		    				                    from t_da_jxc_daysum a 
		    				                    where a.item_no=v.item_no and a.branch_no = v.branch_no
		    				                    and a.oper_date =(select isnull(max(oper_date),'') 
								                                              from t_da_jxc_daysum b 
											                                  where b.item_no=v.item_no 
		    							                                      and b.oper_date <@beginDate and b.branch_no =v.branch_no)
		    			                    )
		    		                    end,0),   
		                           init_amt =   --初期成本金额
		    		                    isnull(case 
		    			                    when @beginDate =@endDate then
		    				                    isnull(sum(v.init_amt),0.0000)
		    			                    else
		    			                    (
		    				                    select isnull(a.settle_amt ,0.0000)
		    				                    from t_da_jxc_daysum a 
		    				                    where a.item_no=v.item_no and a.branch_no = v.branch_no
		    				                    and a.oper_date =(select isnull(max(oper_date),'') 
								                                              from t_da_jxc_daysum b 
											                                  where b.item_no=v.item_no 
		    							                                      and b.oper_date <@beginDate and b.branch_no =v.branch_no)
		    			                    )
		    		                    end,0),   
		                           init_amt2=--初期零售金额
		    		                    isnull(case 
		    			                    when @beginDate =@endDate then
		    				                    isnull(sum(v.init_amt2),0.0000)
		    			                    else
		    			                    (
		    				                    select isnull(a.settle_amt2 ,0.0000)
		    				                    from t_da_jxc_daysum a 
		    				                    where a.item_no=v.item_no and a.branch_no = v.branch_no
		    				                    and a.oper_date =(select isnull(max(oper_date),'') 
								                                              from t_da_jxc_daysum b 
											                                  where b.item_no=v.item_no 
		    							                                      and b.oper_date <@beginDate and b.branch_no =v.branch_no)
		    			                    )
		    		                    end,0),
			                    settle_qty=   --结存数量
				 	                    isnull(case 
				 		                    when @beginDate = @endDate then
				 			                    isnull(sum(v.settle_qty),0.0000)
				 		                    else
				 		                    (
				 			                    select isnull(a.settle_qty,0.0000) 
				 			                    from t_da_jxc_daysum a 
			 			                        where a.item_no=v.item_no and a.branch_no = v.branch_no
				 				                    and a.oper_date =(select isnull(max(oper_date),'') 
									                    from t_da_jxc_daysum b where b.item_no=v.item_no 
									                    and b.oper_date <=@endDate and b.branch_no =v.branch_no)
								                    )
							                    end,0),   
			                             settle_amt=   --结存成本金额
					                    isnull(case 
						                    when @beginDate = @endDate then
							                    isnull(sum(v.settle_amt),0.0000)
						                    else
						                    (
							                    select isnull(a.settle_amt ,0.0000)
							                    from t_da_jxc_daysum a 
							                    where a.item_no=v.item_no and a.branch_no = v.branch_no
							                    and a.oper_date =(select isnull(max(oper_date),'') 
								                    from t_da_jxc_daysum b where b.item_no=v.item_no 
								                    and b.oper_date <=@endDate  and b.branch_no =v.branch_no)
						                    )
						                    end,0),   
			                              settle_amt2=   --结存售价金额
					                    isnull(case 
						                    when @beginDate = @endDate then
							                    isnull(sum(v.settle_amt2),0.0000)
						                    else
						                    (
							                    select isnull(a.settle_amt2,0.0000) 
							                    from t_da_jxc_daysum a 
							                    where a.item_no=v.item_no and a.branch_no = v.branch_no
							                    and a.oper_date =(select isnull(max(oper_date),'') 
								                    from t_da_jxc_daysum b 
								                    where b.item_no=v.item_no 
								                    and b.oper_date <=@endDate and b.branch_no =v.branch_no)
						                    )
						                    end,0),
                                        cost_change_amt= isnull(sum(v.cost_change_amt),0),
                                        first_date = min(v.oper_date)
		                    from t_da_jxc_daysum as v inner join t_bd_item_info as vi on v.item_no=vi.item_no
					         Where 1=1  AND v.oper_date>=@beginDate AND v.oper_date <= @endDate and Len(vi.item_clsno)>=4
		                    group by v.item_no,v.branch_no
	                     ) as f on f.item_no=t_da_jxc_daysum.item_no and f.branch_no=t_da_jxc_daysum.branch_no and f.first_date=t_da_jxc_daysum.oper_date
                        INNER JOIN t_bd_item_info WITH ( NOLOCK ) ON t_da_jxc_daysum.item_no = t_bd_item_info.item_no                        
                        INNER JOIN t_bd_branch_info WITH ( NOLOCK ) ON  t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no
						LEFT JOIN t_bd_branch_mainsup bb WITH(nolock) ON bb.branch_no = t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no
						INNER JOIN t_bd_supcust_info cc WITH(nolock) ON cc.supcust_no= ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'
                        LEFT JOIN (select sum(ISNULL(w.so_amt,0) + ISNULL(w.pos_amt,0) - ISNULL(w.pos_ret_amt,0)) as rate  
                        from t_da_jxc_daysum as w WITH ( NOLOCK ) inner join t_bd_item_info as wi WITH ( NOLOCK ) on w.item_no=wi.item_no where w.oper_date BETWEEN @beginDate and @endDate and Len(wi.item_clsno)>=4) ff on 1=1
                    {0}

                    GROUP BY t_da_jxc_daysum.branch_no,
		                     t_bd_branch_info.branch_name,
		                     t_bd_branch_info.branch_clsno,
		                     left(t_bd_item_info.item_clsno,4),
                             ff.rate";

            // compute_settle_amt is closing cost minus (opening + pi − avg cost + mi + di − mo −
            // do + oo_amt). For example, closing 120, opening 100, pi 50, avg cost 40, mi 5,
            // others 0 and oo 2 give 120 − 117 = 3. Opening and closing come from f, which is NULL
            // on all but the first daily row of each item and store, and those NULLs count as 0.
            // ff is a single row joined on 1=1 and listed in GROUP BY. It holds net sales of every
            // item whose class code has at least four characters, unaffected by the {0} text, so
            // rate is a group's share: 250 of 1000 gives 0.25.
            return sql;
        }

        /// <summary>
        /// Supplies the column list for a totals row over the grouped query's output. The flow
        /// columns are summed. profit_per and jo_rate are recomputed from summed numerators and
        /// denominators rather than added. So profit of 20 on sales of 100 plus 30 on 300 gives 50
        /// / 400 = 0.125, not 0.2 + 0.1 = 0.3. rate is summed, which adds up the groups' shares of
        /// total net sales. The opening, closing, untaxed closing and untaxed purchase columns are
        /// left out of this list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // jo_rate here uses each group's cost_sum column, which is oo_qty times cost_price,
            // plus net sales and purchases as the divisor. A zero divisor yields 0 instead of a
            // division error.
            return @"
                     SUM(pi_qty) AS pi_qty,
                     SUM(pi_amt) AS pi_amt,
                     SUM(so_qty) AS so_qty,
                     SUM(so_amt) AS so_amt,
                     SUM(mi_qty) AS mi_qty,
                     SUM(mi_amt) AS mi_amt,
                     SUM(mo_qty) AS mo_qty,
                     SUM(mo_amt) AS mo_amt,
                     SUM(pos_qty) AS pos_qty,
                     SUM(pos_amt) AS pos_amt,
                     SUM(pos_ret_qty) AS pos_ret_qty,
                     SUM(pos_ret_amt) AS pos_ret_amt,
                     SUM(pos_send_qty) AS pos_send_qty,
                     SUM(pos_send_amt) AS pos_send_amt,
                     SUM(oo_qty) AS oo_qty,
                     SUM(oo_amt) AS oo_amt,
                     SUM(avg_cost_amt) AS avg_cost_amt,
                     SUM(avg_profit_amt) AS avg_profit_amt,
                     SUM(cost_change_amt) AS cost_change_amt,
                     SUM(compute_settle_amt) as compute_settle_amt,
                     SUM(sale_total) as sale_total,
                     SUM(kb_sale_amt) as kb_sale_amt,
                     (case sum(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0)) when 0 then 0 else (sum(avg_profit_amt)/sum(isnull(so_amt,0)+isnull(pos_amt,0)-isnull(pos_ret_amt,0))) end) as profit_per,
                (case sum(ISNULL(cost_sum,0)+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+(isnull(pi_amt,0))) when 0 then 0 else 
                SUM(ISNULL(oo_amt,0))/sum(ISNULL(cost_sum,0)+(ISNULL(so_amt,0) + ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0))+(isnull(pi_amt,0))) end) as jo_rate,
                sum(rate) as rate";
        }
        /// <summary>
        /// Sorts by the alias item_clsno, which in the grouped query is the four-character class
        /// prefix rather than the full item class code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary < string, JToken > conditions, DateTime? time )
        {
            var ret = new List<SqlParameter>();

            // These defaults apply when a date key is missing or blank, so an absent bound leaves
            // that side of the range effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A value that does not parse as a date leaves the default in place. A key whose
            // value is null is treated as absent.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"]?.ToObject<string>()?.Trim()))
            {
                var temp = conditions["beginDate"].ToObject<DateTime?>();
                if (temp != null)
                    beginDate = temp.Value;
            }
            // The parameter is sent as a day-only string, so any time of day in beginDate is
            // dropped here.
            ret.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"]?.ToObject<string>()?.Trim()))
            {
                var temp = conditions["endDate"].ToObject<DateTime?>();
                if (temp != null)
                {
                    DateTime newDate = temp.Value;
                    DateTime newDateNow = DateTime.Now;
                    // The end date is compared against today's date at midnight. A date of today
                    // or later, together with a supplied time, is replaced by that time. Every
                    // other parsed end date goes to the else branch, which covers a past end date
                    // or a call without time.
                    if (DateTime.Compare(newDate, newDateNow.Date) >= 0 && time !=null)
                    {
                        endDate = time.Value;
                    }
                    else {
                        // Moves the chosen day from midnight to its last second by adding 23
                        // hours, 59 minutes and 59 seconds.
                        DateTime tempNew = temp.Value;
                             tempNew = tempNew.AddHours(23);
                             tempNew =tempNew.AddMinutes(59);
                        endDate = tempNew.AddSeconds(59);
                    }
                }
            }
            // As with @beginDate, only the day survives formatting. Neither the 23:59:59 shift nor
            // the time of day from the time argument reaches the query. What changes the result is
            // which day endDate ends up on.
            ret.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"]?.ToObject<string>()?.Trim()))
            {
                // Brand is passed trimmed but without a wildcard, unlike the filters below, so it
                // suits only an exact comparison.
                ret.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"]?.ToObject<string>()?.Trim()))
            {
                // The appended % makes the store number a prefix pattern, which, when used with
                // LIKE, matches every store code beginning with the given text.
                ret.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"]?.ToObject<string>()?.Trim()))
            {
                // The item class filter uses the same prefix form, so a short class code takes in
                // every longer code that starts with it.
                ret.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"]?.ToObject<string>()?.Trim()))
            {
                // The item number filter is also a prefix pattern, so a partial number can match
                // several items.
                ret.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"]?.ToObject<string>()?.Trim()))
            {
                // The supplier filter is a prefix pattern. In the grouped query each row's
                // supplier is the store's main supplier for the item, falling back to the item's
                // main supplier, and it must exist with supplier flag S.
                ret.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"]?.ToObject<string>()?.Trim()))
            {
                // The store area filter is a prefix pattern in the same form as the store number.
                ret.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            // A filter whose key was missing or blank is absent from the list rather than present
            // with an empty value. Only the two date parameters are certain to be included.
            return ret;
        }
    }
}
