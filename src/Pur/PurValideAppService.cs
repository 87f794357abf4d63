/*
 * Builds the query for a report of approved purchase orders. Depending on resourceFrom, the report
 * is limited to orders whose delivery deadline has been reached. The shared purchase report base
 * class runs the query. GetSqlString assembles the SELECT text with a WHERE clause and a
 * supplier-name column chosen by branch. GetParams builds the matching SqlParameter list, testing
 * each condition key the same way so that every @name in the text gets a value. GetDefaultSort
 * gives the ordering, GetSumSqlString gives an empty totals query, and HasPoGrant asks GrantSrv
 * for operation right "2201".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System;
using System.Text;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单审核应用服务
    /// </summary>
    public class PurValideAppService : BasePurchaseReportAppService<PurValideDTO>
    {
        /// <summary>
        /// 构造SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown only when the current branch is "0000" or BranchService
            // returns "1" for it; any other answer masks them.
            bool isSupVisible = false;
            BranchService branch = new BranchService();
            if (currentBranchNo == "0000" || branch.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }

            // {0} receives the whole WHERE clause and {1} the supplier-name expression. cha_date
            // counts days from valid_date to now, so an order due three days ago gives 3 and one
            // due tomorrow gives -1. valid_date is cut to text with style 111 and converted back,
            // which drops its time part.
            string sqlString = @"SELECT 
	                            c.trans_no,  --交易代码   			
	                            c.sheet_no as sheet_no,  --单号            
	                            c.order_man as order_man,  --业务员
                                order_man_name = (select oper_name from t_sys_operator where oper_id = c.order_man),	          
	                            c.oper_id as oper_id,     --操作员	
	                            oper_name = (select oper_name from t_sys_operator where oper_id = c.oper_id),	
	                            convert(datetime, convert(char(10),c.valid_date, 111)) as valid_date,   --交货期限             
	                            c.work_date as oper_date,  --操作日期   
                                DATEDIFF(day,valid_date,getdate()) cha_date, --过期天数      
	                            (case c.order_status  when 0 then '未处理' 
                                when 1 then '部分处理' when 2 then '已处理' when 3 then '已终止'
                                end) as Order_status ,            
	                            c.branch_no as branch_no,   --分店
                                branch_name = (select branch_name from t_bd_branch_info where branch_no = c.branch_no),           
	                            d.supcust_no as sup_no,    --供应商编号       
	                            {1}   as sup_name ,  --供应商名称	
	                            c.approve_flag as approve_flag    --审批状志   
                            FROM t_pm_sheet_master c,t_bd_supcust_info d 
                            {0}
                           ";

            //构造查询条件
            StringBuilder sbWheres = new StringBuilder();
            // These fixed filters keep only PO transactions joined to their supplier rows, with
            // approve_flag '1' and status other than 3, so the CASE label for status 3 never
            // appears in results.
            sbWheres.Append(@" AND (c.trans_no = 'PO') and   			
                                    ( c.supcust_no = d.supcust_no )and    			
                                    ( c.approve_flag = '1') and c.order_status <> '3'
                                    --and (convert(char(10),c.valid_date,120) <=  convert(char(10),getdate(),120))
                            ");

            // Unless resourceFrom is "news", rows are limited to deadlines on or before today. A
            // missing or blank resourceFrom also applies the limit. Both sides are cut to
            // yyyy-mm-dd text with style 120, so an order due later today still matches.
            if (conditions.ContainsKey("resourceFrom") && !string.IsNullOrEmpty(conditions["resourceFrom"].ToObject<string>().Trim()))
            {
                if (conditions["resourceFrom"].ToObject<string>().Trim() != "news")
                {
                    sbWheres.Append(@"  and (convert(char(10),c.valid_date,120) <=  convert(char(10),getdate(),120)) ");
                }
            }
            else
            {
                sbWheres.Append(@"  and (convert(char(10),c.valid_date,120) <=  convert(char(10),getdate(),120)) ");
            }

            // GetParams repeats this exact key test; changing one without the other leaves an @
            // name without a value, or a value with no @ name.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWheres.Append(@"  AND c.oper_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWheres.Append(@" AND c.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The value GetParams binds here ends with "%", so this LIKE is a prefix match on
                // the supplier number.
                sbWheres.Append(@" AND c.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWheres.Append(@" AND c.sheet_no like @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWheres.Append(@" AND c.branch_no like @branch_no");
            }

            #region 处理权限
            // Operator "1001" skips branch limits. For any other operator, an empty grant list
            // adds 1=2, which returns no rows rather than all rows. A non-empty list is compared
            // against the first four characters of branch_no.
            string grantBranchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranchStr))
                    sbWheres.Append(" AND left(c.branch_no,4) IN(" + grantBranchStr + ")");
                else
                    sbWheres.Append(" AND 1=2");
            }
            #endregion

            // WHERE 1=1 lets every appended piece begin with AND.
            string condtionStr = sbWheres.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWheres.ToString()) : "";
            // Masked branches get the literal '****' in place of d.sup_name, so the column still
            // exists under the sup_name alias.
            string sqlStr = string.Format(sqlString, condtionStr, isSupVisible ? "d.sup_name" : "'****'");
            return sqlStr;
        }


        protected override string GetSumSqlString()
        {
            // No totals query is defined for this report.
            return string.Empty;
        }

        /// <summary>
        /// 获取Sql默认排序方式
        /// </summary>
        protected override string GetDefaultSort()
        {
            // sheet_no is the alias from the SELECT list, so sorting uses the output column name.
            return "sheet_no asc";
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added only for keys that GetSqlString placed into the text, using the
            // same non-blank tests.
            List<SqlParameter> result = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that converts to null keeps the early fallback bound below,
                // which leaves the lower limit effectively open.
                DateTime? beginDate = (conditions["beginDate"].ToObject<DateTime?>());
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if ((beginDate).HasValue)
                {
                    begin = (DateTime)beginDate;
                }
                result.Add(new SqlParameter("@beginDate", begin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = (conditions["endDate"].ToObject<DateTime?>());
                // A null conversion keeps this far-future default. An end day before today becomes
                // that day at 23:59:59, midnight plus 23h 59m 59s. An end day of today or later is
                // replaced by time when time is supplied.
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if ((endDate).HasValue)
                {
                    // When resourceFrom is "news", the end of the chosen day is always used and
                    // time is ignored. A missing or blank resourceFrom follows the same rule as a
                    // non-"news" value.
                    if (conditions.ContainsKey("resourceFrom") && !string.IsNullOrEmpty(conditions["resourceFrom"].ToObject<string>().Trim()))
                    {
                        if (conditions["resourceFrom"].ToObject<string>().Trim() != "news")
                        {
                            if ((DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0) && time.HasValue)
                            {
                                end = (DateTime)time;
                            }
                            else
                            {
                                end = ((((DateTime)endDate).AddHours(23)).AddMinutes(59)).AddSeconds(59);
                            }
                        }
                        else
                        {
                            end = ((((DateTime)endDate).AddHours(23)).AddMinutes(59)).AddSeconds(59);
                        }
                    }
                    else
                    {
                        if ((DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0) && time.HasValue)
                        {
                            end = (DateTime)time;
                        }
                        else
                        {
                            end = ((((DateTime)endDate).AddHours(23)).AddMinutes(59)).AddSeconds(59);
                        }
                    }
                }
                result.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Trimmed input plus "%" gives a prefix pattern: "S01" becomes "S01%".
                result.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
            result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
        return result;
        }

        /// <summary>
        /// 获取采购查询权限
        /// </summary>
        public virtual bool HasPoGrant(string operId, string tradeType)
        {
            return GrantSrv.GetOperationRight("2201", operId, tradeType) == null ? true : false;
        }
    }
}
