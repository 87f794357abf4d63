/*
 * Prepares the VIP class cross-buy report as a stored-procedure call plus a plain select.
 * GetSPParams turns the request's date range and optional class length, class prefix and branch
 * prefix into five parameters. GetSPSqlString passes these by name to
 * pr_brandcls_gmst_cross_report. GetSqlString reads a fixed column list from the global temporary
 * table ##RptVipClassCrossBuyAnalysis, sorted by branch_no by default, and no sum columns are
 * defined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipClassCrossBuyAnalysisAppService : BaseReportAppService<RptVipClassCrossBuyAnalysisDTO>
    {
        private IOperGrantService _operGrant = null;
        private ISysSettingService _sysSet = null;

        public RptVipClassCrossBuyAnalysisAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
        }


        /// <summary>
        /// Always returns all five named parameters, so the exec text never references a missing
        /// one. Blank or absent dates leave the fixed wide bounds in place.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bDate = conditions["beginDate"].ToObject<DateTime?>();
                dtBegin = bDate != null ? Convert.ToDateTime(bDate) : dtBegin;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //时间处理
                DateTime? eDate = conditions["endDate"].ToObject<DateTime?>();
                if (eDate != null)
                {
                    // An end date of today or later is replaced by the caller's time when given.
                    // Otherwise the day is extended to 23:59:59; for example, an end date at
                    // 00:00:00 becomes 23:59:59 that day.
                    if (DateTime.Compare(Convert.ToDateTime(eDate), DateTime.Now.Date) >= 0 && time != null)
                    {
                        dtEnd = (DateTime)time;
                    }
                    else
                    {
                        var temp = Convert.ToDateTime(eDate);
                        temp = temp.AddHours(23);
                        temp = temp.AddMinutes(59);
                        dtEnd = temp.AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter { ParameterName = "@from", Value = dtBegin });
            paramList.Add(new SqlParameter { ParameterName = "@to", Value = dtEnd });
            // cls_len, item_clsno and branch_no are passed as NULL when their keys are absent.
            if (conditions.ContainsKey("flag"))
            {
                // flag is passed as is, without the trimming applied to clsNo and branchNo.
                paramList.Add(new SqlParameter { ParameterName = "@cls_len", Value = conditions["flag"].ToObject<string>() });
            }
            else
            {
                paramList.Add(new SqlParameter { ParameterName = "@cls_len", Value = DBNull.Value });
            }
            if (conditions.ContainsKey("clsNo"))
            {
                // Only key presence is tested here, unlike the date keys, so a present but blank
                // clsNo or branchNo becomes just "%".
                paramList.Add(new SqlParameter { ParameterName = "@item_clsno", Value = conditions["clsNo"].ToObject<string>().Trim() + "%" });
            }
            else
            {
                paramList.Add(new SqlParameter { ParameterName = "@item_clsno", Value = DBNull.Value });
            }
            if (conditions.ContainsKey("branchNo"))
            {
                paramList.Add(new SqlParameter { ParameterName = "@branch_no", Value = conditions["branchNo"].ToObject<string>().Trim() + "%" });
            }
            else
            {
                paramList.Add(new SqlParameter { ParameterName = "@branch_no", Value = DBNull.Value });
            }
            return paramList;
        }

        protected override string GetSPSqlString()
        {
            // The parameters are bound by name, so their order in the list does not matter.
            return @"exec pr_brandcls_gmst_cross_report @from=@from, @to=@to, @branch_no=@branch_no, @item_clsno=@item_clsno, @cls_len=@cls_len;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Reads a ## global temporary table, which SQL Server shares across connections and
            // drops once the creating connection closes and no other use remains. None of the
            // method's arguments affect this text.
            return @"select 
                        cond_id, branch_no, branch_name, item_clsno, item_clsname, top_main_num,
		                top_1, top_2, top_3, top_4, top_5,
		                top1_percent,top2_percent,top3_percent,top4_percent,top5_percent,
		                top1_item_clsno, top2_item_clsno, top3_item_clsno, top4_item_clsno, top5_item_clsno,
		                top1_item_clsname, top2_item_clsname, top3_item_clsname, top4_item_clsname, top5_item_clsname
	                from ##RptVipClassCrossBuyAnalysis";
        }
        protected override string GetSumSqlString()
        {
            // This report defines no aggregate columns.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
