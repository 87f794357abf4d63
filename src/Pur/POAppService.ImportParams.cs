/*
 * Builds the named SQL parameters of the purchase order import query from the request's query
 * dictionary and the current operator and branch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订货单
    /// </summary>
    public partial class POAppService
    {
        /// <summary>
        /// 导入 数据获取条件: the values the SQL of GetImportString declares (@p_branch_no, @p_date,
        /// @p_oper_id, @p_tradeType, @p_branchHeader, @p_currentBranchNo), from the query parameters.
        /// </summary>
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // A missing key falls back to a default: no branchNo gives an empty string, no
            // TradeType gives "0", no BranchHeader gives "0000"; a present key goes through
            // SIConverter.TryStr.
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            // Every parameter is VarChar with a fixed size, so a longer value is cut to that size
            // when sent; @p_date is the server's current date as yyyy-MM-dd, exactly ten
            // characters for its size of 10.
            return new List<SqlParameter>
            {
                new SqlParameter("@p_tradeType", SqlDbType.VarChar, 1) { Value = tradeType },
                new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar, 8) { Value = currentBranchNo },
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4) { Value = branchHeader },
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value = branchNo },
                new SqlParameter("@p_date", SqlDbType.VarChar, 10) { Value = DateTime.Today.ToString("yyyy-MM-dd") },
                new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4) { Value = currentOperId }
            };
        }
    }
}
