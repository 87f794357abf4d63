/*
 * Checks that every item on a purchase order has a supplier-item record in t_bd_supcust_item for
 * the chosen supplier (supcust_flag "S"). The head check looks for records on branch "0000", and
 * the branch check looks for records on the order's branch. Each method splits the comma-separated
 * item list, loads the matching records, and returns false with a message in err if none match or
 * some items are missing.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单
    /// </summary>
    public partial class PIAppService








    {
        // 验证采购单供应商是否正确，品项的供应商设置须为供应商+总部分店
        bool ValidateMainSupplyHead(string main_supcust_no, String itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            // RemoveEmptyEntries drops blank entries, so "A,,B" yields A and B, but the entries
            // are not trimmed.
            itemNos.AddRange(itemNoList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));

            var items = (from i in Repository.t_bd_supcust_item
                         where i.supcust_flag == "S" && i.supcust_no == main_supcust_no && i.Branch_no == "0000"
                         && itemNos.Contains(i.item_no)
                         select new
                         {
                             supcust_no = i.supcust_no,
                             item_no = i.item_no
                         }).ToList();

            // When the supplier has no matching head record for any listed item, the message names
            // no items.
            if (items.Count <= 0)
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为总部的有效商品，请重新选择供应商！");
                return false;
            }
            else
            {
                string errItemNos = "";
                // Except is a set difference, so a duplicated item is reported once, and stored
                // item numbers are trimmed before comparing. Example: list "A,B,C" with records
                // for A and C leaves B missing.
                var missingItemNos = itemNos.Except(items.Select(p => p.item_no.Trim()).ToList());
                foreach (string itemno in missingItemNos)
                {
                    errItemNos = errItemNos + itemno + ",";
                }

                if (!string.IsNullOrEmpty(errItemNos))
                {
                    // Trim(',') removes the separator left after the last item, so "B," becomes
                    // "B".
                    err = string.Format("根据所选供应商，商品【{0}】分别在【商品档案--供应商】标签功能中没有设定分店为总部的设置项，请重新选择对应的商品！", errItemNos.Trim(','));
                    return false;
                }

                return true;
            }
        }
        // 验证采购单供应商是否正确，采购单第一个品项+分店其它品项为供应商+分店
        bool ValidateMainSupplyBranch(string main_branch_no,string main_supcust_no, String itemNoList, ref string err)
        {
            var itemNos = new List<string>();
            itemNos.AddRange(itemNoList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            // Uses only the first four characters of the branch number, so "000123" becomes
            // "0001". Substring throws if the value is shorter than four characters.
            string branch_no = main_branch_no.Substring(0, 4);

            var items = (from i in Repository.t_bd_supcust_item
                         where i.supcust_flag == "S" && i.supcust_no == main_supcust_no && i.Branch_no == branch_no
                         && itemNos.Contains(i.item_no)
                         select new
                         {
                             supcust_no = i.supcust_no,
                             item_no = i.item_no
                         }).ToList();

            if (items.Count <= 0)
            {
                err = string.Format("所选供应商在【商品档案--供应商】标签功能中没有任何设定为所选分店的有效商品，请重新选择供应商！");
                return false;
            }
            else
            {
                string errItemNos = "";
                // Same missing-item check as the head version, but against the branch records
                // loaded above.
                var missingItemNos = itemNos.Except(items.Select(p => p.item_no.Trim()).ToList());
                foreach (string itemno in missingItemNos)
                {
                    errItemNos = errItemNos + itemno + ",";
                }

                if (!string.IsNullOrEmpty(errItemNos))
                {
                    err = string.Format("根据所选供应商，商品[{0}]分别在【商品档案--供应商】标签功能中没有设定所选分店与所选供应商的设置项，请重新选择对应的商品！", errItemNos.Trim(','));
                    return false;
                }

                return true;
            }
        }
    }
}
