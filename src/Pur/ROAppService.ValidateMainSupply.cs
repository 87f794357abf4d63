/*
 * Checks that a supplier has a supplier-item setting with flag S for every item in a
 * comma-separated item list. One method checks head-office branch 0000 and the other checks a
 * given branch. Both query t_bd_supcust_item, set a supplier-level message in err when no item
 * matches, and otherwise name the unmatched items. Each returns false with err filled, or true
 * when every item matches.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// 总部的供应商与商品验证
        /// </summary>
        private bool ValidateMainSupplyHead(string main_supcust_no, string itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            // The list holds each comma-separated item number from itemNoList, so the query matches
            // rows whose item_no equals one of those numbers.
            itemNos.AddRange(itemNoList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Branch code 0000 selects the head-office rows. Contains on the in-memory list
            // becomes a membership test inside the query, which only runs at ToList.
            var qitem = from i in Repository.t_bd_supcust_item
                        where i.supcust_flag.Equals("S")
                        && i.supcust_no == main_supcust_no
                        && i.Branch_no == "0000"
                        && itemNos.Contains(i.item_no)
                        select new { i.supcust_no, i.item_no };
            var mainItem = qitem.ToList();
            // An empty or all-comma itemNoList leaves itemNos empty, so no row can match and this
            // supplier-level error is returned.
            if (mainItem.Count <= 0)
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为总部的有效商品，请重新选择供应商！");
                return false;
            }
            else
            {
                var sn = "";
                // Except yields each requested number with no matching trimmed item_no, once each
                // even if repeated. For example, "A1,B2,C3" with rows A1 and C3 gives B2, so sn
                // becomes "B2," and the message shows "B2".
                var ee = itemNos.Except(mainItem.Select(p => p.item_no.Trim()).ToList());
                foreach (var e in ee)
                {
                    sn += e + ",";
                }
                if (!string.IsNullOrEmpty(sn))
                {
                    err = string.Format("根据所选供应商，商品【{0}】分别在【商品档案--供应商】标签功能中没有设定分店为总部的设置项，请重新选择对应的商品！", sn.Trim(','));
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// 总部到分店供应商与商品验证
        /// </summary>
        private bool ValidateMainSupplyBranch(string main_branch_no, string main_supcust_no, string itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            itemNos.AddRange(itemNoList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Only the first four characters select the branch. A main_branch_no shorter than four
            // characters makes Substring throw ArgumentOutOfRangeException.
            var Branch_no = main_branch_no.Substring(0, 4);
            var qitem = from i in Repository.t_bd_supcust_item
                        where i.supcust_flag.Equals("S")
                        && i.supcust_no == main_supcust_no
                        && i.Branch_no == Branch_no
                        && itemNos.Contains(i.item_no)
                        select new { i.supcust_no, i.item_no };
            var mainItem = qitem.ToList();
            if (mainItem.Count <= 0)
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为所选分店的有效商品，请重新选择供应商！");
                return false;
            }
            else
            {
                var sn = "";
                // Uses the same missing-item computation as the head-office check, but against the
                // selected branch's rows.
                var ee = itemNos.Except(mainItem.Select(p => p.item_no.Trim()).ToList());
                foreach (var e in ee)
                {
                    sn += e + ",";
                }
                if (!string.IsNullOrEmpty(sn))
                {
                    err = string.Format("根据所选供应商，商品[{0}]分别在【商品档案--供应商】标签功能中没有设定所选分店与所选供应商的设置项，请重新选择对应的商品！",sn.Trim(','));
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
