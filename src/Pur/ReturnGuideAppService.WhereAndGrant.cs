/*
 * Builds the item filters and the permission check used for return guides. CreateBaseWhereExpr
 * reads login flags and a branch number from the query dictionary and looks up the branch. It then
 * picks a set of allowed item direct codes and returns at most one predicate on item_no.
 * CheckDataGrant loads the operator's data rights and reports whether returns are allowed, along
 * with any type or department restriction as a quoted list.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ISHOP4.BLL.Model;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        /// <summary>
        /// Holds the source branch number and the chosen direct codes in one object that the
        /// predicate lambda captures. An empty range means no filter is added.
        /// </summary>
        private class ReturnRangeData
        {
            public string branch_stock;
            public string range;
        }

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            #region where表达式
            var exprLst = new List<Expression<Func<InnerItemInfo, bool>>>();

            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? SIConverter.TryStr<bool>(dicQueryParams["IsBranchLeague"], "false") : false;
            var currentBranchNo = dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr<string>(dicQueryParams["CurrentBranchNo"], "") : "";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? SIConverter.TryStr<bool>(dicQueryParams["IsAreaLogin"], "false") : false;

            // Defaults to "000001" when no branchNo is given. The Substring(0, 4) below needs at
            // least four characters and turns "000001" into "0000".
            var data = new ReturnRangeData { branch_stock = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr<string>(dicQueryParams["branchNo"], "000001") : "000001", range = string.Empty };

            var branchInfo = this.Repository.t_bd_branch_info.Where(t => t.branch_no == data.branch_stock.Substring(0, 4)).FirstOrDefault();

            //总部终端版，仍允许完整退货
            if (currentBranchNo == "0000" || isAreaLogin)
            {
                // For head-office or area logins handled by the center, trade_type "0" selects
                // "0,2,3" and trade_type "2" or "3" selects "1,2,3". Any other type, or a missing
                // branch, leaves the range empty.
                if (this._poSetSrv.BranchInOutByCenter())
                {
                    if (branchInfo?.trade_type == "0")
                    {
                        //如果货源端为批发商,并且门店仓库启用工作日期，则退货需要保留生成日期（按日期退货），否则（不再保留日期，仅根据货号退货）
                        data.range = "0,2,3";
                    }

                    if (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2"/*批发商与零售商的关系，退货保持库存不变*/)
                    {
                        //如果货源端为零售商，则退货保留生成日期（按批次退货）
                        data.range = "1,2,3";
                    }



                }
                else
                {
                    // Without center routing, only non-league branches get a range.
                    if (!isBranchLeague)
                        data.range = "0,2,3";
                }
            }
            else
            {
                // For other logins, only non-league branches of trade_type "2" or "3" are
                // filtered. Everything else stays unfiltered.
                if (!isBranchLeague)
                {
                    if (branchInfo?.trade_type == "3" || branchInfo?.trade_type == "2"/*同上*/)
                    {
                        data.range = "1,2,3";
                    }
                }
            }

            if (!string.IsNullOrEmpty(data.range))
            {
                // Keeps an item only if t_bd_item_info has a row for its item_no whose direct
                // appears in range by substring match. For example, direct "2" is found at index 2
                // of "1,2,3".
                exprLst.Add(a => this.Repository.t_bd_item_info.Select(s => s).Where(b => b.item_no == a.item_no && data.range.IndexOf(b.direct) > -1).Any());
            }

            return exprLst;
            #endregion
        }


        /// <summary>
        /// 检查退货是否有权限
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="type"></param>
        /// <param name="grantData"></param>
        /// <returns></returns>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            // Defaults mean unrestricted, with no granted values.
            type = DataRightType.All;
            grantData = string.Empty;

            var grantInfoList = this._grantSrv.GetDataRights(operId);
            // An operator with no data rights at all is denied.
            if (!grantInfoList.Any())
            {
                return false;
            }

            // A single All entry makes the operator unrestricted, whatever the other entries say.
            if (grantInfoList.Any(e => e.dataRightType == DataRightType.All))
            {
                return true;
            }

            // Each DataType or DeptType entry with values overwrites type and grantData, so the
            // last such entry wins. For example, values A and B become "'A','B'".
            foreach (var item in grantInfoList)
            {
                //若单据类型权限管理中，授权了供货商，则需要检查连锁退货单上对应的供应商的信息
                if (item.dataRightType == DataRightType.DataType)
                {
                    if (item.typeList.Count > 0)
                    {
                        type = DataRightType.DataType;
                        var typeList = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", typeList);
                    }
                }

                //若单据类型权限管理中，授权了部门，则需要检查连锁退货单上对应的部门的信息
                if (item.dataRightType == DataRightType.DeptType)
                {
                    if (item.typeList.Count > 0)
                    {
                        type = DataRightType.DeptType;
                        var typeList = item.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", typeList);
                    }
                }
            }
            // Returns true even when no entry set a restriction; in that case type stays All.
            return true;
        }

    }
}
