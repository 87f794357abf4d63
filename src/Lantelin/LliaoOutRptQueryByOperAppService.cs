/*
 * Produces the same per-sheet report as the 'RE' service, but over approved t_ms_sheet_master rows
 * whose trans_no is 'ME'. Branch and operator names are looked up, and quantity and sale value are
 * summed per sheet from t_ms_sheet_detail. GetSqlString drops up to three optional filters into
 * slots of a fixed select. GetParams adds exactly the parameters those filters name, under
 * identical key and non-blank checks, so the two methods have to change in step. The sum list and
 * default sort name columns by the select's aliases.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutRptQueryByOperAppService : BaseReportAppService<LliaoOutRptQueryByOperDTO>
    {

        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = "";
            StringBuilder sbSql = new StringBuilder();
            // The slots {0}, {1} and {2} take the branch, operator and approval fragments from
            // string.Format, and an unused slot becomes empty text. The correlated SUM subqueries
            // give NULL for sheet_qty and sheet_saleamt when a sheet has no rows in
            // t_ms_sheet_detail.
            sbSql.Append(@"
                       SELECT  RTRIM(t_ms_sheet_master.sheet_no) AS sheet_no ,
                    t_ms_sheet_master.branch_no ,
                    branch_name = ( SELECT TOP 1
                                            branch_name
                                    FROM    t_bd_branch_info
                                    WHERE   branch_no = t_ms_sheet_master.branch_no
                                  ) ,
                    t_ms_sheet_master.voucher_no ,
                    t_ms_sheet_master.oper_date ,
                    t_ms_sheet_master.work_date ,
                    sheet_qty = ( SELECT    SUM(real_qty)
                                  FROM      t_ms_sheet_detail
                                  WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                ) ,
                    t_ms_sheet_master.order_status ,
                    order_name = ( SELECT TOP 1
                                            oper_name
                                   FROM     t_sys_operator
                                   WHERE    oper_id = t_ms_sheet_master.order_man
                                 ) ,
                    t_ms_sheet_master.order_man ,
                    t_ms_sheet_master.sheet_amt ,
                    sheet_saleamt = ( SELECT    SUM(real_qty * sale_price)
                                      FROM      t_ms_sheet_detail
                                      WHERE     sheet_no = t_ms_sheet_master.sheet_no
                                    ) ,
                    t_ms_sheet_master.memo
            FROM    t_ms_sheet_master
            WHERE   t_ms_sheet_master.trans_no = 'ME'
                    AND approve_flag = '1'
                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate
                                                      AND     @endDate )
                     {0}
                   {1}
                    {2} ");
            sql = sbSql.ToString();

            //【根据条件】
            String sqlWhereBranch = "";
            String sqlWhereOper = "";
            String sqlWherebillstatus = "";
            // Each fragment is chosen only for a present key with a non-blank trimmed value;
            // whitespace-only input adds no filter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhereBranch = @"  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                // A NULL order_man compares as an empty string, and an empty string cannot match
                // the non-empty prefix pattern, so such sheets are excluded whenever an operator
                // is given.
                sqlWhereOper = @"  AND ISNULL(t_ms_sheet_master.order_man,'') LIKE  @operid";                
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                // Rows reaching this test already have approve_flag = '1' from the fixed WHERE, so
                // it can only keep or drop those rows.
                sqlWherebillstatus = @"  AND t_ms_sheet_master.approve_flag LIKE  @billstatus";                
            }

            // The format arguments are fixed fragments; the condition values travel separately as
            // SqlParameters.
            var data = string.Format(sql, sqlWhereBranch, sqlWhereOper, sqlWherebillstatus);
            return data;
        }

        protected override string GetSumSqlString()
        {
            // The summed names are column aliases of the select above and must stay in line with
            // it.
            return @"SUM(sheet_qty) AS sheet_qty,SUM(sheet_amt) AS sheet_amt,SUM(sheet_saleamt) AS sheet_saleamt
                    ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // These wide bounds are used when a date condition is missing, blank or converts to
            // null, leaving the date range open.
            var dateBegin = new DateTime(1900, 1, 1, 0, 0, 0);
            var dateEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            //时间参数
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue) dateBegin = date.Value;
            }
            // The begin value keeps its time of day, so a plain date starts at midnight.
            paras.Add(new SqlParameter("@beginDate", dateBegin));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    //[忽略结束时间]，后台可统一判断，消除外部对统一格式的依赖，如选择结束日期为今日，统一查询到时分秒数最大数值
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dateEnd = time.Value;//如果结束时间大于等于当天，返回系统当时时间，将对该条件失效
                    }
                    else
                    {
                        dateEnd = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new SqlParameter("@endDate", dateEnd));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes a prefix match: operator "10" matches "10", "101" and "1099".
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("operid") && !string.IsNullOrEmpty(conditions["operid"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@operid", conditions["operid"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("billstatus") && !string.IsNullOrEmpty(conditions["billstatus"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@billstatus", conditions["billstatus"].ToObject<string>().Trim() + "%"));
            }
            return paras;
        }

        protected override string GetDefaultSort()
        {
            // order_man is a select column, so by default rows are ordered by operator id.
            return "order_man";
        }
    }
}
