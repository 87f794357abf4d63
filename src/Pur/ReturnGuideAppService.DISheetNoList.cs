/*
 * Builds and runs a paged query over t_im_sheet_master rows with trans_no "DI" for one destination
 * branch, then converts the page through Convert2DISheetNoDTO. Optional filters are added from
 * text inputs (sheet number, supplier, date range). Unless the operator is "1001", the operator's
 * branch info narrows the result to a computed set of visible branches. The class also exposes
 * purchase settings, each read from _poSetSrv on every access, and overrides the item filter used
 * by its base class.
 */
using System;
using System.Data;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ReturnGuideAppService
    {
        /// <summary>
        /// 采购进货单查询
        /// </summary>
        /// <returns></returns>
        public virtual List<object> QueryDISheetNoList(string d_branch, string CurrentOperId, string CurrentBranchNo, string tradeType, bool IsAreaLogin, string CurrentAreaNo, string query, string supplyNo, string beginDate, string endDate, int? pageIndex, int? pageSize, out int total)
        {
            // Each condition is appended to this list, and the whole list is passed to
            // Repository.Query at the end.
            var WhereLambdaList = new List<Expression<Func<t_im_sheet_master, bool>>>();
            #region

            WhereLambdaList.Add(m => m.trans_no == "DI");
            WhereLambdaList.Add(m => m.d_branch_no == d_branch);

            // query, supplyNo, beginDate and endDate are trimmed before checking, so they must not
            // be null; whitespace-only values skip their filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                WhereLambdaList.Add(m => m.sheet_no.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(supplyNo.Trim()))
            {
                // A value in the form "[code]text" is reduced to the bracketed code and matched
                // exactly; for example "[S01]Acme" gives IndexOf(']') = 4 and Substring(1, 3) =
                // "S01". Any other value is matched as a substring of supcust_no.
                if (supplyNo.IndexOf('[') == 0 && supplyNo.Contains('[') && supplyNo.Contains(']'))
                {
                    supplyNo = supplyNo.Substring(1, supplyNo.IndexOf(']') - 1);
                    WhereLambdaList.Add(t => t.supcust_no == supplyNo);
                }
                else
                {
                    WhereLambdaList.Add(t => t.supcust_no.Contains(supplyNo));
                }
            }

            if (!string.IsNullOrEmpty(beginDate.Trim()))
            {
                // Convert.ToDateTime throws on text it cannot parse.
                DateTime begin = Convert.ToDateTime(beginDate);
                WhereLambdaList.Add(t => t.work_date >= begin);
            }

            if (!string.IsNullOrEmpty(endDate.Trim()))
            {
                DateTime end = Convert.ToDateTime(endDate);
                // Moves a date parsed as midnight to 23:59:59 of the same day, so sheets dated
                // during the end day still pass the filter.
                end = end.AddHours(23);
                end = end.AddMinutes(59);
                end = end.AddSeconds(59);

                WhereLambdaList.Add(t => t.work_date <= end);
            }
            // Operator "1001" skips the branch restriction below.
            if (CurrentOperId != "1001")
            {


                var c = GetBranchInfo(CurrentBranchNo);
                bool flg = false;
                List<string> branclst = new List<string>();
                if (c != null)
                {
                    // The first case keeps branches whose number or header starts with the current
                    // branch number. Area logins get head-level branches (header "0000") whose
                    // class starts with the area number. All other operators get every head-level
                    // branch whose trade_type is not "1".
                    flg = (c.trade_type == "1" || c.branch_header != "0000");

                    var branchs = new EvmetorRepository().t_bd_branch_info.AsQueryable();
                    if (flg)
                    {
                        branclst = branchs.Where(x => x.branch_no.Trim().StartsWith(CurrentBranchNo.Trim()) || x.branch_header.Trim().StartsWith(CurrentBranchNo.Trim())).Select(x => x.branch_no).ToList();
                    }
                    else if (IsAreaLogin)
                    {
                        branclst = branchs.Where(x => x.branch_clsno.Trim().StartsWith(CurrentAreaNo) && x.branch_header == "0000").Select(x => x.branch_no).ToList();

                    }
                    else
                    {
                        branclst = branchs.Where(x => x.branch_header == "0000" && x.trade_type != "1").Select(x => x.branch_no).ToList();
                    }
                    // DefaultIfEmpty turns an empty result into a list holding one empty string.
                    // If GetBranchInfo returns null, the list stays empty and the filter below
                    // matches no sheet.
                    branclst = (branclst == null) ? new List<string>() : branclst.DefaultIfEmpty("").ToList();
                }

                WhereLambdaList.Add(t => branclst.Contains(t.d_branch_no));
            }

            // Only sheets with order_status "0" or "1" are listed.
            WhereLambdaList.Add(m => m.order_status == "0" || m.order_status == "1");
            #endregion
            // Results are sorted by sheet_no, and total receives the count that Repository.Query
            // reports.
            var data = Repository.Query<t_im_sheet_master, string>(WhereLambdaList, m => m.sheet_no, false, pageIndex, pageSize, out total);
            var list = Convert2DISheetNoDTO(data);

            return list;
        }
        /// <summary>
        /// These settings call _poSetSrv on every read and cache nothing, so a changed setting
        /// shows on the next access.
        /// </summary>
        public int PayValidDay
        {
            get { return this._poSetSrv.PayValidDay(); }
        }

        public bool UseMainSupply
        {
            get { return this._poSetSrv.UseMainSupply(); }
        }

        public bool PromptInPriceLargerCost
        {
            get { return this._poSetSrv.PromptInPriceLargerCost(); }
        }

        public bool PromptInPriceLargerInfoIn
        {
            get { return this._poSetSrv.PromptInPriceLargerInfoIn(); }
        }

        public bool MustOrder
        {
            get { return this._poSetSrv.MustOrder(); }
        }

        public bool PromptPayAfterApprove
        {
            get { return this._poSetSrv.PromptPayAfterApprove(); }
        }

        public bool BranchInOutByCenter
        {
            get { return this._poSetSrv.BranchInOutByCenter(); }
        }







        /// <summary>
        /// Keeps items with status "1" that are stock items or have combine_sta "1", and drops any
        /// item whose sale_flag is "2".
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e => e.status == "1");
            items = items.Where(e =>
                e.item_stock == "1" || e.combine_sta == "1");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }
    }
}
