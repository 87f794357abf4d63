/*
 * Builds the SQL and parameters for a report listing each branch in an item-range promotion plan
 * alongside every item the plan names and its rule values. A detail row whose rule_para starts
 * with ITEM carries the item number in rule_val. Scalar subqueries read sibling detail rows with
 * the same plan_no and row_id to fill quantity, amount, rate, special price and group columns,
 * each only for certain rule codes and 0 otherwise. GetSqlString appends optional filters, a
 * date-overlap test and a branch permission fragment. GetParams always supplies @beginDate,
 * @endDate and @stop_flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Supplies the query pieces for the promotion-plan-by-branch report, whose rows are
    /// RptPromotionPlanBranchQueryDTO.
    /// </summary>
    public class RptPromotionPlanBranchQueryAppService : BaseReportAppService<RptPromotionPlanBranchQueryDTO>
    {

        /// <summary>
        /// Returns the whole SQL with every extra condition placed at {0}, after the fixed WHERE
        /// clauses, so each appended fragment must start with and.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

			// Plans are joined to details by m.plan_no = d.plan_no in the WHERE, and only
			// range_flag 'I' plans with their ITEM detail rows appear, each branch of a plan
			// paired with each item line. For rule FI, all_salemoney comes from the T2 row and
			// all_addmoney from the T1 row. For FS and FR, the T1 row gives all_salemoney and an R
			// row gives all_sendmoney or all_jsmoney. spe_in_price is the new_price of the latest
			// approved price sheet from the past 15 days whose branch_list contains the branch
			// code, else 0.
			string sql = @" 
select m.plan_no , m.plan_name , 
                         b.branch_no,
                        dbo.fn_get_branch_name( b.branch_no) branch_name,
                        m.week,
                        (case m.vip_type when 'ALL' then '无限制' when 'Y' then '所有会员' when 'N' then '非会员' else (select isnull(type_name,'') from  
                            t_rm_vip_type where m.vip_type = t_rm_vip_type.type_id ) end) vip_type,
                        m.range_flag,                    
                        m.rule_no, 
                        (select rule_describe from t_rm_plan_rule where t_rm_plan_rule.rule_no = m.rule_no 
                        and t_rm_plan_rule.range_flag = 'I') as rule_describe, 
                        d.rule_val ,item.item_no, item.item_name , item.item_subno,item.sale_price,
                        isnull((select t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para = 'T1' and m.rule_no in ( 'PQ','DQ','FG' ,'PG','MS','MP' )),0)  as qty , 

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and ( t_rm_plan_detail.rule_para like 'T1' and m.rule_no in ( 'DA','FS' ,'FR' ) or 
						t_rm_plan_detail.rule_para = 'T2' and m.rule_no in ( 'FI') ) ),0)  as all_salemoney, 

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like 'T1' and m.rule_no in ( 'FI'   )),0) as all_addmoney,

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like  'R%' and m.rule_no in ( 'FS'   )),0) as all_sendmoney,

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like  'R%' and m.rule_no in ( 'FR'   )),0) as all_jsmoney,

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like 'R%' and m.rule_no in ('DQ','DD','DA'   )),0)  as rate, 

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like 'R%' and m.rule_no in ( 'PG', 'PE','PQ','PS' ,'PV' )),0) as specPrice , 

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like 'T%' and m.rule_no in ( 'PS','PV' )),0)  as Allqty , 

                        isnull((select top 1 t_rm_plan_detail.rule_val from t_rm_plan_detail 
                        where t_rm_plan_detail.plan_no = m.plan_no and t_rm_plan_detail.row_id = d.row_id
                        and t_rm_plan_detail.rule_para like 'G%' and m.rule_no = 'PG' ),'0') as group_no,
                        convert(varchar(10),m.begin_date, 121) begin_date, 
                        convert(varchar(10),m.end_date, 121) end_date, 
                        convert(varchar(8),m.begin_date, 114) begin_time, 
                        convert(varchar(8),m.end_date, 114) end_time,  
                        item.item_clsno,dbo.fn_get_cls_name(item.item_clsno) item_clsname,
                        item.item_brand,dbo.fn_get_brand_name(item.item_brand) item_brandname, 
                        item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,d.row_id as row_idNo
						,pc.price,pc.cost_price				
					,spe_in_price=ISNULL((SELECT new_price  
					FROM dbo.t_pf_sheet_master pm LEFT JOIN 
					dbo.t_pf_sheet_detail pd ON pm.sheet_no=pd.sheet_no
					WHERE approve_flag='1' AND branch_list LIKE '%'+b.branch_no+'%' AND item_no=item.item_no
					AND oper_date=
					(
					SELECT MAX(oper_date) FROM dbo.t_pf_sheet_master pm LEFT JOIN 
					dbo.t_pf_sheet_detail pd ON pm.sheet_no=pd.sheet_no
					WHERE approve_flag='1' AND branch_list LIKE '%'+b.branch_no+'%' AND item_no=item.item_no
					AND oper_date>DATEADD(day,-15,GETDATE())
					) ),0)
                        from t_rm_plan_master m , t_rm_plan_branch b INNER JOIN  
                        t_rm_plan_detail d ON d.plan_no = b.plan_no  left join t_bd_item_info item on item.item_no = d.rule_val
						left join t_pc_branch_price pc on item.item_no=pc.item_no and b.branch_no=pc.branch_no
                        where m.plan_no = d.plan_no 				   
                        and d.rule_para like 'ITEM%' and m.range_flag = 'I'  
						-- and d.stop_flag = '0'                  
						{0}
						 ";

            System.Text.StringBuilder strWhere = new System.Text.StringBuilder();

            //活动编码
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to plan_no, branch_no, cls_no, brand_no and item_no, so
                // these filters are prefix matches. For example, branch_no 01 matches 0101.
                strWhere.Append(" and isnull(m.plan_no,'') like @plan_no  ");
            }
            //活动状态
            if (conditions.ContainsKey("stop_flag") && !string.IsNullOrEmpty(conditions["stop_flag"].ToObject<string>().Trim()))
            {
                // When stop_flag is given, detail rows are limited to stop_flag 0 or 1, and plans
                // need approve_flag '1' or the given value. For example, stop_flag 0 admits
                // approve_flag 0 and 1, while stop_flag 1 admits only 1.
                strWhere.Append("  and d.stop_flag in ('0','1')    ");
                strWhere.Append("  and m.approve_flag in ('1',@stop_flag)    ");
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append("  and b.branch_no like @branch_no   ");
            }
            //分类
            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                // item is left-joined, so this filter and the brand and item filters drop lines
                // whose rule_val matches no item.
                strWhere.Append("  and item.item_clsno like @cls_no   ");
            }
            //品牌
            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                strWhere.Append("  and item.item_brand like @brand_no        ");
            }

            //商品
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" and item.item_no like @item_no  ");
            }
            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // EXISTS keeps a single row per line even when several price rows match the
                // supplier.
                strWhere.Append("  AND   EXISTS (select  1 FROM t_pc_branch_price WHERE  \r\n\t\t\t\t\t" +
                                "item_no=item.item_no   AND branch_no=b.branch_no and  supcust_no LIKE @supcust_no  )  ");
            }

            // Overlap test: a plan is kept if it starts in the range, ends in the range, or spans
            // it entirely. For a range of days 10–20, this keeps plans running 5–12, 18–25 or
            // 1–30, and drops 1–9. The clause is always added, so @beginDate and @endDate must
            // both be supplied; GetParams uses open-ended defaults for empty conditions.
            strWhere.Append("        and ((m.begin_date between @beginDate AND @endDate ) or"+
			"\r\n\t\t\t\t          (m.end_date between @beginDate AND @endDate ) or "+
			"\r\n\t\t\t\t          (@beginDate  >= m.begin_date and  @endDate <= m.end_date))  ");

            //验证门店权限
            var tmpSql = GrantByBranch("b", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // The permission fragment from GrantByBranch filters on alias b and column branch_no,
            // and is appended as is after the date test.
            strWhere.Append(tmpSql);
            // string.Format calls ToString on the builder; the SQL must hold no braces besides
            // {0}.
            var sqlString = string.Format(sql, strWhere);
			
            return sqlString;
        }

        /// <summary>
        /// No sum expression is given for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Sorts by plan number only; this default does not fix the order of branches and items
            // within a plan.
            return "plan_no asc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime vBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) vBeginDate = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", vBeginDate));
            }
            else
            {
                list.Add(new SqlParameter("@beginDate", new DateTime(1900, 1, 1, 0, 0, 0)));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime vEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        vEndDate = time.Value;
                    }
                    else
                    {
                        vEndDate= endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(997);                   
					}
                }
				// This is the value sent: the given day at 23:59:59.997, the last instant an SQL
				// Server datetime can hold before midnight. For example, day 20 becomes day 20 at
				// 23:59:59.997 rather than rounding up to day 21.
				vEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(997);  
                list.Add(new SqlParameter("@endDate", vEndDate));
            }
            else
            {
                list.Add(new SqlParameter("@endDate", new DateTime(9999, 1, 1, 0, 0, 0)));
            }
            if (conditions.ContainsKey("stop_flag") && !string.IsNullOrEmpty(conditions["stop_flag"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@stop_flag", conditions["stop_flag"].ToObject<string>().Trim()));
            }
            else
            {
                // The default '1' is sent even when no stop_flag clause was written; in that case
                // it is simply not referenced.
                list.Add(new SqlParameter("@stop_flag", "1"));
            }
            if (conditions.ContainsKey("plan_no") && !string.IsNullOrEmpty(conditions["plan_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@plan_no", conditions["plan_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("cls_no") && !string.IsNullOrEmpty(conditions["cls_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@cls_no", conditions["cls_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("brand_no") && !string.IsNullOrEmpty(conditions["brand_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@brand_no", conditions["brand_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Passed without % padding, unlike the other text filters, so the supplier filter
                // is an exact match unless the value itself holds wildcards.
                list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            return list;
        }

    }
}
