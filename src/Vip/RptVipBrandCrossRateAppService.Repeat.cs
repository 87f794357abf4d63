/*
 * Prepares the brand cross-rate report as a stored-procedure call. GetSPParams turns request
 * conditions into the seven named arguments that GetSPSqlString passes to pr_brand_cross_report.
 * GetSqlString then selects fixed columns from the global temporary table ##RptVipBrandCrossRate,
 * which nothing here creates, so the table must exist when that select runs. Missing dates fall
 * back to very wide bounds, and missing brand options are passed as database null.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
	public class RptVipBrandCrossRateAppService:BaseReportAppService<RptVipBrandCrossRateDTO>
	{
		private IOperGrantService _operGrant;
        private ISysSettingService _sysSet;

		public RptVipBrandCrossRateAppService()
		{
			_operGrant= new OperGrantService();
            _sysSet = new SysSettingService();
		}        
		protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
		{
			List<SqlParameter> param = new List<SqlParameter>();
			// These defaults apply when a date condition is missing or blank, so that side of the
			// range stays effectively open.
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
						// Adding 23:59:59 gives the end day's last second only when the incoming
						// value is at midnight. When time is null, this branch runs even for an
						// end date of today.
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
				// flag is passed as text. A missing key becomes DBNull rather than a default
				// length.
				param.Add(new SqlParameter("@brand_len", conditions["flag"].ToObject<string>()));
			}        
			else param.Add(new SqlParameter("@brand_len", DBNull.Value));
			if (conditions.ContainsKey("brandNo"))
			{
				// Brand codes are trimmed and get a trailing %, so B1 becomes B1%. A key that is
				// present with an empty value becomes just %.
				param.Add(new SqlParameter("@item_brandno", conditions["brandNo"].ToObject<string>().Trim()+"%"));
			}        
			else param.Add(new SqlParameter("@item_brandno", DBNull.Value));
			if (conditions.ContainsKey("brandNo1"))
			{
				param.Add(new SqlParameter("@match_brand1", conditions["brandNo1"].ToObject<string>().Trim()+"%"));
			}        
			else param.Add(new SqlParameter("@match_brand1", DBNull.Value));
			if (conditions.ContainsKey("brandNo2"))
			{
				param.Add(new SqlParameter("@match_brand2", conditions["brandNo2"].ToObject<string>().Trim()+"%"));
			}        
			else param.Add(new SqlParameter("@match_brand2", DBNull.Value));
			if (conditions.ContainsKey("brandNo3"))
			{
				param.Add(new SqlParameter("@match_brand3", conditions["brandNo3"].ToObject<string>().Trim()+"%"));
			}
			else param.Add(new SqlParameter("@match_brand3", DBNull.Value));
			return param;
		}
		
		protected override string GetSPSqlString()
		{
			// SqlParameter values bind by name, so the order of the list from GetSPParams does not
			// matter, but every name used here must be in that list.
			return "exec pr_brand_cross_report @from=@from, @to=@to, @item_brandno=@item_brandno, @brand_len=@brand_len, @match_brand1=@match_brand1, @match_brand2=@match_brand2, @match_brand3=@match_brand3;";
		}
		
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// These column names must match the temporary table's columns and the DTO's property
			// names.
			return @"select 
                        cond_id,
		                item_brandno,
		                item_brandname,
		                vip_salenum,
		                vip_flownum,
		                cust_price,
		                cust_amount,
		                brand_salenum,
		                avg_salenum,
		                match_brandnum1,
		                brandnum1_tax,
		                match_brandnum2,
		                brandnum2_tax,
		                match_brandnum3,
		                brandnum3_tax
	                from ##RptVipBrandCrossRate";
		}
		
		protected override string GetSumSqlString()
		{
			// An empty string means this report has no totals expression.
			return string.Empty;
		}

		protected override string GetDefaultSort()
		{
			return "cond_id";
		}
	}
}
