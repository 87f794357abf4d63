/*
 * Supplies the save hooks of PIAppService for "PI" sheets, each a master row plus detail rows.
 * BeforeUpdateSave checks each row's subtotal against price times quantity. When the pi_set_spec
 * system value is "1", it also rewrites the memos of items whose box_conn_qty is "0" to start with
 * real_qty divided by large_qty, then hands the lists to the base implementation. CreateNewMaster
 * and CreateDetail map DTOs to new entities with defaults, and DealNewReturnMasterDTO copies
 * generated values back into the DTO. GetMasterUpdateProperties lists master field selectors.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{

    public partial class PIAppService
    {
        /// <summary>
        /// Runs three passes. First every row's subtotal is recomputed unless AutoCalcPrice is set.
        /// Then the added rows, and after them the updated rows, are checked against a rounding
        /// tolerance and, with set_spec on, get their memo rewritten. Rows are changed in place, so
        /// a row found in both details and a change list is adjusted twice.
        /// </summary>
        protected override void BeforeUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo)
        {

            // Null change lists become empty ones, so the loops below run zero times and the base
            // call receives empty lists rather than null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_pm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_pm_sheet_detail>();
            }

            // Read once per call. Any value other than "1", including the "0" default, turns memo
            // rewriting off for every row.
            bool set_spec = _sysSrv.GetSystemValByVarId("pi_set_spec", "0", true) == "1";

            // Every row, changed or not, gets sub_amt = valid_price * real_qty with nulls counted
            // as 0. For example, price 3 with a null quantity gives 0.
            foreach (t_pm_sheet_detail tmpDetail in details)
            {
                if (!AutoCalcPrice)
                {
                    tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
                }
            }

            foreach (t_pm_sheet_detail tmpDetail in addedDetails)
            {
                if (!AutoCalcPrice)
                {
                    tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
                }
                // Rows with a zero, negative or null price skip the tolerance check and keep
                // whatever sub_amt they already have.
                if ((tmpDetail.valid_price ?? 0) > 0)
                {
                    // A subtotal that differs from price times quantity by more than real_qty *
                    // 0.00005 is replaced by the product rounded to 4 places. For
                    // price 2.5, qty 10 and sub_amt 25.01, the tolerance is 0.0005 and the gap is
                    // 0.01, so sub_amt becomes 25. With qty 0 the tolerance is 0, so any
                    // nonzero gap triggers it. Unless AutoCalcPrice is set, the subtotal was just
                    // recomputed and the gap is zero.
                    decimal tmp = (tmpDetail.sub_amt ?? 0) - (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
                    var tmpnumber = (tmpDetail.real_qty ?? 0) * 0.00005M;
                    if (Math.Abs(tmp) > tmpnumber)
                    {
                        tmpDetail.sub_amt = decimal.Round((tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }

                #region 设置商品规格

                if (set_spec)
                {
                    // First throws if no item row has this item_no; the exception leaves this
                    // method before the base call. The lookup runs once for each row.
                    string box_conn_qty = this.Repository.t_bd_item_info.Where(b => b.item_no == tmpDetail.item_no).First().box_conn_qty;
                    // Only items whose box_conn_qty is exactly the string "0" get their memo
                    // changed; a null value also skips the rewrite.
                    if (box_conn_qty == "0")
                    {
                        string tmpmemo = "";
                        // Keeps the memo text after its first "|" and drops every "|".
                        // "12.00|fragile" gives "fragile". A memo that starts with "|" leaves
                        // tmpmemo empty; a memo with no "|" is kept whole.
                        int index = (tmpDetail.memo ?? "").IndexOf("|");
                        if (index > 0)
                        {
                            tmpmemo = tmpDetail.memo.Substring(index, tmpDetail.memo.Length - index);
                            tmpmemo = tmpmemo.Replace("|", "");
                        }
                        else if (index < 0)
                        {
                            tmpmemo = tmpDetail.memo ?? "";
                        }
                        // With both quantities present, a positive large_qty adds the prefix. For
                        // example, real_qty 24 and large_qty 12 with tmpmemo "fragile" give
                        // "2.00|fragile". A quotient of zero or below leaves the memo untouched.
                        if (tmpDetail.large_qty != null && tmpDetail.real_qty != null)
                        {
                            if (tmpDetail.large_qty > 0 && tmpDetail.real_qty / tmpDetail.large_qty != null)
                            {
                                if (tmpDetail.real_qty / tmpDetail.large_qty > 0)
                                {
                                    tmpDetail.memo = (tmpDetail.real_qty / tmpDetail.large_qty).Value.ToString("f2") + "|" + tmpmemo;
                                }
                            }
                            else
                            {
                                // A large_qty of 0 or less drops any prefix, so "2.00|fragile"
                                // becomes "fragile".
                                tmpDetail.memo = tmpmemo;
                            }
                        }
                        else
                        {
                            // Reached when either quantity is null, and each null is read as 0. So
                            // a null real_qty strips the prefix below, while a null large_qty with
                            // a positive real_qty leaves the memo as it was.
                            decimal small = tmpDetail.large_qty ?? 0;
                            decimal big = tmpDetail.real_qty ?? 0;
                            if (big > 0)
                            {
                                if (small > 0 && big / small > 0)
                                {
                                    tmpDetail.memo = (big / small).ToString("f2") + "|" + tmpmemo;
                                }
                            }
                            else
                            {
                                tmpDetail.memo = tmpmemo;
                            }
                        }
                    }
                }
                #endregion
            }

            // Updated rows get the same subtotal check and memo rewrite as added rows, with the
            // same tolerance and the same quotient prefix.
            foreach (t_pm_sheet_detail tmpDetail in updatedDetails)
            {
                if (!AutoCalcPrice)
                {
                    tmpDetail.sub_amt = (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
                }
                if ((tmpDetail.valid_price ?? 0) > 0)
                {
                    decimal tmp = (tmpDetail.sub_amt ?? 0) - (tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0);
                    var tmpnumber = (tmpDetail.real_qty ?? 0) * 0.00005M;
                    if (Math.Abs(tmp) > tmpnumber)
                    {
                        tmpDetail.sub_amt = decimal.Round((tmpDetail.valid_price ?? 0) * (tmpDetail.real_qty ?? 0), 4, MidpointRounding.AwayFromZero);
                    }
                }

                #region 设置商品规格
                if (set_spec)
                {
                    string box_conn_qty = this.Repository.t_bd_item_info.Where(b => b.item_no == tmpDetail.item_no).First().box_conn_qty;
                    if (box_conn_qty == "0")
                    {
                        string tmpmemo = "";
                        // Same split on the first "|" as for added rows.
                        int index = (tmpDetail.memo ?? "").IndexOf("|");
                        if (index > 0)
                        {
                            tmpmemo = tmpDetail.memo.Substring(index, tmpDetail.memo.Length - index);
                            tmpmemo = tmpmemo.Replace("|", "");
                        }
                        else if (index < 0)
                        {
                            tmpmemo = tmpDetail.memo ?? "";
                        }
                        if (tmpDetail.large_qty != null && tmpDetail.real_qty != null)
                        {
                            if (tmpDetail.large_qty > 0 && tmpDetail.real_qty / tmpDetail.large_qty != null)
                            {
                                if (tmpDetail.real_qty / tmpDetail.large_qty > 0)
                                {
                                    tmpDetail.memo = (tmpDetail.real_qty / tmpDetail.large_qty).Value.ToString("f2") + "|" + tmpmemo;
                                }
                            }
                            else
                            {
                                tmpDetail.memo = tmpmemo;
                            }
                        }
                        else
                        {
                            decimal small = tmpDetail.large_qty ?? 0;
                            decimal big = tmpDetail.real_qty ?? 0;
                            if (big > 0)
                            {
                                if (small > 0 && big / small > 0)
                                {
                                    tmpDetail.memo = (big / small).ToString("f2") + "|" + tmpmemo;
                                }
                            }
                            else
                            {
                                tmpDetail.memo = tmpmemo;
                            }
                        }
                    }
                }
                #endregion
            }

            // Runs after every row adjustment, so the base logic receives the final sub_amt and
            // memo values.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }


        /// <summary>
        /// Returns null for a null DTO. The supplier comes from dto.sup_no, and each call takes a
        /// new sheet number for the "PI" prefix and the operator's branchNo. branch_no is taken
        /// from the DTO while branch_flag comes from branchNo, so the two can differ.
        /// </summary>
        protected override t_pm_sheet_master CreateNewMaster(PIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_pm_sheet_master master = new t_pm_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.voucher_no = dto.voucher_no;
            master.sale_way = dto.sale_way;
            master.sheet_no = _sheetNoSrv.GetSheetNo("PI", branchNo);
            master.branch_flag = branchNo;
            // Every new sheet starts not approved, with order status Not, audit_status "0" and the
            // fixed db_no and trans_no values set below.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = "+";
            master.trans_no = "PI";
            master.audit_status = "0";
            return master;
        }






        /// <summary>
        /// Copies into the DTO returned to the caller the values settled during creation (the
        /// generated sheet_no, time stamp, sheet total and print count) plus the operator id and
        /// name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PIMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }


        /// <summary>
        /// Maps one DTO row to a detail entity for the given sheet. Nullable numbers default to 0
        /// rather than staying null. valid_price is taken from dto.price, and order_qty and
        /// come_num are always set to 0 whatever the DTO holds.
        /// </summary>
        protected override t_pm_sheet_detail CreateDetail(string sheetNo, PIDetailDTO dto)
        {
            t_pm_sheet_detail detail = new t_pm_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = (dto.large_qty == null) ? 0 : dto.large_qty;
            detail.memo = dto.memo;
            detail.real_qty = (dto.real_qty == null) ? 0 : dto.real_qty;
            detail.sale_price = (dto.sale_price == null) ? 0 : dto.sale_price;
            detail.send_qty = (dto.send_qty == null) ? 0 : dto.send_qty;
            detail.sheet_no = sheetNo;
            detail.sub_amt = (dto.sub_amt == null) ? 0 : dto.sub_amt;
            detail.tax = (dto.tax == null) ? 0 : dto.tax;
            detail.valid_price = (dto.price == null) ? 0 : dto.price;
            detail.valid_date = dto.valid_date;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            detail.order_qty = 0;
            detail.come_num = 0;
            detail.package_ratio = (dto.package_ratio == null) ? 0 : dto.package_ratio;

            return detail;
        }

        /// <summary>
        /// 获取修改主表
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Builds a new list on each call. sheet_no, oper_id, branch_flag, approve_flag and
            // audit_status, all set in CreateNewMaster, are not among the listed fields.
            List<Expression<Func<t_pm_sheet_master, object>>> list = new List<Expression<Func<t_pm_sheet_master, object>>>();
            list.Add(e => e.branch_no);
            list.Add(e => e.memo);
            list.Add(e => e.modified_date);
            list.Add(e => e.modified_id);
            list.Add(e => e.order_man);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.pay_date);
            list.Add(e => e.work_date);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.voucher_no);
            list.Add(e => e.sale_way);
            return list;
        }
    }
}
