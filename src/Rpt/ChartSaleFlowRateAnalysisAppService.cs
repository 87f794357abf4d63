/*
 * Builds a one-row query that totals pay_amount in t_rm_payflow for sell_way 'A', split by card
 * data. The column named vipsale sums rows where card_id or card_no is null, and novipsale sums
 * rows where both are present. The conditions and the operator or branch arguments never change
 * this text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class ChartSaleFlowRateAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryIntDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            StringBuilder sqlSb = new StringBuilder();
            sqlSb.Append(@"select (select SUM(pay_amount) from t_rm_payflow where (card_id is null or card_no is null) and sell_way ='A') as vipsale,
						(select SUM(pay_amount) from t_rm_payflow where (card_id is not null and card_no is not null) and sell_way ='A') as novipsale ");
            StringBuilder whereSb = new StringBuilder();

            // The SQL holds no format placeholders and whereSb stays empty, so Format returns the
            // query text unchanged.
            string retVal = string.Format(sqlSb.ToString(), whereSb, currentBranchNo);
            return retVal;
        }
    }
}
