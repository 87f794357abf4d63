/*
 * Supplies the SQL for the home page chart that compares payment methods by how many payment
 * records each had today. Only GetSqlString is overridden here. Running the query and shaping its
 * rows into BaseChartWithNotCategoryIntDTO are left to the base chart service.
 */
using EVMETOR.ISHOP4.BLL;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 首页->报表展示->支付方式对比
    /// </summary>
    public class ChartPayWayRateAnalysisAppService : EVMETOR.ESHOP5.Application.Core.BaseChartAppService<BaseChartWithNotCategoryIntDTO>
    {
        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员ID</param>
        /// <param name="currentBranchNo">当前分店编号</param>
        /// <param name="currentBranchTradeType">当前门店的交易模式</param>
        /// <param name="isAreaLogin">是否区域登录模式</param>
        /// <param name="currentAreaNo">区域编码</param>
        /// <returns>返回Sql语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //声明
            StringBuilder sb = new StringBuilder();

            #region SQL
            // Counts today's t_rm_payflow rows with sell_way 'A', joined to t_bd_payment_info on
            // pay_way. It keeps payment types whose acc_flag is not 1 or is null and whose
            // pay_flag is 0, then groups by pay_name with the most used first. Because the WHERE
            // clause tests b.pay_flag, payment rows with no match in t_bd_payment_info fall out
            // despite the left join.
            sb.Append(@"select b.pay_name,COUNT(*) as pay_count from t_rm_payflow a left join t_bd_payment_info b on a.pay_way=b.pay_way
						where sell_way='A' AND (b.acc_flag!=1 or b.acc_flag is null) and b.pay_flag=0 and CONVERT(date,a.oper_date)=CONVERT(date,GETDATE()) group by b.pay_name
						order by pay_count desc");
            #endregion

            //处理查询条件
            StringBuilder sbFilter = new StringBuilder();

            //格式化SQL
            string sql = string.Format(sb.ToString(), sbFilter, currentBranchNo);

            // The text has no format placeholder, so neither the empty filter nor currentBranchNo
            // changes it.
            return sql;
        }
    }
}
