/*
 * Looks up document-master rows of type "DY" or "PI" for a paged sheet-number list, filtered by an
 * optional text fragment, by branch scope and by approval and order status. The method collects
 * predicate expressions, hands them with a sort key and paging values to Repository.Query, which
 * also reports the total, and passes the page to a type-specific converter. The branch rules
 * depend on tradeType and the GarritixInOut member. Any other sheetType yields an empty list and a
 * total of zero.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService
    {
        public List<object> QuerySheetNoList(string sheetType, string tradeType, string curBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<object> rntlist = new List<object>();
            //退货单询问销售单号
            if ("DY".Equals(sheetType))
            {
                List<Expression<Func<t_pm_sheet_master, bool>>> exprs = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                exprs.Add(m => m.trans_no == sheetType);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    // A null, empty or whitespace-only query adds no text filter; otherwise the
                    // trimmed text must occur within sheet_no.
                    exprs.Add(m => m.sheet_no.Contains(query.Trim()));
                }
                //非直属分店不让查其他分店的单据
                if (!"0".Equals(tradeType) || !GarritixInOut)
                {
                    // Keeps only documents whose d_branch_no starts with curBranchNo. It is
                    // skipped only when tradeType is "0" and GarritixInOut is true.
                    exprs.Add(m => m.d_branch_no.Substring(0, 4) == curBranchNo);
                };
                //退货单只能退审核状态或完成且预约单不构成并且配送单没有被完结的
                exprs.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == "3" || m.order_status == null));
                // Sorts on sheet_no with the false flag, applies pageIndex and pageSize, and fills
                // total through the out argument.
                var datalist = Repository.Query(exprs, m => m.sheet_no, false, pageIndex, pageSize, out total);
                rntlist = Convert2SheetNoDYDTO(datalist);
            }
            //调拨单询问配送单号，移库单询问配送单
            else if ("PI".Equals(sheetType))
            {
                List<Expression<Func<t_pm_sheet_master, bool>>> exprs = new List<Expression<Func<t_pm_sheet_master, bool>>>();
                exprs.Add(m => m.trans_no == sheetType);
                if (!string.IsNullOrWhiteSpace(query))
                {
                    exprs.Add(m => m.sheet_no.Contains(query.Trim()));
                }
                //非直属分店不让查其他分店的单据
                if ("0".Equals(tradeType) && !GarritixInOut)
                {
                    // tradeType "0" keeps to branch_flag "0000" when GarritixInOut is false; any
                    // other trade type keeps to receipts whose branch_no starts with curBranchNo.
                    exprs.Add(m => m.branch_flag == "0000");
                }
                else if (!"0".Equals(tradeType))
                {
                    // When tradeType is "0" and GarritixInOut is true, neither branch predicate is
                    // added, so documents of every branch qualify.
                    exprs.Add(m => m.branch_no.Substring(0, 4) == curBranchNo);
                };
                //退货单只能审核状态或完成状态的
                exprs.Add(m => m.approve_flag == "1" && (m.order_status == "0" || m.order_status == "1" || m.order_status == null));
                var datalist = Repository.Query(exprs, m => m.sheet_no, false, pageIndex, pageSize, out total);
                rntlist = Convert2SheetNoPIDTO(datalist);
            }
            else
            {
                // total is an out parameter, so this path must set it too; the caller gets an
                // empty list.
                total = 0;
            }
            return rntlist;
        }
    }
}
