/*
 * Collects optional filter values from the query dictionary and falls back to fixed defaults when
 * a key is missing. It combines them with the caller's operator id, the current branch number and
 * today's date into typed SQL parameters for the import query.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 要货单应用服务类
    /// </summary>
    public partial class SOAppService
    {
        protected override List<SqlParameter> GetImportParams(Dictionary<string, Object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // A missing key gives the default: an empty branch number here, trade type "0" and
            // branch header "0000" below.
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"].TryStr() : "0";
            // bool.Parse throws a FormatException unless the stored text reads "true" or "false"
            // in any letter case, so having the key is not enough.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(dicQueryParams["IsBranchLeague"].TryStr("false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? dicQueryParams["BranchHeader"].TryStr() : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(dicQueryParams["IsAreaLogin"].TryStr("false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? dicQueryParams["CurrentAreaNo"].TryStr() : "";

            // Each VarChar size limits the string that is sent, so a trade type of "12" goes out
            // as "1". The date uses the server's local day, and "yyyy-MM-dd" fills exactly 10
            // characters.
            return new List<SqlParameter>()
            {
                new SqlParameter("@p_tradeType",SqlDbType.VarChar,1){Value= tradeType},
                new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar, 8){Value=currentBranchNo},
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4){Value=branchHeader},
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8){Value=branchNo},
                new SqlParameter("@p_date", SqlDbType.VarChar, 10){Value = DateTime.Today.ToString("yyyy-MM-dd")},
                new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4){Value = currentOperId},
            };
        }
    }
}
