/*
 * Lists branches for a query and vets a looked-up item before handing it back. QueryBranches
 * starts from the conditions built by CreateBranchWhereExpression, adds optional trade-type and
 * own-branch filters, left-joins each branch to its apply branch, counts the rows and then pages
 * them. GetItems picks one of two item lookups by a system setting. It then rejects the item with
 * a message when it is out of goods for dBranchNo, or, when header buying is not allowed, when it
 * is no-buy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using System.Transactions;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService
    {
        /// <summary>
        /// 查询门店
        /// </summary>
        /// <param name="isArea">是否是找配送片区；true：查询片区；false：查询配送店</param>
        /// <param name="areaNo">片区号</param>
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            total = 1;
            List<Expression<Func<t_bd_branch_info, bool>>> commonCondition = CreateBranchWhereExpression(isArea, areaNo, queryParams);

            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            // Read through ToObject<string>, and empty when the key is absent, in which case
            // neither extra filter below is added.
            string paramType = queryParams.ContainsKey("paramType") ? queryParams["paramType"].ToObject<string>() : "" ;

            if (!string.IsNullOrEmpty(paramType))
            {
                // This is a substring test on the paramType string, not a list lookup: paramType
                // "AB" keeps branches whose trade_type is "A", "B" or "AB".
                commonCondition.Add(e => paramType.Contains(e.trade_type));

                // Only the value "1" turns this on; a missing setting falls back to "0".
                bool hbranch_for_goods = _sysSetSrv.GetSystemValByVarId("hbranch_for_goods", "0", true) == "1"; //hbranch_for_goods 允许门店自己的商品要给自己
                if (!isArea && !hbranch_for_goods)
                {
                    // The login branch is dropped only when paramType is set, branches rather than
                    // areas are wanted, and hbranch_for_goods is off.
                    commonCondition.Add(e => e.branch_no != loginBranchNo);
                }
            }

            // This is a left join, so a branch with no match is still listed with null
            // apply_branch_no and apply_branch_name.
            var results = Repository.Query<t_bd_branch_info, string>(commonCondition, e => e.branch_clsno, true)
                .GroupJoin(
                Repository.t_bd_branch_info.Where(s => s.branch_no != "" && s.branch_no != null),
                t => t.apply_branch_no, b => b.branch_no,
                (t, left1) => new { t, left1 }).SelectMany(
                gw => gw.left1.DefaultIfEmpty(),
                (gw, l1) => new BranchDTO()
                {
                    id = gw.t.branch_no,
                    name = gw.t.branch_name,
                    man = gw.t.branch_man,
                    tel = gw.t.branch_tel,
                    apply_branch_no = l1.branch_no, //子门店不往父门店要货
                    apply_branch_name = l1.branch_name
                });

            // The total counts every joined row before paging, so callers get the full count, not
            // the page size.
            total = results.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                results = results.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return results.ToList();
        }

        public override int GetItems(string stockNo, Dictionary<string, dynamic> queryParams, string curOperId, string curBranchNo, out DYKTItemDTO itemDTO, ref string msg)
        {
            int iValues = 0;

            if (_sysSetSrv.GetSystemValByVarId("enterQueryItem_alpha", "0", true) == "1")
            {
                iValues = base.GetItems_beta(stockNo, queryParams, curOperId, curBranchNo, out itemDTO, ref msg);
            }
            else
            {
                iValues = GetItemsByParent(stockNo, queryParams, curOperId, curBranchNo, out itemDTO, ref msg);
            }
            // A return of 1 marks a found item; any other value skips both checks.
            if (itemDTO != null && iValues == 1)
            {
                // If dBranchNo is missing, Find yields a default pair, so the branch number passed
                // on is null.
                string dBranchNo = queryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
                if (IsOutOfGoods(itemDTO.item_no, dBranchNo))
                {
                    msg = "该商品【" + itemDTO.item_no + "】已经淘汰,不允许发生业务！";
                    iValues = 0;
                    // The item is replaced by an empty DTO rather than null, and iValues 0 stops
                    // the no-buy check below from running.
                    itemDTO = new DYKTItemDTO();
                }
            }
            if (itemDTO != null && iValues == 1)
            {
                string dBranchNo = queryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
                bool currbranchhbuy = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
                // The no-buy check applies only when AllowBranchDeliveryHeaderSBuying returns
                // false.
                if (!currbranchhbuy)
                {
                    if (IsNoBuyOfGoods(itemDTO.item_no, dBranchNo))
                    {
                        msg = "该商品【" + itemDTO.item_no + "】已经停购,禁止门店要货！";
                        iValues = 0;
                        itemDTO = new DYKTItemDTO();
                    }
                }
            }
            return iValues;
        }
    }
}
