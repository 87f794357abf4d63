/*
 * Serves the amount-based ABC sales analysis by pairing a stored procedure call with a table read.
 * GetSPSqlString and GetSPParams run sp_RptABCSaleSummary with @RtpTyle '1' and the operator id.
 * GetSqlString and GetParams select from RptABCSaleSummary where rpttype is '1' and oper_id
 * matches, so both sides use the same report type and operator. The select also applies optional
 * brand and class prefix filters and the brand/class price-data restriction. GetSumSqlString and
 * GetDefaultSort supply the total columns and the row order.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 日期：2014-02-18
    /// 功能：金额销售分析应用服务实现
    /// 修改日期                修改人            修改内容
    /// 2014-08-18                              改为调用  存储过程 sp_RptABCSaleSummary 、 @RtpTyle    1:金额销售分析 ；2:毛利销售分析
    /// </summary>
    public class RptABCSaleSummaryAmtAppService : BaseReportAppService<RptABCSaleSummaryAmtDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,string currentBranchTradeType ,bool isAreaLogin, string currentAreaNo)
        {
            // The operator id is written into the SQL as a literal with single quotes doubled. A
            // null id becomes an empty string.
            StringBuilder sqlString = new StringBuilder(@"SELECT * from RptABCSaleSummary WHERE rpttype='1' and oper_id='" + (currentOperId ?? string.Empty).Replace("'", "''") + "' {0} ");
            StringBuilder sqlCondition = new StringBuilder();

            // These fragments must stay in step with GetParams, which adds @item_brand and
            // @item_clsno under exactly the same checks. Otherwise the SQL would name an unbound
            // parameter.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND item_brand like @item_brand  ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND item_clsno like @item_clsno ");
            }

            #region 品牌比价数据权限控制
            var brandAuthorizationLevel = default(Domain.Admin.Contract.DataRightType);
            string authorizationContent = null;
            var usePriceAu = UsePriceDataAuthorization();
            // CheckDataGrant runs even when price authorization is off. Its out values are used
            // only inside the branch below.
            var hasPriceAu = CheckDataGrant(currentOperId, out brandAuthorizationLevel, out authorizationContent);
            // With price authorization on, an operator without a grant gets " AND 1=2", so no rows
            // come back. Brand and class levels add an IN filter. Any other level adds nothing.
            // authorizationContent is pasted into IN(...) as is, so it must already be a SQL value
            // list.
            if (usePriceAu)
            {
                if (hasPriceAu)
                {
                    if (brandAuthorizationLevel == Domain.Admin.Contract.DataRightType.brand)
                    {
                        // When the system value brand_one_level_6bit (default "0") is "1", the
                        // whole brand code must be in the list. Otherwise the first two or the
                        // first one character is matched, so brand 'AB123' passes if the list
                        // holds 'AB' or 'A'.
                        var csTmp = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (csTmp == "1")
                            sqlCondition.AppendFormat(" AND (item_brand IN({0})) ", authorizationContent);
                        else
                            sqlCondition.AppendFormat(" AND (left(item_brand,2) IN({0}) OR  left(item_brand,1) IN({0})) ", authorizationContent);
                    }
                    else if (brandAuthorizationLevel == Domain.Admin.Contract.DataRightType.cls)
                    {
                        // Class numbers match on their first two or first one character in the
                        // same way.
                        sqlCondition.AppendFormat(" AND (left(item_clsno,2) IN({0}) OR left(item_clsno,1) IN({0})) ", authorizationContent);
                    }
                }
                else
                    sqlCondition.Append(" AND 1=2");
            }
            #endregion
            string sql = string.Format(sqlString.ToString(), sqlCondition);
            return sql;
        }

        protected override string GetSPSqlString()
        {
            // The procedure takes its arguments by position, so this order must match the order in
            // which GetSPParams adds them.
            return "exec sp_RptABCSaleSummary @branch_no,@beginDate,@endDate,@item_clsno,@item_brand,@sup_no,@branch_area,@DataGrantBranch,@RtpTyle,@oper_id";
        }

        protected override string GetSumSqlString()
        {
            // Totals cover quantity, amount and profit only. The rate columns are not summed.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        protected override string GetDefaultSort()
        {
            // Rows are grouped by ABC class first, then by amount from largest to smallest within
            // each class.
            return "abc_type asc,sale_amt desc ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % for a prefix LIKE, for example "01" becomes
                // "01%".
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return paramList;
        }

        /// <summary>
        /// Keys that are missing fall back to "%" for the prefix fields, a fixed early start date
        /// and the date of DateTime.MaxValue as the end. Values that are present are used
        /// untrimmed, so an empty value becomes plain "%".
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,string currentOperId,string currentBranchNo,bool isAreaLogin,string currentAreaNo)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            // The grant branch is always computed but is passed only when the condition below
            // holds.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            paramList.Add(new SqlParameter("@branch_no", conditions.Keys.Contains("branch_no") ? conditions["branch_no"].ToObject<string>() + "%" : "%"));
            paramList.Add(new SqlParameter("@beginDate", conditions.Keys.Contains("beginDate") ? conditions["beginDate"].ToObject<string>() : "1970-01-01"));
            paramList.Add(new SqlParameter("@endDate", !conditions.Keys.Contains("endDate") ? DateTime.MaxValue.ToString("yyyy-MM-dd") : conditions["endDate"].ToObject<string>()));
            paramList.Add(new SqlParameter("@item_clsno", conditions.Keys.Contains("item_clsno") ? conditions["item_clsno"].ToObject<string>() + "%" : "%"));
            paramList.Add(new SqlParameter("@item_brand", conditions.Keys.Contains("item_brand") ? conditions["item_brand"].ToObject<string>() + "%" : "%"));
            paramList.Add(new SqlParameter("@sup_no", conditions.Keys.Contains("supcust_no") ? conditions["supcust_no"].ToObject<string>() + "%" : "%"));
            paramList.Add(new SqlParameter("@branch_area", conditions.Keys.Contains("branch_area") ? conditions["branch_area"].ToObject<string>() + "%" : "%"));
            // Operator "1001" or branch "0000" sends an empty string instead of the grant branch
            // list.
            paramList.Add(new SqlParameter("@DataGrantBranch", (currentOperId != "1001" && currentBranchNo != "0000") ? grantBranch : ""));
            paramList.Add(new SqlParameter("@RtpTyle", "1"));
            paramList.Add(new SqlParameter("@oper_id", currentOperId));
            return paramList;
        }



    }
}
