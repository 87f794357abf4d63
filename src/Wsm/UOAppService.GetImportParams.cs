/*
 * Builds the SQL parameter list for an import query by reading optional keys from the caller's
 * query dictionary, using a default when a key is absent, and adding the current operator and
 * branch passed into this base-class override.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService

    {
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // Each lookup checks ContainsKey first, so a missing key yields its default rather
            // than a KeyNotFoundException; for example, no TradeType gives "0" and no BranchHeader
            // gives "0000".
            string branch_no = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            string p_tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse accepts only true or false, in any case, so other text under this key
            // throws a FormatException.
            bool p_isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string p_branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            bool p_isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string p_currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";

            // Each VarChar size bounds its value; the yyyy-MM-dd date is exactly ten characters,
            // matching its size of 10.
            List<SqlParameter> param = new List<SqlParameter>()
            {
                new SqlParameter("@p_tradeType", System.Data.SqlDbType.VarChar, 1){Value=p_tradeType},
                new SqlParameter("@p_currentBranchNo", System.Data.SqlDbType.VarChar, 8){Value=currentBranchNo},
                new SqlParameter("@p_branchHeader", System.Data.SqlDbType.VarChar, 4){Value=p_branchHeader},
                new SqlParameter("@p_branch_no",System.Data.SqlDbType.VarChar,8){Value=branch_no},
                new SqlParameter("@p_date",System.Data.SqlDbType.VarChar,10){Value=System.DateTime.Today.ToString("yyyy-MM-dd")},
                new SqlParameter("@p_oper_id",System.Data.SqlDbType.VarChar,4){Value=currentOperId}
            };
            return param;
        }
    }
}
