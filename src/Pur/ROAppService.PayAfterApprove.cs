/*
 * Handles purchase-return detail rows and payment after a sheet is approved. Two
 * RefreshImportDetailDTO overloads work out a detail row's box count, amounts, tax and margin from
 * its quantities and prices; the second overload first merges values from an imported DataRow
 * through column maps. PayMoneyAfterApprove loads the purchase sheet master by number and hands PI
 * and RO sheets to PayMoneyGXAfterApprove, which writes a CP settlement; other sheet types get an
 * RP settlement. Both payment paths insert a settlement master and detail, approve them and raise
 * the sheet's paid_amt inside one database transaction. GetDetails checks its paging arguments and
 * turns a page of stored details into DTOs for a branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// Recomputes each derived amount on a detail row from its stored quantities, prices and
        /// tax rate. Missing numbers count as zero, and a missing spec counts as one, so the box
        /// count then equals the unit quantity.
        /// </summary>
        protected override void RefreshImportDetailDTO(RODetailDTO d)
        {
            // A box_conn_qty of "0" suppresses the box count. Any other value, including null,
            // divides units by spec; for example, real_qty 24 with spec 12 gives large_qty 2.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            // Free units (send_qty) count toward sale value but not toward cost, so the sale total
            // covers both.
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            // Tax is taken out of sub_amt as a rate-inclusive amount: sub_amt 113 at tax 0.13
            // gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax??0) / (1 + (d.tax ?? 0));
            var saleTotaL = d.sale_total ?? 0;
            // Margin rate over sale value. For example, sale_price 10, real_qty 8 and send_qty 2
            // give sale_total 100; price 6 gives sub_amt 48, so avg_rate is 0.52. A zero sale
            // total divides by one instead, which leaves the negated cost.
            d.avg_rate = (saleTotaL - (d.sub_amt ?? 0)) / (saleTotaL == 0 ? 1 : saleTotaL);

            d.send_amt = (d.price ?? 0) * (d.send_qty ?? 0);//赠送金额
        }
        /// <summary>
        /// Applies one imported row to the detail through the column maps, then repeats the same
        /// derivation as the single-argument overload.
        /// </summary>
        protected override void RefreshImportDetailDTO(RODetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var map in columnMaps)
            {
                // Destinations not listed here are ignored. Reading importData[map.source] throws
                // if the row has no such column.
                switch (map.dest)
                {
                    case "send_qty"://赠送数量
                        // Quantities add to what the detail already holds, so several maps or
                        // several imported rows merged into one detail sum up; for example, an
                        // existing 5 plus an imported 3 gives 8.
                        d.send_qty = d.send_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    case "real_qty"://实报数量
                        d.real_qty = d.real_qty.TryDec() + importData[map.source].TryDec();
                        break;
                    case "price": //不含税进价
                        // Price, barcode and dates overwrite instead, so the last mapped value
                        // wins.
                        d.price = importData[map.source].TryDec();
                        break;
                    case "item_barcode": //条码
                        d.item_barcode = importData[map.source].TryStr();
                        break;
                    case "produce_date": //生产日期
                        d.produce_date = importData[map.source].TryDateTime();
                        break;
                    case "valid_date": //有效期
                        d.valid_date = importData[map.source].TryDateTime();
                        break;
                }
            }
            // Same derivation as the other overload; the two must change together.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = 0;
            }
            else
            {
                d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            }
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
            var saleTotaL = d.sale_total ?? 0;
            d.avg_rate = (saleTotaL - (d.sub_amt ?? 0)) / (saleTotaL == 0 ? 1 : saleTotaL);
            d.send_amt = (d.price ?? 0) * (d.send_qty ?? 0);
        }
        /// <summary>
        ///     审核通过后付款
        /// </summary>
        /// <param name="sheet_no">采购单/采购退货单号</param>
        /// <param name="pay_type">付款方式</param>
        /// <param name="pay_way">付款方式</param>
        /// <param name="pay_money">金额</param>
        /// <param name="operId">操作人</param>
        /// <param name="err">错误讯息</param>
        /// <param name="payMoney">实付金额</param>
        /// <returns></returns>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, string pay_way, decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            // payMoney stays 0 on every failure path, so callers can rely on it only when true is
            // returned.
            payMoney = 0;
            // Only pay_type "1" may settle a zero or negative amount; every other type needs a
            // positive amount.
            if (pay_type != "1" && pay_money <= 0)
                return false;

            // SingleOrDefault throws if more than one master shares the number. That happens
            // outside the try, so it reaches the caller instead of err.
            var t_pm_sheet_master = Repository.t_pm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (t_pm_sheet_master == null)
                return false;
            var transType = t_pm_sheet_master.trans_no;
            var signal = 1;
            if (transType == "RO")
            {
                signal = -1;
            }
            //-------------------------------采购单/采购退货单产生正负式结算单，交易单号“CP”--------------------------
            if (transType == "PI" || transType == "RO")
            {
                // PI and RO sheets never reach the RP code below, so signal is always 1 from here
                // on.
                return PayMoneyGXAfterApprove(sheet_no, pay_type, pay_way, pay_money, operId, ref err, out payMoney);
            }

            //有应收，应付款，产生结算单，交易单号“RP”
            var sheetNo = _sheetNoSrv.GetSheetNo("RP", t_pm_sheet_master.branch_no);
            // RP settlement for the remaining sheet types, numbered under the sheet's full branch
            // number and created unapproved first.
            var recpay_master = new t_fm_recpay_master()
            {
                sheet_no = sheetNo,
                trans_no = "RP",
                supcust_no = t_pm_sheet_master.supcust_no,
                settle_date = t_pm_sheet_master.pay_date,
                is_bysheet = "1",
                pay_way = pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                flag_post = "0"
            };
            var recpay_detail = new t_fm_recpay_detail()
            {
                sheet_no = sheetNo,
                voucher_no = t_pm_sheet_master.sheet_no,//采购单的NO
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB"
            };
            recpay_master.sheet_amt = signal * pay_money;
            recpay_detail.sheet_amt = signal * pay_money;
            recpay_detail.sheet_amt_native = signal * pay_money;
            // The insert, the approval and the paid-amount update commit together or not at all.
            var dbContextTransaction = this.Repository.Database.BeginTransaction();
            try
            {
                Repository.Add(recpay_master);
                Repository.Add(recpay_detail);
                // The first save inserts the settlement still unapproved; the second save then
                // records approval and the sheet's new paid total.
                Repository.Save();
                //审核
                recpay_master.approve_flag = "1";
                recpay_master.confirm_man = operId;
                recpay_master.work_date = DateTime.Now;
                // With signal 1 this adds the payment to the running total; for example, paid 50
                // plus 30 gives 80.
                t_pm_sheet_master.paid_amt = Math.Abs((t_pm_sheet_master.paid_amt ?? 0) + (recpay_master.sheet_amt ?? 0));
                Repository.Save();
                dbContextTransaction.Commit();
                // The reported amount is unsigned.
                payMoney = Math.Abs(recpay_master.sheet_amt.Value);
                return true;
            }
            catch (Exception ex)
            {
                // Rollback discards both saves; the error text goes back through err, and payMoney
                // remains 0.
                dbContextTransaction.Rollback();
                err = ex.Message;
                return false;
            }
            finally
            {
                if (dbContextTransaction != null)
                    dbContextTransaction.Dispose();
            }
        }
        /// <summary>
        ///     产生正负式结算单，交易单号“CP”
        /// </summary>
        /// <param name="sheet_no">采购单号</param>
        /// <param name="pay_type">付款方式</param>
        /// <param name="pay_way">付款方式</param>
        /// <param name="pay_money">金额</param>
        /// <param name="operId">操作人</param>
        /// <param name="err">错误讯息</param>
        /// <param name="payMoney">实付金额</param>
        /// <returns></returns>
        public bool PayMoneyGXAfterApprove(string sheet_no, string pay_type, string pay_way, decimal pay_money, string operId, ref string err, out decimal payMoney)
        {
            // Repeats the guard and the master lookup, so the method also works when called
            // directly instead of through PayMoneyAfterApprove.
            payMoney = 0;
            if (pay_type != "1" && pay_money <= 0)
                return false;

            var t_pm_sheet_master = Repository.t_pm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (t_pm_sheet_master == null)
                return false;
            var transType = t_pm_sheet_master.trans_no;
            var signal = 1;
            if (transType == "RO")
            {
                // RO returns are stored as negative settlements; for example, paying 30 on a
                // return records -30.
                signal = -1;
            }

            //有应收，应付款，产生结算单，交易单号“CP”
            var sheetNo = _sheetNoSrv.GetSheetNo("CP", t_pm_sheet_master.branch_no.Substring(0, 4));
            // Numeric fields are zeroed explicitly; sheet_amt is set to the signed payment below.
            var recpay_master = new t_fm_recpay_gx_master()
            {
                sheet_no = sheetNo,
                trans_no = "CP",
                sup_no = t_pm_sheet_master.supcust_no,
                settle_date = t_pm_sheet_master.pay_date,
                pay_way = pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                com_flag = "0",
                branch_flag = t_pm_sheet_master.branch_no.Substring(0, 4),
                branch_no = t_pm_sheet_master.branch_no.Substring(0, 4),
                spare_amt = 0,
                num1 = 0,
                num2 = 0,
                notax_amt = 0,
                tax_amt = 0,
                withtax_amt = 0,
                get_amt = 0,
                get_amt_sub1 = 0,
                get_amt_sub2 = 0,
                get_amt_sub3 = 0,
                sub_amt = 0,
                sheet_amt = 0
            };
            // The detail goes to the same detail table as the RP path. It is tied to the CP master
            // by sheet_no and to the purchase sheet by voucher_no.
            var recpay_detail = new t_fm_recpay_detail()
            {
                sheet_no = sheetNo,
                voucher_no = t_pm_sheet_master.sheet_no,//采购单的NO
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB",
                other_amt = 0
            };
            recpay_master.sheet_amt = signal * pay_money;
            recpay_detail.sheet_amt = signal * pay_money;
            recpay_detail.sheet_amt_native = signal * pay_money;
            // Same two-save pattern as the RP path: insert unapproved, then approve and update the
            // sheet, with one commit.
            var dbContextTransaction = this.Repository.Database.BeginTransaction();
            try
            {
                Repository.Add(recpay_master);
                Repository.Add(recpay_detail);
                Repository.Save();
                //审核
                recpay_master.approve_flag = "1";
                recpay_master.confirm_man = operId;
                recpay_master.work_date = DateTime.Now;
                // The amount of this payment, unsigned again, is added to the paid total, so
                // repeated partial payments of a return accumulate.
                t_pm_sheet_master.paid_amt = (t_pm_sheet_master.paid_amt ?? 0) + signal * (recpay_master.sheet_amt ?? 0);
                Repository.Save();
                dbContextTransaction.Commit();
                // Unsigned, so a return payment stored as -30 reports 30.
                payMoney = Math.Abs(recpay_master.sheet_amt.Value);
                return true;
            }
            catch (Exception ex)
            {
                // Rollback discards both saves; the caller gets the message in err, and payMoney
                // stays 0.
                dbContextTransaction.Rollback();
                err = ex.Message;
                return false;
            }
            finally
            {
                if (dbContextTransaction != null)
                    dbContextTransaction.Dispose();
            }
        }

        /// <summary>
        ///     通过单号 分页
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<RODetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // A null pageIndex or pageSize passes these checks; only a negative index or a
            // non-positive size throws.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var list = new List<RODetailDTO>();
            // total comes from GetInnerDetails, separate from how many rows this page holds.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var results = GetDetailDTO(details, branchNo);
            // Null or empty results give an empty list, so the method never returns null.
            if (results != null && results.Any())
            {
                list.AddRange(results);
            }
            return list;
        }

    }
}
