/*
 * Builds the query and parameters for a report of item-number change records. GetSqlString
 * produces SQL whose {0} placeholder is filled with filter clauses, and GetParams builds the
 * matching SqlParameters from the same conditions dictionary. Result rows map onto
 * RptItemNoUpdateLogsItemDTO. The two methods must agree on which parameters exist, because the
 * SQL text names @item_no only when GetParams also adds it.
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
    public class RptItemNoUpdateLogsItemAppService : BaseReportAppService<RptItemNoUpdateLogsItemDTO>
    {
        /// <summary>
        /// Selects flow rows of type '1', left-joined to the item table on the new number. A row
        /// whose new number has no item still appears and takes its name from the flow row itself.
        /// Flag '2' is shown as 修改 and any other flag as blank.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, 
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             StringBuilder baseSql = new StringBuilder();            
            baseSql.Append(@"  SELECT t_bd_item_update_flow.old_itemno,
                          t_bd_item_update_flow.new_itemno,
                          isnull( t_bd_item_info.item_name,t_bd_item_update_flow.item_name ) as item_name,
                          t_bd_item_update_flow.oper_date,
                          t_bd_item_update_flow.oper_id,
                          dbo.fn_get_oper_name(t_bd_item_update_flow.oper_id) as oper_name,
                          (case t_bd_item_update_flow.flag when '2' then '修改' else '' end) as flag,
                          t_bd_item_update_flow.memo
                          FROM t_bd_item_update_flow left outer join t_bd_item_info on t_bd_item_update_flow.new_itemno =t_bd_item_info.item_no
                          WHERE (t_bd_item_update_flow.type='1') {0} ");           
           
            //拼接where条件
            StringBuilder whereSql = new StringBuilder();
            // This is the same test GetParams uses. If the two drift apart, the SQL would name
            // @item_no with no value supplied, or a parameter would go unused.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {                
                whereSql.Append(" AND (t_bd_item_update_flow.old_itemno like @item_no or t_bd_item_update_flow.new_itemno like @item_no) ");                
            }
            // The date filter is always added. CONVERT style 20 cuts oper_date to its yyyy-mm-dd
            // text, which SQL Server turns back into a midnight datetime when comparing it with
            // the datetime parameters. Time of day is therefore ignored on the row side.
            whereSql.Append(" AND (CONVERT(VARCHAR(10),t_bd_item_update_flow.oper_date,20) between @oper_date_start and @oper_date_end)   ");

            var whereStr = whereSql.Length > 0 ? whereSql.ToString() : "";
            // The {0} in baseSql receives the AND clauses collected above.
            var sql = string.Format(baseSql.ToString(), whereStr);

            return sql;
        }

        protected override string GetSumSqlString()
        {
            // Returns an empty string, so no summary query is defined for this report.
            return "";
        }

        protected override string GetDefaultSort()
        {
            return "old_itemno";//按原商品编号升序排序
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();

            // These extreme defaults leave the range effectively open when beginDate or endDate is
            // absent, empty or yields no value.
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
                    // An end date of today or later is replaced by the caller's time when one is
                    // passed. Otherwise the end moves to 23:59:59 of that day so the whole day
                    // falls inside BETWEEN. For example, a past end day D becomes D 23:59:59, and
                    // a row from D compares as D 00:00 and passes.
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
                // The value is wrapped in % so LIKE matches it anywhere in the old or new number;
                // for example, 123 becomes %123%.
                param.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%")); 
            }          


            return param;
        }
    }

    /// <summary>
    /// Row shape shared by the item and supplier/customer change reports; the property names match
    /// the SELECT aliases.
    /// </summary>
    public class RptItemNoUpdateLogsItemDTO : BaseReportDTO
    {
        public string old_itemno { get; set; }
        public string new_itemno { get; set; }
        /// <summary>
        /// Holds the joined name, or the name stored on the flow row when the join finds nothing.
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        public string oper_id { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_name { get; set; }

       
        /// <summary>
        /// Holds 修改 for flag '2' rows and an empty string otherwise, as mapped in the SQL.
        /// </summary>
        public string flag { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
     
    }
}
