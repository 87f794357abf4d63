/*
 * Builds the SQL text and parameters for a stock-movement report over a date range, grouped by
 * branch and item, from the daily summary table t_da_jxc_daysum. SumTypeSql returns the detail
 * query. That query sums daily rows, takes opening and closing stock from a derived table, and
 * derives reconciliation and ratio columns; its {0} slot takes extra conditions. GetSumSqlString
 * supplies an aggregate column list whose names must match the detail query's aliases, and
 * GetDefaultSort orders rows by item. GetParams turns the request conditions into @beginDate and
 * @endDate, which the detail query always references, plus optional filter parameters.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptFreshItemJXCAnalysisSumAppService : BaseReportAppService<RptFreshItemJXCAnalysisSumDTO>
    {
        protected string SumTypeSql()
        {

            
            // Each daily row is joined to f by item and branch, to item and branch master data,
            // and to a supplier. The effective supplier is the branch-specific one from
            // t_bd_branch_mainsup when present, else the item's main_supcust. The INNER JOIN to
            // t_bd_supcust_info with supcust_flag 'S' drops rows whose effective supplier is not
            // listed there. mi_* and mo_* fold in di_* and do_*. compute_settle_amt is closing
            // cost minus the rolled-forward value: with settle 100, init 80, pi 50, avg_cost 30,
            // mi+di 10, mo+do 5 and oo 0, it is 100 - (80+50-30+10-5+0) = -5.
            var stringBuilder = @"
                        SELECT 			 
		                         t_da_jxc_daysum.item_no,
			                     t_da_jxc_daysum.branch_no,
			                     t_bd_branch_info.branch_name,
			                     t_bd_branch_info.branch_clsno as branch_clsno,
			                     (select top 1 branch_clsname from t_bd_branch_area 
				                    where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
			                     t_bd_item_info.item_name,   
			                     main_supcust=ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),
			                     sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,t_bd_item_info.main_supcust), 'S')),
			                     t_bd_item_info.item_clsno ,
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno),
			                     t_bd_item_info.purchase_tax ,--进项税

			                     t_bd_item_info.item_brand,
                                 brand_name=(select top 1 item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand=t_bd_item_info.item_brand),
			                     --移动加权平均价
		                         cost_price=f.cost_price  ,  
		                         --初期数量 
		                         init_qty =f.init_qty   ,   
			                     --初期成本金额
			                     init_amt =f.init_amt,   
			                     --初期零售金额
		                         init_amt2=f.init_amt2,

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
		                         settle_qty=f.settle_qty,   
		                         --结存成本金额
		                         settle_amt=f.settle_amt,  
		                         --结存售价金额 
		                         settle_amt2=f.settle_amt2,  
                                 cost_change_amt=f.cost_change_amt,  
		     
		                         compute_settle_amt=
		                             f.settle_amt- 
		                             (
		     		                      f.init_amt
		     		                     +sum(isnull(t_da_jxc_daysum.pi_amt,0))
		     		                     -sum(isnull(t_da_jxc_daysum.avg_cost_amt,0))
		                             +(
			    		                    sum(isnull(t_da_jxc_daysum.mi_amt,0))+ 
			    		                    sum(isnull(t_da_jxc_daysum.di_amt,0))
			                             ) 
			                             -(
			    		                    sum(isnull(t_da_jxc_daysum.mo_amt,0)) + 
			    		                    sum(isnull(t_da_jxc_daysum.do_amt,0))
			    	                     ) + sum(isnull(t_da_jxc_daysum.oo_amt,0))),  
			    
			    	                    --不含税结存成本金额
			                      (f.settle_amt) /(1+t_bd_item_info.purchase_tax) as nosettle_amt,
			  
			                      (Case t_da_jxc_daysum.offline_flag when '1' then '有离线跨天上传数据' else '' end ) as offline_memo,
			  
			  
			                      t_bd_item_info.sale_price as sale_price ,
			  
			                      isnull(sum(t_da_jxc_daysum.pi_amt),0)/(1+isnull(t_bd_item_info.purchase_tax,0)) as pi_amt_notax,
			  
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
			                      and code_id=t_bd_item_info.pro_code1) as pro_code1,
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S2'
			                       and code_id=t_bd_item_info.pro_code2) as pro_code2,  
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
			                      and code_id=t_bd_item_info.pro_code3) as pro_code3,  
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S4'
			                       and code_id=t_bd_item_info.pro_code4) as pro_code4,  
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S5'
			                       and code_id=t_bd_item_info.pro_code5) as pro_code5,  
			                      (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
			                      and code_id=t_bd_item_info.pro_code6) as pro_code6 ,
			  
			                      --销售合计列
			                      sale_total = (ISNULL(sum(t_da_jxc_daysum.so_amt),0) + 
			  	                      ISNULL(sum(t_da_jxc_daysum.pos_amt),0) - 
			  	                      ISNULL(sum(t_da_jxc_daysum.pos_ret_amt),0)),  
			                      cost_sum=SUM(ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0)),
			                      kb_sale_amt=isnull(sum(t_da_jxc_daysum.kb_amt2),0),
                                  (case sum(isnull(t_da_jxc_daysum.so_amt,0)+isnull(t_da_jxc_daysum.pos_amt,0)-isnull(t_da_jxc_daysum.pos_ret_amt,0)) when 0 then 0 else (sum(t_da_jxc_daysum.avg_profit_amt)/sum(isnull(t_da_jxc_daysum.so_amt,0)+isnull(t_da_jxc_daysum.pos_amt,0)-isnull(t_da_jxc_daysum.pos_ret_amt,0))) end) as profit_per,
                (case (sum(ISNULL(t_da_jxc_daysum.oo_qty,0) * isnull(t_da_jxc_daysum.cost_price,0))+sum(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+sum(isnull(t_da_jxc_daysum.pi_amt,0))) when 0 then 0.00 else 
                SUM(t_da_jxc_daysum.oo_amt)/(sum(ISNULL(t_da_jxc_daysum.oo_qty,0)) * isnull(t_da_jxc_daysum.cost_price,0)+sum(ISNULL(t_da_jxc_daysum.so_amt,0) + ISNULL(t_da_jxc_daysum.pos_amt,0) - ISNULL(t_da_jxc_daysum.pos_ret_amt,0))+sum(isnull(t_da_jxc_daysum.pi_amt,0))) end) as jo_rate,
                (case ISNULL(ff.rate,0) when 0 then 0.00 else SUM(isnull(t_da_jxc_daysum.so_amt,0) + isnull(t_da_jxc_daysum.pos_amt,0) - isnull(t_da_jxc_daysum.pos_ret_amt,0) )/ISNULL(ff.rate,0) end) as rate
                    FROM t_da_jxc_daysum left join
	                     (
		                    select 
			                    v.item_no,
			                    v.branch_no,
			                    cost_price=  --移动加权平均价  期末成本价
		    		                    isnull(case 
		    			                    when @beginDate = @endDate then
		    				                    isnull(sum(v.cost_price),0.0000)
		    			                    else
		    			                    (
		    				                    select isnull(a.cost_price,0.0000) 
		    				                    from t_da_jxc_daysum a 
		    				                    where a.item_no=v.item_no and a.branch_no = v.branch_no
		    				                    and a.oper_date =(select isnull(max(oper_date),'') 
							                                      from t_da_jxc_daysum b 
										                          where b.item_no=v.item_no and 
							                                        b.oper_date <=@endDate and b.branch_no =v.branch_no)
		    			                    )
		    		                    end,0), 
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
									                    and b.oper_date <=@endDate and b.branch_no =v.branch_no)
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
                                        cost_change_amt= isnull(sum(v.cost_change_amt),0)
		                    from t_da_jxc_daysum as v
						 Where 1=1  AND v.oper_date>=@beginDate AND v.oper_date <= @endDate
		                    group by v.item_no,v.branch_no
	                     ) as f on f.item_no=t_da_jxc_daysum.item_no and f.branch_no=t_da_jxc_daysum.branch_no
                        INNER JOIN t_bd_item_info WITH ( NOLOCK ) ON t_da_jxc_daysum.item_no = t_bd_item_info.item_no
                        INNER JOIN t_bd_branch_info WITH ( NOLOCK ) ON  t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no
						LEFT JOIN t_bd_branch_mainsup bb WITH(nolock) ON bb.branch_no = t_da_jxc_daysum.branch_no AND bb.item_no=t_da_jxc_daysum.item_no
						INNER JOIN t_bd_supcust_info cc WITH(nolock) ON cc.supcust_no= ISNULL(bb.supcust_no,t_bd_item_info.main_supcust) AND cc.supcust_flag='S'
                        LEFT JOIN (select sum(ISNULL(w.so_amt,0) + ISNULL(w.pos_amt,0) - ISNULL(w.pos_ret_amt,0)) as rate  
                        from t_da_jxc_daysum as w WITH ( NOLOCK ) where w.oper_date BETWEEN @beginDate and @endDate) ff on 1=1
                    {0}

                    GROUP BY t_da_jxc_daysum.branch_no,
		                     t_bd_branch_info.branch_name,
		                     t_bd_branch_info.branch_clsno,
		                     t_da_jxc_daysum.item_no,
		                     t_bd_item_info.item_name, 
		                     t_bd_item_info.item_clsno,  

		                     t_bd_item_info.sale_price ,
		                     t_bd_item_info.base_price ,
		                     t_bd_item_info.item_brand,
		                     t_bd_item_info.purchase_tax,
		                     t_da_jxc_daysum.offline_flag,
		                     t_bd_item_info.pro_code1,
		                     t_bd_item_info.pro_code2,
		                     t_bd_item_info.pro_code3,
		                     t_bd_item_info.pro_code4,
		                     t_bd_item_info.pro_code5,
		                     t_bd_item_info.pro_code6,
		                     f.cost_price,
		                     f.init_qty,
		                     f.init_amt,
		                     f.init_amt2,
		                     f.settle_qty,
		                     f.settle_amt,
		                     f.settle_amt2,f.cost_change_amt,
                             t_da_jxc_daysum.cost_price,
                             ISNULL(bb.supcust_no,t_bd_item_info.main_supcust),
                             ff.rate";
            // profit_per is avg_profit_amt over net sales (so + pos - pos_ret), or 0 when net
            // sales total 0; for example 20 / 100 = 0.2. jo_rate divides oo_amt by oo cost plus
            // net sales plus pi_amt. Because t_da_jxc_daysum.cost_price is a GROUP BY key,
            // sum(oo_qty*cost_price) equals sum(oo_qty)*cost_price within a group. rate is the
            // group's net sales over ff's one-row total for every row in the date range, e.g. 50 /
            // 1000 = 0.05; ff ignores the {0} conditions. Grouping also on offline_flag and daily
            // cost_price lets one item and branch yield several rows, each repeating f's values.
            return stringBuilder;
        }

        /// <summary>
        /// Aggregate column list over the detail query's result columns, so every name here
        /// (cost_sum, sale_total, compute_settle_amt, rate and the rest) must remain an alias in
        /// SumTypeSql. The additive columns are summed. profit_per and jo_rate are rebuilt from
        /// summed parts rather than by summing per-row ratios: rows with profit 10 of 50 and 30 of
        /// 50 give 40 / 100 = 0.4, not 0.2 + 0.6 = 0.8.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // jo_rate here uses the row-level cost_sum column in place of oo_qty times cost_price,
            // and returns 0 when its divisor totals 0. rate is summed because each row's value is
            // a share of the same ff total, so the sum is the share of the selected rows, e.g.
            // 0.05 + 0.10 = 0.15.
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
        /// Default ordering is by item_no ascending, an alias present in the detail query output.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramList = new List<SqlParameter>();
            // Fallback bounds for an absent or blank date, far enough apart to leave that side of
            // the range effectively open.
            var beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
            // The string check runs first, so a key holding null, an empty string or only spaces
            // keeps the fallback and never reaches the DateTime conversion.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A null DateTime? result also keeps the fallback.
                if (beginDate.HasValue)
                    beginDateTime = beginDate.Value;
            }

            // Sent as a yyyy-MM-dd string, so any time of day is dropped. The SQL's @beginDate =
            // @endDate test therefore compares two day strings and takes its single-day branch
            // whenever both fall on the same calendar day.
            paramList.Add(new SqlParameter("@beginDate", beginDateTime.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                // beginDate here holds the parsed endDate value.
                var beginDate = conditions["endDate"].ToObject<DateTime?>();
                if (beginDate.HasValue)
                {
                    // An end date of today or later, with time supplied, is replaced by time. An
                    // earlier end date, or one without time, is moved to 23:59:59 of its own day.
                    // DateTime.Now is the server's local clock.
                    if (DateTime.Compare(beginDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        // The added hours, minutes and seconds are lost in the yyyy-MM-dd
                        // formatting below, so only the chosen day reaches SQL. In the other
                        // branch the sent day is time's day: an end date three days ahead, with
                        // time at noon today, sends today.
                        endDateTime = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // When endDate is absent or blank, the far-future fallback is sent.
            paramList.Add(new SqlParameter("@endDate", endDateTime.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("item_brand") &&
               !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                // Brand is passed trimmed and without a wildcard, which suits an exact comparison.
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") &&
              !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A trailing % is appended, so under LIKE a value such as 01 matches 01, 010, 0123
                // and so on.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") &&
              !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                // Same trimmed prefix pattern as branch_no.
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // item_no, sup_no and branch_area follow the same pattern: trimmed, with % appended,
            // and added only when non-blank.
            if (conditions.ContainsKey("item_no") &&
               !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") &&
               !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") &&
               !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // The list always holds the two date parameters plus zero to six filter parameters, in
            // the order the conditions are checked.
            return paramList;
        }
    }
}
