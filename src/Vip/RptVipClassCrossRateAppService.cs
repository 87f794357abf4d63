/*
 * Builds a report that crosses VIP sales by product class. GetSPParams turns the request's
 * conditions into the seven parameters named by the procedure call in GetSPSqlString. Each
 * parameter gets either a value or DBNull. GetSqlString then reads the result columns from the
 * global temporary table ##RptVipClassCrossRate, sorted by cond_id by default, and it returns rows
 * only if that table holds data when the select runs. The selected columns map by name onto
 * RptVipClassCrossRateDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipClassCrossRateAppService : BaseReportAppService<RptVipClassCrossRateDTO>
    {
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;

        public RptVipClassCrossRateAppService() : base()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
        }

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, Boolean isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> myParams = new List<SqlParameter>();
            // 开始日期、结束日期
            DateTime dateFrom = new DateTime(1900, 1, 1, 0, 0, 0);
            // These defaults leave the range open-ended: with no usable dates it runs from the
            // start of 1900 to the start of year 9999.
            DateTime dateTo = new DateTime(9999, 1, 1, 0, 0, 0);
            // IsNullOrWhiteSpace on the string form lets a blank or JSON-null value keep the
            // default instead of reaching the DateTime conversion.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                    dateFrom = (DateTime)beginDate;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    // An end date of today or later is capped at the request's time when one is
                    // passed, so the range stops at that moment. An earlier end date, or any end
                    // date when time is null, is stretched to 23:59:59 of that day so the whole
                    // day is included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        dateTo = (DateTime)time;
                    }
                    else
                    {
                        dateTo = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            myParams.Add(new SqlParameter("@from", dateFrom));
            myParams.Add(new SqlParameter("@to", dateTo));
            if (conditions.ContainsKey("flag"))
            {
                // The flag value is passed through as given, untrimmed.
                myParams.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                myParams.Add(new SqlParameter("@cls_len", DBNull.Value));
            }
            if (conditions.ContainsKey("clsNo"))
            {
                // Class numbers are trimmed and given a trailing % for a LIKE prefix match, so "
                // 01 " becomes "01%" and an empty value becomes "%", which matches everything. The
                // three match classes below follow the same rule.
                myParams.Add(new SqlParameter("@item_clsno", conditions["clsNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                myParams.Add(new SqlParameter("@item_clsno", DBNull.Value));
            }
            if (conditions.ContainsKey("clsNo1"))
            {
                myParams.Add(new SqlParameter("@match_cls1", conditions["clsNo1"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                myParams.Add(new SqlParameter("@match_cls1", DBNull.Value));
            }
            if (conditions.ContainsKey("clsNo2"))
            {
                myParams.Add(new SqlParameter("@match_cls2", conditions["clsNo2"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                myParams.Add(new SqlParameter("@match_cls2", DBNull.Value));
            }
            if (conditions.ContainsKey("clsNo3"))
            {
                myParams.Add(new SqlParameter("@match_cls3", conditions["clsNo3"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                myParams.Add(new SqlParameter("@match_cls3", DBNull.Value));
            }
            return myParams;
        }

        #region report

        protected override string GetSPSqlString()
        {
            // The named-argument form binds each procedure argument to the same-named parameter
            // from GetSPParams, so renaming one side without the other breaks the call.
            return "exec pr_brand_cls_cross_report @from=@from, @to=@to, @item_clsno=@item_clsno, @cls_len=@cls_len, @match_cls1=@match_cls1, @match_cls2=@match_cls2, @match_cls3=@match_cls3;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, Boolean isAreaLogin, string currentAreaNo)
        {
            // Each column name here must match a property of RptVipClassCrossRateDTO.
            return @"select 
                        cond_id,
		                item_clsno,
		                item_clsname,
		                vip_salenum,
		                vip_flownum,
		                cust_price,
		                cust_amount,
		                cls_salenum,
		                avg_salenum,
		                match_clsnum1,
		                clsnum1_tax,
		                match_clsnum2,
		                clsnum2_tax,
		                match_clsnum3,
		                clsnum3_tax
	                from ##RptVipClassCrossRate";
        }

        protected override string GetSumSqlString()
        {
            // Returns no aggregate expressions, where the statistics report lists sum(...)
            // columns.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }

        #endregion
    }

    /// <summary>
    /// Properties carry the column names of the select above. The numeric ones are non-nullable
    /// decimals, so they hold 0 rather than null when unset.
    /// </summary>
    public class RptVipClassCrossRateDTO : BaseReportDTO
    {
        public int cond_id { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public decimal vip_salenum { get; set; }
        public decimal vip_flownum { get; set; }
        public decimal cust_price { get; set; }
        public decimal cust_amount { get; set; }
        public decimal cls_salenum { get; set; }
        public decimal avg_salenum { get; set; }
        public decimal match_clsnum1 { get; set; }
        public decimal clsnum1_tax { get; set; }
        public decimal match_clsnum2 { get; set; }
        public decimal clsnum2_tax { get; set; }
        public decimal match_clsnum3 { get; set; }
        public decimal clsnum3_tax { get; set; }
    }
}
