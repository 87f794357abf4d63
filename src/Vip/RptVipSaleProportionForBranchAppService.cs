/*
 * Builds a per-branch report comparing each branch's total net sales with the share made by member
 * (card) sales, with optional branch and salesperson filters. GetParams turns the request
 * conditions into SQL parameters, and GetSqlString turns the same conditions into filter text for
 * the query. Both methods test the same keys in the same way, so each parameter the query text
 * names is also supplied. GetSumSqlString, GetDefaultSort and HandleExcelColumnStyleDic add the
 * totals columns, the default ordering and the Excel number format for the ratio column.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售额与门店销售额占比
    /// </summary>
    public class RptVipSaleProportionForBranchAppService : BaseReportAppService<RptVipSaleProportionForBranchDTO>
    {
        /// <summary>
        /// 获取SqlServer参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> spParams = new List<SqlParameter>();
            // Defaults span a very wide range, so when no date is given the BETWEEN filters in the
            // query leave every row in.
            DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
            // A condition counts only if its key is present and its value is not blank; a blank
            // string leaves the default in place.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrWhiteSpace(conditions["beginDate"].ToObject<string>()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDate != null)
                {
                    beginDateTime = beginDate.Value;
                }
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrWhiteSpace(conditions["endDate"].ToObject<string>()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate != null)
                {
                    //如果是当天则用time参数值，因为time参数是统一在开始前获取到的时间，可以保证取的时间值基本相同
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDateTime = time.Value;
                    }
                    else
                    {
                        //时间值取当天的23:59:59
                        endDate = endDate.Value;
                        // endDate is midnight of the chosen day, so adding 23h 59m 59s gives the
                        // last whole second of that day, which BETWEEN includes.
                        endDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            // Both bounds are always added because both halves of the query's union refer to @from
            // and @to.
            spParams.Add(new SqlParameter("@from", beginDateTime));
            spParams.Add(new SqlParameter("@to", endDateTime));

            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                // The trailing % makes LIKE a prefix match, so "0001" also matches sub-branch
                // codes that start with "0001".
                spParams.Add(new SqlParameter("@branch_no", conditions["branchNo"].ToObject<string>().Trim()+"%"));
            }
            // Same test as the saleId clause in GetSqlString, so @sale_id exists only when the
            // query text uses it.
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                spParams.Add(new SqlParameter("@sale_id", conditions["saleId"].ToObject<string>().Trim()+"%"));
            }
           
            return spParams;
        }

        /// <summary>
        /// 获取动态分页语句拼接
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner union gives, per raw branch_no, net sales in one row and card-holder sales
            // (card_id not empty) in another. sell_way 'C' adds 0, 'B' subtracts, and other values
            // add. Joining on left(branch_no,4) to four-character branches rolls sub-branch rows
            // into their parent. For example, 100 total and 40 member sales give vip_percent 0.4,
            // and zero sales give 0.0 instead of dividing by zero. {0} appears in both halves, so
            // both get the same filters.
            string line4Data1 = @"select 
	                            isnull(sum(b.sale_money),0) as sale_money,
	                            isnull(sum(b.vip_salemoney),0) as vip_salemoney,
                                case when isnull(sum(b.sale_money),0)=0 then 0.0 else isnull(sum(b.vip_salemoney),0)/isnull(sum(b.sale_money),0) end as vip_percent,
	                            a.branch_no,
	                            a.branch_name
                            from t_bd_branch_info a with(nolock)
                            inner join (
	                            select  sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as sale_money,
			                            0.00 as vip_salemoney, 
			                            branch_no
	                            FROM	t_rm_saleflow with(nolock)
	                            where	oper_date between @from and @to {0}
	                            group by branch_no
	                            union
	                            select 0.00 as sale_money ,
			                            sum(case sell_way when 'C' then 0 WHEN 'B' THEN -sale_money else sale_money end) as vip_salemoney,
			                            branch_no
	                            FROM	t_rm_saleflow with(nolock)
	                            where	oper_date between @from and @to and
			                            card_id <> '' {0}
	                            group by branch_no
                            ) b on a.branch_no = left(b.branch_no,4)
                            where len(a.branch_no)=4
                            group by a.branch_no,a.branch_name";
            //条件绑定
            StringBuilder conditionsSb = new StringBuilder();
            // These tests must match GetParams, or the query would name a parameter that was never
            // added.
            if (conditions.ContainsKey("branchNo") && !string.IsNullOrWhiteSpace(conditions["branchNo"].ToObject<string>()))
            {
                conditionsSb.Append(" and branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("saleId") && !string.IsNullOrWhiteSpace(conditions["saleId"].ToObject<string>()))
            {
                conditionsSb.Append(" and sale_man like @sale_id ");
            }
            // string.Format fills both {0} placeholders with the same filter text; with no filters
            // it inserts an empty string.
            return string.Format(line4Data1, conditionsSb.ToString());
        }

        /// <summary>
        /// 合计
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The total ratio is worked out again from the summed columns, not by adding the
            // per-branch ratios: 40/100 and 10/100 give 50/200 = 0.25, not 0.5.
            return @"sum(sale_money) as sale_money,
                    sum(vip_salemoney) as vip_salemoney,
                    case when isnull(sum(sale_money),0)=0 then 0.0 else isnull(sum(vip_salemoney),0)/isnull(sum(sale_money),0) end as vip_percent";
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 设置导出excel单元格样式
        /// </summary>
        /// <param name="dic"></param>
        protected override void HandleExcelColumnStyleDic(Dictionary<string, string> dic)
        {
            // Shows the stored fraction as a percentage in the export, so 0.4 appears as 40.00%.
            dic.Add("vip_percent", "0.00%");
        }
    }
}
