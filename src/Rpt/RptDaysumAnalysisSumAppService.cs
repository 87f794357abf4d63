/*
 * Builds the SQL for an inventory (purchase, sales and stock) reconciliation report and the
 * parameters it runs with, by overriding hooks of BaseReportAppService. SumTypeSql returns a
 * per-branch, per-item query over t_da_jxc_daysum. The query joins a derived table that works out
 * opening and closing stock for the requested date range. It leaves a {0} slot just before GROUP
 * BY, where filter text has to be inserted. GetSumSqlString lists the SUM columns over that
 * query's output aliases for a totals row. GetParams turns the request conditions into @beginDate,
 * @endDate and optional filter parameters, so any text placed at {0} can only use a filter
 * parameter when its condition was supplied.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 进销存报表
    /// </summary>
    public partial class RptDaysumAnalysisSumAppService : BaseReportAppService<RptDaysumAnalysisSumDTO>
    {

        protected string SumTypeSql()
        {
            #region -- 进销存核对表 --

            // Outer query: each group is one branch, one item and one effective supplier, taken
            // from bb.supcust_no when a branch-specific row exists and from the item's
            // main_supcust otherwise. Movement columns are summed from the daily rows. Opening and
            // closing figures come from f and are forced to 0 unless item_stock is '1'.
            // Transfer-in columns mi_* already include di_*, and mo_* already include do_*.
            // offline_flag is in GROUP BY, so an item-branch pair with both flagged and unflagged
            // days yields two rows. The INNER JOIN to t_bd_supcust_info (supcust_flag 'S') drops
            // rows whose effective supplier has no such record.
            string sol1 = @"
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
		                         init_qty =(case when t_bd_item_info.item_stock='1' then isnull(f.init_qty,0) else 0 end),   
			                     --初期成本金额
			                     init_amt =(case when t_bd_item_info.item_stock='1' then isnull(f.init_amt,0) else 0 end),   
			                     --初期零售金额
		                         init_amt2=(case when t_bd_item_info.item_stock='1' then isnull(f.init_amt2,0) else 0 end),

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
		                         settle_qty=(case when t_bd_item_info.item_stock='1' then isnull(f.settle_qty,0) else 0 end),   
		                         --结存成本金额
		                         settle_amt=(case when t_bd_item_info.item_stock='1' then isnull(f.settle_amt,0) else 0 end),  
		                         --结存售价金额 
		                         settle_amt2=(case when t_bd_item_info.item_stock='1' then isnull(f.settle_amt2,0) else 0 end),  
                                 cost_change_amt=f.cost_change_amt,  
		     
		                         compute_settle_amt=
		                             f.settle_amt- 
		                             (
		     		                      (case when t_bd_item_info.item_stock='1' then isnull(f.init_amt,0) else 0 end)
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
			                      (case when t_bd_item_info.item_stock='1' then isnull(f.settle_amt,0) else 0 end)/(1+t_bd_item_info.purchase_tax) as nosettle_amt,
			  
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
			  
			                      kb_sale_amt=isnull(sum(t_da_jxc_daysum.kb_amt2),0)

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

                    {0}

                    GROUP BY t_da_jxc_daysum.branch_no,
		                     t_bd_branch_info.branch_name,
		                     t_bd_branch_info.branch_clsno,
		                     t_da_jxc_daysum.item_no,
		                     t_bd_item_info.item_name, 
		                     t_bd_item_info.item_clsno,  
							 t_bd_item_info.item_stock,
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
                             ISNULL(bb.supcust_no,t_bd_item_info.main_supcust)";
            #endregion

            // The caller receives the template with {0} still unformatted.
            return sol1;
        }

        /// <summary>
        /// Gives the aggregate list for a totals row. Each name must match an output alias of the
        /// SumTypeSql query, so renaming an alias there means changing it here as well. Opening and
        /// closing quantities and amounts, cost_price, sale_price, nosettle_amt and pi_amt_notax
        /// are not totalled. Because mi_qty and mo_qty already fold in the di and do values, the
        /// totals include those as well.
        /// </summary>
        protected override string GetSumSqlString()
        {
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
                     SUM(kb_sale_amt) as kb_sale_amt";
        }

        /// <summary>
        /// Rows are ordered by item number, ascending, unless another sort is applied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Defaults that widen the range to cover any stored day when no begin date or end date
            // is given.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // The value is first read as a string so that an empty or whitespace value skips date
            // parsing and leaves the default in place.
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? begin = conditions["beginDate"].ToObject<DateTime?>();
                if (begin.HasValue)
                    beginDate = begin.Value;
            }

            // The parameter is a yyyy-MM-dd string, so any time of day is dropped and SQL Server
            // converts the string when it compares it with oper_date. The query's test @beginDate
            // = @endDate therefore holds whenever both dates fall on the same calendar day. In
            // that case f simply sums the day's stored init and settle values instead of looking
            // up the latest rows.
            sqlParams.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? end = conditions["endDate"].ToObject<DateTime?>();
                if (end.HasValue)
                {
                    // An end date of today or later, measured against the local DateTime.Now.Date,
                    // is replaced by the supplied time when there is one. Otherwise the end moves
                    // to 23:59:59 of the given day. Both results are later cut to yyyy-MM-dd. For
                    // example, end = day D without a time gives D 23:59:59, which is sent as "D".
                    // An end in the future with a time of today is sent as today's date.
                    if (DateTime.Compare(end.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                        endDate = end.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }

            // With no usable end date this sends "9999-01-01", so the closing lookups take each
            // item-branch pair's latest stored row.
            sqlParams.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd"))); 



            // The brand is passed as the exact trimmed value, without the wildcard that the other
            // filters get.
            if (conditions.ContainsKey("item_brand")
                && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
            }

            // Branch, item class, item, supplier and branch area values get a trailing % so each
            // one works as a prefix pattern when it is compared with LIKE. For example, "01"
            // becomes "01%", which matches codes that begin with 01.
            if (conditions.ContainsKey("branch_no")
                 && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno")
                 && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no")
                 && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no")
                 && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area")
                 && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            // The list always holds at least the two date parameters, plus one entry for each
            // supplied filter.
            return sqlParams;
        }
    }
}
