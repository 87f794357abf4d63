/*
 * Builds the extra SQL filter used when items are scanned into a price-adjustment document, and
 * looks up an item's special sale price for reference info. The filter is text that starts with
 * "and", so it can follow existing conditions. It removes items with sale flag 2 or 3, adds
 * supplier conditions according to the _poSetSrv supply mode, and limits items by their direct
 * value according to the branch trade type. When the "pi_trial_warehouse" system value is on, it
 * also adds a trial flag condition. The special price comes from the database function
 * fn_get_spec_price, called with the first four characters of the branch number.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 调价单
    /// </summary>
    public partial class PIAppService
    {
        /// <summary>
        /// 快速调价
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="ret"></param>
        protected override void GetImportAfter(Dictionary<string, dynamic> dicQueryParams, List<PIDetailDTO> ret)
        {
            base.GetImportAfter(dicQueryParams, ret);
            if (ret != null && ret.Count > 0)
                ret.ForEach(p =>
                {
                });
        }

        /// <summary>
        /// 调价单扫码明细
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected override string GetScanDetailWhereSql(Dictionary<string, dynamic> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys fall back to defaults: TradeType "0", BranchHeader "0000",
            // CurrentBranchNo empty and branchNo "000001".
            string tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";

            // bool.Parse accepts only "true" or "false", in any case, and throws on any other
            // text.
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;

            string branchM = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";

            string branchUp = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";

            bool isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            string branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";
            StringBuilder wsql = new StringBuilder();

            wsql.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");

            // The first supply mode that is enabled decides the supplier condition, and at most
            // one of the branches below adds it.
            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {
                    string supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supplyNo))
                    {
                        // Single quotes are doubled because the supplier number is formatted
                        // straight into the SQL text.
                        supplyNo = supplyNo.Replace("'", "''");
                        if (isBranchLeague)
                        {
                            // Trade type "1" checks the current branch, and any other type checks
                            // the head branch. For example, TradeType "1" with CurrentBranchNo
                            // "0102" tests both tables for "0102".
                            string ban_st = (tradeType == "1" ? branchUp : branchM).Replace("'", "''");
                            // The item must have an active self-operated row (status '1') for that
                            // branch, and that branch must also have a price row linking the item
                            // to the supplier.
                            wsql.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", ban_st);
                            wsql.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", ban_st, supplyNo);
                        }
                        else
                        {
                            wsql.AppendFormat(" and rs.supcust_no = '{0}'", supplyNo);
                        }
                    }
                }
            }
            else if (_poSetSrv.UseMainSupplyHead() || _poSetSrv.UseMainSupplyBranch())
            {
                // The fragment returned by ValidateSupByOneMulti is appended as it is.
                string supSql = this.ValidateSupByOneMulti(dicQueryParams, curOperId, curBranchNo);
                wsql.AppendFormat(supSql);
            }

            var directs = string.Empty;
            // Only the first four characters are used, so "000001" looks up branch "0000".
            // branch_stock needs at least four characters, or Substring throws. If no branch is
            // found, every trade_type test below is false.
            var branch = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            // Head office (CurrentBranchNo "0000") or an area login takes this path. With center
            // in/out, type "0" gives 0,2,3, type "3" gives 1,2,3, and any other type adds no
            // direct filter.
            if ((branchUp == "0000") || isAreaLogin)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    if (branch?.trade_type == "0")
                    {
                        directs = "0,2,3";
                    }
                    if (branch?.trade_type == "3")
                    {
                        directs = "1,2,3";
                    }
                }
                else
                {
                    directs = "0,2,3";
                }
            }
            else if (!isBranchLeague && (branch?.trade_type == "3" || branch?.trade_type == "2"))
            {
                directs = "1,2,3";
            }

            if (!string.IsNullOrEmpty(directs))
            {
                // The direct value comes from a subquery on t_bd_item_info for each scanned row.
                wsql.Append(" and (select direct from t_bd_item_info where item_no = rs.item_no) in (" + directs + ") ");
            }

            // Only the value "1" turns this on. The default is "0".
            bool tryWarehouse = _sysSrv.GetSystemValByVarId("pi_trial_warehouse", "0", true).Equals("1");
            if (tryWarehouse)
            {
                if (!string.IsNullOrEmpty(branch_stock))
                {
                    // This lookup uses the full branch_stock, not its four-character prefix. Only
                    // trade type "6" adds the try_flag condition.
                    string branchTradeType = Repository.t_bd_branch_info.FirstOrDefault(a => a.branch_no == branch_stock)?.trade_type ?? string.Empty;
                    if (branchTradeType.Equals("6"))
                    {
                        wsql.Append(" and try_flag='1' ");
                    }
                }
            }

            return wsql.ToString();
        }

        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, dynamic> queryParams)
        {
            try
            {
                SqlParameter[] spc ={ new SqlParameter("@item_no", System.Data.SqlDbType.VarChar, 20),
                                      new SqlParameter("@branch_no", System.Data.SqlDbType.VarChar, 8) };
                spc[0].Value = itemNo;
                // The function takes the four-character branch prefix, so "00010203" is passed as
                // "0001".
                spc[1].Value = branchNo.Substring(0, 4);

                var abc = Repository.QueryReadUncommitted<decimal>
                    ("select dbo.fn_get_spec_price(@item_no,@branch_no)", spc);
                // If the query returns no row, the special sale price is set to 0.
                obj.spec_saleprice = abc.Count > 0 ? abc[0] : 0;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
