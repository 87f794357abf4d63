/*
 * Produces a salesman purchase-frequency report from a stored procedure. GetSPSqlString executes
 * pr_vip_gmoperid_freq with date and salesman parameters from GetSPParams. GetSqlString then reads
 * the salesman rows from the global temporary table ##RptVipPurchaseFrequency. Unlike the branch
 * reports, the SQL here takes no permission or filter fragment.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 总部销售员购买频次统计
    /// </summary>
    public class RptVipPurchaseFrequencyFSaleManSumAppService : BaseReportAppService<RptVipPurchaseFrequencyFSaleManSumDTO>
    {
        protected override string GetSPSqlString()
        {
            return @"exec pr_vip_gmoperid_freq @beginDate=@beginDate,@endDate=@endDate,@sale_id=@sale_id;";
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This selects a fixed column list from the global temporary table. Any column added
            // to the DTO must also exist in that table.
            return @"select 
                        sale_id,sale_name,
                        num_freq,num_card_g,num_card_d,
                        num_branch_freq,num_branch_g,num_branch_d
                    from ##RptVipPurchaseFrequency";
        }
        /// <summary>
        /// An empty string means no totals expressions are given for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }
        /// <summary>
        /// The operator and branch arguments are not used here, so the procedure sees only dates
        /// and the salesman prefix.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that converts to null keeps the earliest fallback value.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date != null)
                    val = (DateTime)date;
                paraList.Add(new SqlParameter("@beginDate", val));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime val = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date != null)
                {
                    DateTime today = DateTime.Now;
                    // For today or later, with time given, the end bound is time. Otherwise it is
                    // the end date at 23:59:59.
                    if (DateTime.Compare((DateTime)date, today.Date) >= 0 && time != null)
                    {
                        val = (DateTime)time;
                    }
                    else
                    {
                        val = ((DateTime)date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", val));
            }
            // Unlike the date checks, this adds @sale_id whenever the key is present, so a blank
            // sale_man becomes just "%".
            if (conditions.ContainsKey("sale_man"))
            {
                paraList.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return paraList;
        }
        /// <summary>
        /// Salesmen with the highest average purchases per card come first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "num_freq desc";
        }
    }
    /// <summary>
    /// 总部销售员购买频次统计的DTO
    /// </summary>
    public class RptVipPurchaseFrequencyFSaleManSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 终端销售员工
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 终端销售员工
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 频次
        /// </summary>
        public decimal? num_freq { get; set; }
        /// <summary>
        /// 大于等于频次的会员数
        /// </summary>
        public int num_card_g { get; set; }
        /// <summary>
        /// 小于频次的会员数
        /// </summary>
        public int num_card_d { get; set; }

        /// <summary>
        /// 范围内平均频次
        /// </summary>
        public decimal? num_branch_freq { get; set; }
        /// <summary>
        /// 范围内大于等于频次的会员数
        /// </summary>
        public int num_branch_g { get; set; }
        /// <summary>
        /// 范围内小于频次的会员数
        /// </summary>
        public int num_branch_d { get; set; }
    }
}
