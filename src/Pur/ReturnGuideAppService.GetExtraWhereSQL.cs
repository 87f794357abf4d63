/*
 * Builds an extra SQL WHERE fragment, each part starting with "and", for the return guide query,
 * from the query parameters and the current operator's branch. It always excludes items whose
 * bp.sale_flag is '3'. For an operator branch with trade_type "1" or a header other than "0000" or
 * empty, it also limits items to t_bd_item_self rows and sets isJiaMengPurchase. It may then limit
 * ii.direct to a fixed list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System.Data.Entity;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.PublicComponent;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService

    {
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // “通过查询明细历史条码信息所得到商品的时公与总部加盟单位的差异权限控制”
            bool isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            string currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "";

            // A missing IsAreaLogin key means false, but a present value that is not true or false
            // text makes bool.Parse throw.
            bool isGongSi = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;

            // Only its first four characters are used below, so the default selects branch "0000".
            var branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001";

            var sql = " and (bp.sale_flag is null or bp.sale_flag <> '3')";
            // “通过查询明细历史条码信息所得到商品的时公与总部加盟单位的差异权限控制”
            var q = from op in Repository.t_sys_operator
                    join br in Repository.t_bd_branch_info on op.branch_no equals br.branch_no
                    where op.oper_id == _curOperId
                    select new
                    {
                        br.branch_header,
                        br.trade_type
                    };
            // With no branch row for the operator, the item_self and supply filters are skipped.
            var entity = q.FirstOrDefault();
            if (entity != null)
            {
                // 加盟总部
                if (entity.trade_type == "1" || (entity.branch_header != "0000" && entity.branch_header != ""))
                {
                    //item_self
                    isJiaMengPurchase = true;
                    // For example, trade_type "2" with header "0101" filters t_bd_item_self on
                    // branch_no '0101'.
                    var brHeader = entity.trade_type == "1" ? _curBranchNo : entity.branch_header;
                    sql += $" and ii.item_no in (select item_no from t_bd_item_self bis where bis.branch_no = '{brHeader?.Replace("'", "''")}' and bis.status = 1)";

                    var useMainSup = _poSetSrv.UseMainSupply();
                    if (useMainSup)
                    {
                        // A missing supplyNo gives an empty string, so only rows with an empty
                        // supcust_no match.
                        var supplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";
                        sql += $" and ii.item_no in (select item_no from t_pc_branch_price pbp where pbp.branch_no = '{brHeader?.Replace("'", "''")}' and supcust_no = '{supplyNo?.Replace("'", "''")}')";
                    }


                }

            }

            var branch_head = string.Empty;
            // branchNo must have at least four characters or Substring throws. A missing row
            // leaves trade_type null, which matches none of the checks below.
            var current_branch_info = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();
            if (currentBranchNo == "0000" || isGongSi) // 总部加盟
            {
                // “通过查询明细历史条码信息所得到商品的时公与总部加盟单位的差异权限控制”
                if(_poSetSrv.BranchInOutByCenter())
                {
                    // Trade types other than "0", "2" and "3" leave branch_head empty here, so no
                    // direct filter is added.
                    if (current_branch_info?.trade_type == "0")
                    {
                        branch_head = "0,2,3";
                    }

                    if (current_branch_info?.trade_type == "3" || current_branch_info?.trade_type == "2")
                    {
                        branch_head = "1,2,3";
                    }
                }
                else
                {
                    branch_head = "0,2,3";
                }

            }
            else
            {
                if (!isBranchLeague && (current_branch_info?.trade_type == "3" || current_branch_info?.trade_type == "2"))
                {
                    branch_head = "1,2,3";
                }
            }

            if (!string.IsNullOrEmpty(branch_head))
            {
                // branch_head only holds one of two fixed lists, giving, for example, " and
                // ii.direct in (1,2,3) ".
                sql += " and ii.direct in (" + branch_head + ") ";
            }
            return sql;
        }
    }
}
