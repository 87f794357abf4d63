/*
 * Builds the branch filters and item lists used by purchase reports. GetGrantBranch turns the
 * operator, branch and area into a comma-separated list of single-quoted branch numbers, or
 * returns an empty string for the operator that matches the special-operator entry.
 * GetJiamengSupGrantItemNos collects the item numbers a supplier is linked to for a branch. For a
 * branch whose trade type is not "1", it first looks up that branch's header branch. Both methods
 * only read data; neither writes to a repository.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;//Linq--Lambda方法
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity.SqlServer;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购相关报表
    /// </summary>
    /// <typeparam name="TReportDTO"></typeparam>
    public abstract partial class BasePurchaseReportAppService<TReportDTO>

    {


        /// <summary>
        /// 获取应传入到Data层的连锁字段
        /// </summary>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="notChild">是否直接返回所有门店集合，不用于art_sheet表</param>
        /// <returns></returns>
        protected override string GetGrantBranch(string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo,bool notChild=true)
        {
            string result = string.Empty;
            // Operators matching the special-operator entry skip all queries and get the empty
            // string.
            if (currentOperId != UIBubble.dicSpecialOper["超级操作员"])
            {
                // GetJiamengSupGrantItemNos uses this.Repository, but this method creates its own
                // repository on each call.
                var db = new EvmetorRepository();
                var lstChildBranch = new List<string>();

                // For the headquarters branch, it first gathers two sets of branches to exclude:
                // trade type "1" branches, and trade type "3" branches whose header is not "0000".
                if (currentBranchNo == UIBubble.dicSpecialBranch["总部"])
                {
                    //加盟店的数据不用统计
                    //加盟门店自采sup_mode为2则加入统计，暂时不确定部分不一致的情况，先走下面逻辑
                    //这个要与加盟店先确定好，物流采购和自采时自采记得录入完整的小票号。
                    var lstBranch = db.t_bd_branch_info.Where(b => b.trade_type == "1"
                        || (b.trade_type == "3" && b.branch_header != "0000"))
                        .Select(b => b.branch_no).ToList();

                    if (isAreaLogin)
                    {
                        // For an area login, the branch list comes from the grant service, and the
                        // excluded set is then removed; FindAll keeps the order of the granted
                        // list.
                        var grantBr = _grantSrv.GetGrantBranchForSheet(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                        lstChildBranch = grantBr.GrantBranchNoList();
                        lstChildBranch = lstChildBranch.FindAll(s => !lstBranch.Contains(s));
                    }
                    else
                    {
                        // Otherwise it takes every branch whose trade type is in
                        // TradTypeClientSet, minus the excluded set; the Contains calls are
                        // evaluated inside the query.
                        lstChildBranch = db.t_bd_branch_info
                            .Where(b => AppConst.TradTypeClientSet.Contains(b.trade_type) && !lstBranch.Contains(b.branch_no)).Select(b => b.branch_no).ToList();
                    }

                    // Each number is wrapped in single quotes and joined with commas, so 0001 and
                    // 0002 become '0001','0002'. An empty list gives an empty string.
                    var lstNewbranch = lstChildBranch.Select(e => string.Format("'{0}'", e)).ToList();
                    result = string.Join(",", lstNewbranch);
                }
                else
                {
                    //加盟门店直接返回当前门店：为加盟自采兼容，不能自适应的问题针对加盟店都返回门店号
                    //通过批发部进销存的流水号换算，以及加盟自采自销产生的流水号换算得知,
                    //物流采购不存在（客户是公司时），存在（客户为加盟商时），自采应该都可归结为两种类型（1、发货给公司，2、发货给加盟商）
                    //加盟管理只会进自采，也只会注开户往来账;
                    //所有往来账依附于门店【溯源到门店，要创建门店账户】同时依附于供应商【可以不用】
                    // 报表问题：【1】往来明细、往来账表计算方式不一样；【2】往来账表增加供应商结算模式的过滤
                    if (db.t_bd_branch_info.Any(t => t.branch_no == currentBranchNo && t.trade_type == "1"))
                    {
                        // A trade type "1" branch gets itself plus every trade type "3" branch
                        // whose header is this branch.
                        lstChildBranch = db.t_bd_branch_info
                            .Where(b => b.branch_no == currentBranchNo
                                || (b.trade_type == "3" && b.branch_header == currentBranchNo)).Select(b => b.branch_no).ToList();
                        var lstNewbranch_no = lstChildBranch.Select(e => string.Format("'{0}'", e)).ToList();


                        result = string.Join(",", lstNewbranch_no);
                    }
                    else
                    {
                        // Any other branch, including one with no row in t_bd_branch_info, is
                        // returned on its own in quotes.
                        result = string.Format("'{0}'", currentBranchNo);
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// 加盟条件下，获取供应商和商品的许可关系
        /// </summary>
        /// <param name="sup_id"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <returns></returns>
        protected virtual List<string> GetJiamengSupGrantItemNos(string sup_id, string currentBranchNo,string currentBranchTradeType)
        {
            var item_nos = new List<string>();
            //加盟情况下也强制查询主供应商商品，或者直接通过 t_pc_branch_price 查询有无对应供应商关系也返回
            var b_no = currentBranchNo;
            // If the trade type is not "1", the main-supplier lookup uses the header branch
            // instead. If the branch row is missing or its header is null, the method returns an
            // empty list before either query runs.
            if (currentBranchTradeType != "1")
            {
                //自己不是批发公司，必须要转换为批发公司才能通过主供应商查询商品
                var _br_header = this.Repository.t_bd_branch_info.Where(t => t.branch_no == currentBranchNo)
                    .Select(t => t.branch_header).FirstOrDefault();
                if (_br_header != null) b_no = _br_header;
                else return item_nos;
            }

            //主供应商
            var _item_m = (from i in this.Repository.t_bd_item_info
                           join s in this.Repository.t_bd_supcust_info on i.main_supcust equals s.supcust_no
                           where s.supcust_flag == "S" && s.branch_grant == b_no && i.main_supcust == sup_id
                           select i.item_no).ToList();

            //不是主供应商
            var _item_o = (
                                from p in this.Repository.t_pc_branch_price
                                where p.branch_no == currentBranchNo && p.supcust_no == sup_id
                                select p.item_no
                              ).ToList();

            // Main-supplier items are matched on the resolved b_no, while price-table items still
            // use the original currentBranchNo. Distinct removes items found by both queries, so
            // {A,B} and {B,C} give {A,B,C}.
            item_nos = _item_m.Concat(_item_o).Distinct().ToList();// 商品去重

            return item_nos;
        }

        /// <summary>
        /// 判断当前门店是否加盟
        /// </summary>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        protected virtual bool IsJiaMengBranch(string branch_no)
        {
            return false;
        }
    }
}
