/*
 * Lists DY voucher numbers by merging two voucher queries with a set union. The branch filter
 * depends on whether the caller is branch "0000", whether it works by area, and the GarritixInOut
 * setting. Four boolean settings are read through _mdSetSrv. Two item overrides keep only
 * stock-managed, non-discontinued items and build an HTML message naming the items that fail those
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService

    {
        /// <summary>
        /// Both sources are filtered with the same rule and joined with Union, which drops rows
        /// that compare equal across them.
        /// </summary>
        public List<MDVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo,
                                                          string query, int? pageIndex, int? pageSize, out int total)
        {
            // An out parameter must be assigned before any return, so total is set first.
            total = 0;
            // Only code "0000" reaches the wider paths below; every other code goes to the
            // single-branch filter.
            if (curBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService operGrant = new OperGrantService();
                    // The grant service returns the branches under "0000" for this area. That list
                    // filters the first source on d_branch_no and the second on branch_no, so an
                    // empty list gives an empty result.
                    var branchNoList = operGrant.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    return imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no))
                                  .Union(imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no)))
                                  .ToList();
                }
                else
                {
                    // With GarritixInOut on, no branch filter applies and every voucher from both
                    // sources is returned.
                    if (GarritixInOut)
                    {
                        return imVoucherNoPQueryable(query)
                                  .Union(imVoucherNoIQueryable(query))
                                  .ToList();
                    }
                    else
                    {
                        // With GarritixInOut off, "0000" sees only its own vouchers, the same as
                        // any other branch.
                        return imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo)
                                  .Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo))
                                  .ToList();
                    }
                }
            }
            else
            {
                // For any branch other than "0000" the first source is matched on d_branch_no and
                // the second on branch_no, so only vouchers of this branch are listed.
                return imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo)
                                  .Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo))
                                  .ToList();
            }
        }

        public bool TransApprArea
        {
            get
            {
                // Each read of these properties calls the settings service again rather than
                // keeping a value.
                return _mdSetSrv.TransApprArea();
            }
        }

        public bool TransApprHQ
        {
            get
            {
                return _mdSetSrv.TransApprHQ();
            }
        }

        public bool GarritixInOut
        {
            get
            {
                return _mdSetSrv.GarritixInOut();
            }
        }

        public bool NoPriceWarning
        {
            get
            {
                return _mdSetSrv.NoPriceWarning();
            }
        }
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // An item is valid only when item_stock is exactly "1" and sale_flag is not "2".
            items = items.Where(e => e.item_stock == "1").Where(e => e.sale_flag != "2");
            return items;
        }
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // This condition is the reverse of the filter in GetValidQueryableItems, so each item
            // falls on exactly one side.
            List<InnerItemInfo> allInvalidItems = items.Where(e => e.item_stock != "1"
                || e.sale_flag == "2").ToList();
            if (allInvalidItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            // The message slots are joined in index order. Slot 1 gathers items without stock
            // management and slot 3 gathers discontinued items. Because of the continue, an item
            // failing both checks appears only in slot 1.
            string[] outMsg = new string[4];
            outMsg[0] = string.Empty;
            outMsg[1] = string.Empty;
            outMsg[2] = string.Empty;
            outMsg[3] = string.Empty;
            msg = string.Empty;
            foreach (var info in allInvalidItems)
            {
                if (info.item_stock != "1")
                {
                    if (string.IsNullOrWhiteSpace(outMsg[1]))
                        outMsg[1] = "<br>不管理库存：";
                    // Item numbers are HTML-encoded because the message itself carries <br>
                    // markup.
                    outMsg[1] += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                    continue;
                }
                if (info.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(outMsg[3]))
                        outMsg[3] = "<br>已淘汰：";
                    outMsg[3] += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                    continue;
                }
            }

            // Each filled slot loses its trailing comma and gains "。". For example, item A with
            // stock "0" and item B with sale_flag "2" give "<br>不管理库存：A。<br>已淘汰：B。".
            if (!string.IsNullOrWhiteSpace(outMsg[0]))
            {
                outMsg[0] = outMsg[0].Substring(0, outMsg[0].Length - 1);
                msg += outMsg[0] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[1]))
            {
                outMsg[1] = outMsg[1].Substring(0, outMsg[1].Length - 1);
                msg += outMsg[1] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[2]))
            {
                outMsg[2] = outMsg[2].Substring(0, outMsg[2].Length - 1);
                msg += outMsg[2] + "。";
            }
            if (!string.IsNullOrWhiteSpace(outMsg[3]))
            {
                outMsg[3] = outMsg[3].Substring(0, outMsg[3].Length - 1);
                msg += outMsg[3] + "。";
            }
            // The result is true here as on the empty path, so rejected items show only in msg.
            return true;
        }
    }
}
