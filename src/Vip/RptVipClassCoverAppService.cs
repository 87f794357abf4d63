/*
 * Runs the class coverage report through pr_vip_salecls_cover and reads its rows from the global
 * temporary table ##RptVipClassCover. GetSPParams builds the time range with the same rules as the
 * brand cross-rate report, passes flag as @cls_len and turns span from a percentage into a
 * fraction. Options that are not set go as DBNull. The totals row sums only vip_num.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Vip;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class RptVipClassCoverAppService:BaseReportAppService<RptVipClassCoverDTO>
	{
		protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
		{
			List<SqlParameter> param = new List<SqlParameter>();
			DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
			DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				DateTime? sbeginDate = conditions["beginDate"].ToObject<DateTime?>();
				
				if (sbeginDate.HasValue) beginDate = sbeginDate.Value;
				
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				DateTime? sendDate = conditions["endDate"].ToObject<DateTime?>();
				
				if (sendDate.HasValue)
				{
					if (DateTime.Compare(sendDate.Value,DateTime.Now.Date)>=0 && time.HasValue)//如果结束日期等于当前日期或者大于当前日期并且传过来的时间不为空 则赋值时间类型参数为该时间
					{
						endDate = time.Value;
					}
					else  //如果结束日期小于当前日期 则赋初始值时间参数，时分秒为23:59:59
					{
						// Adding 23:59:59 marks the end day's last second only when the value
						// arrives at midnight.
						DateTime itime = sendDate.Value;
						itime = itime.AddHours(23);
						itime = itime.AddMinutes(59);
						endDate = itime.AddSeconds(59);
					}
				}
				
				
				
			}
			
			param.Add(new SqlParameter("@from", beginDate));
			param.Add(new SqlParameter("@to", endDate));
			
			
			if (conditions.ContainsKey("flag"))
			{
				param.Add(new SqlParameter("@cls_len", conditions["flag"].ToObject<string>()));
			}
			else
			{
				param.Add(new SqlParameter("@cls_len", DBNull.Value));
			}
			if (conditions.ContainsKey("span"))
			{
				// span arrives in percent, so 80 becomes 0.8. A span that is present but not
				// numeric fails in ToObject<decimal>.
				param.Add(new SqlParameter("@cumulat_percent", conditions["span"].ToObject<decimal>()/100));
			}
			else
			{
				param.Add(new SqlParameter("@cumulat_percent", DBNull.Value));
			}
			return param;
		}
		
		protected override string GetSPSqlString()
		{
			// All four arguments bind by name and match the four parameters GetSPParams always
			// adds.
			return "exec pr_vip_salecls_cover @from=@from, @to=@to, @cumulat_percent= @cumulat_percent, @cls_len=@cls_len;";
		}
		
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			return @"select 
                        cond_id,
		                cls_num,
		                vip_num,
		                vip_percent,
		                percent_total
                    from ##RptVipClassCover";
		}
		
		protected override string GetSumSqlString()
		{
			// Only vip_num is totalled; the percentage columns are not summed.
			return "sum(vip_num) as vip_num";
		}
		
		protected override string GetDefaultSort()
		{
			return "cond_id";
		}
	}
}
