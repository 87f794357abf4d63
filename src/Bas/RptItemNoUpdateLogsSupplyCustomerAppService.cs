/*
 * Builds the same change-log report for supplier/customer number changes. It selects flow rows of
 * type '2' joined to t_bd_supcust_info and returns the supplier name in the item_name column, so
 * RptItemNoUpdateLogsItemDTO is reused unchanged. GetSqlString and GetParams read the same
 * conditions and must stay in step on @item_no.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas
{
    //报表
    public class RptItemNoUpdateLogsSupplyCustomerAppService : BaseReportAppService<RptItemNoUpdateLogsItemDTO>
    {
        /// <summary>
        /// The left join on supcust_no keeps rows with no matching supplier/customer; their name
        /// falls back to the flow row's item_name.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder baseSql = new StringBuilder();
            baseSql.Append(@"  SELECT t_bd_item_update_flow.old_itemno,
                          t_bd_item_update_flow.new_itemno,
                          isnull( t_bd_supcust_info.sup_name,t_bd_item_update_flow.item_name ) as item_name,
                          t_bd_item_update_flow.oper_date,
                          t_bd_item_update_flow.oper_id,
                          dbo.fn_get_oper_name(t_bd_item_update_flow.oper_id) as oper_name,
                          (case t_bd_item_update_flow.flag when '2' then '修改' else '' end) as flag,
                          t_bd_item_update_flow.memo
                          FROM t_bd_item_update_flow left outer join t_bd_supcust_info on t_bd_item_update_flow.new_itemno =t_bd_supcust_info.supcust_no
                          WHERE (t_bd_item_update_flow.type='2') {0} ");

            //拼接where条件
            StringBuilder whereSql = new StringBuilder();
            // This mirrors the item_no test in GetParams, so @item_no appears in the SQL only when
            // it is also supplied as a parameter.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND (t_bd_item_update_flow.old_itemno like @item_no or t_bd_item_update_flow.new_itemno like @item_no) ");
            }
            // Always present. oper_date is reduced to its date text, which compares as midnight
            // against the datetime parameters.
            whereSql.Append(" AND (CONVERT(VARCHAR(10),t_bd_item_update_flow.oper_date,20) between @oper_date_start and @oper_date_end)   ");

            var whereStr = whereSql.Length > 0 ? whereSql.ToString() : "";
            // Inserts the AND clauses at the {0} placeholder in baseSql.
            var sql = string.Format(baseSql.ToString(), whereStr);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Returns an empty string, so this report has no summary query.
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "old_itemno";//按原商品编号升序排序
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            // These wide defaults stand in when beginDate or endDate is missing, empty or gives no
            // value.
            var startDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate.HasValue)
                    startDate = beginDate.Value;

            }
            param.Add(new SqlParameter("@oper_date_start", startDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? qendDate = conditions["endDate"].ToObject<DateTime?>();
                if (qendDate.HasValue)
                {
                    var date = qendDate.Value;
                    var nowDate = DateTime.Now;
                    // With an end of today or later and a caller time, the range stops at that
                    // time. Otherwise it stops at 23:59:59 of the chosen day, so rows from that
                    // day still fall within BETWEEN.
                    if (DateTime.Compare(date, nowDate.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = qendDate.Value;
                        endDate = endDate.AddHours(23);
                        endDate = endDate.AddMinutes(59);
                        endDate = endDate.AddSeconds(59);
                    }
                }
            }
            param.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The % wrapping makes the LIKE a contains-match on either the old or the new
                // number.
                param.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }


            return param;
        }
    }   
}
