/*
 * Part of ROAppService that supplies two database inputs: the SQL parameter list an import query
 * is run with, filled from caller query values plus the current operator and branch, and a
 * reference record's special sale price, read through the scalar function dbo.fn_get_spec_price.
 * The two methods share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Common;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // A missing branchNo key gives an empty string and a missing TradeType key gives "0",
            // so the parameter values below are never null from absent keys.
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "", tradeType = dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"].TryStr() : "0";
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? Boolean.Parse(dicQueryParams["IsBranchLeague"].TryStr("false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? dicQueryParams["BranchHeader"].TryStr("0000") : "0000";
            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? Boolean.Parse(dicQueryParams["IsAreaLogin"].TryStr("false")) : false;
            string currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? dicQueryParams["CurrentAreaNo"].TryStr() : ""; //第一层区域编号

            // Parameter sizes bound the text sent: trade type one character, branch numbers eight,
            // header and operator four.
            return new List<SqlParameter>() {
            new SqlParameter("@p_tradeType", SqlDbType.VarChar, 1) { Value=tradeType},
            new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar, 8) { Value=currentBranchNo },
            new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4) { Value=branchHeader },
            new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8) { Value=branchNo },
            new SqlParameter("@p_date", SqlDbType.VarChar, 10) { Value=DateTime.Today.ToString("yyyy-MM-dd")},
            new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4) { Value=currentOperId}              
         };
        }

        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                SqlParameter[] sqlParas = new SqlParameter[] {
                 new SqlParameter("@item_no", SqlDbType.VarChar, 20),
                 new SqlParameter("@branch_no", SqlDbType.VarChar, 8)
                };
                sqlParas[0].Value = itemNo;
                // Only the first four characters of the branch number are passed, e.g. "00010002"
                // becomes "0001"; a branch number shorter than four characters makes Substring
                // throw.
                sqlParas[1].Value = branchNo.Substring(0, 4);
                List<decimal> spa_price = Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", sqlParas);
                // When the query returns no rows, the special price is set to 0.
                obj.spec_saleprice = spa_price.Count > 0 ? spa_price[0] : 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

    }
}
