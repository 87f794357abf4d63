/*
 * Reads a voucher's detail lines one page at a time and converts them to SODetailDTO lists,
 * choosing the source table by sheet type and otherwise deferring to the base class. Two
 * properties look up the payment record whose pay_way is "RMB" and return its name or its code.
 * PayMoneyAfterApprove loads an approved sheet master, numbers and fills a receipt/payment master
 * from it, sets its amount, then hands both to one of two payment routines chosen by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
        public List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            #region Check arguments

            // voucherNo and sheetType must be non-empty, while either paging argument may be
            // omitted as null.
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex",
                    string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize",
                    string.Format(Message.ArgOutOfRange, ">0"));

            #endregion

            var result = new List<SODetailDTO>();
            // Assigning total up front satisfies the out parameter, and every branch below then
            // overwrites it.
            total = 0;
            // "WO" reads t_order_bill_weixin, "SS" and "SO" read t_wm_sheet_detail_origin, and any
            // other value, e.g. "XX", goes to the base implementation.
            if (sheetType == "WO")
            {
                var predicates = new List<Expression<Func<t_order_bill_weixin, bool>>> {
                    d=>d.sheet_no == voucherNo
                };
                var details = Repository.Query<t_order_bill_weixin, decimal?>(predicates,
                    d => d.flow_id,
                    true, pageIndex, pageSize, out total);
                var dtos = ConvertVoucher2DetailDTO(details, branchNo);
                // A null or empty conversion leaves result as an empty list rather than null.
                if (dtos != null && dtos.Count > 0)
                {
                    result.AddRange(dtos);
                }
            }
            else if (sheetType == "SS" || sheetType == "SO")
            {
                var predicates = new List<Expression<Func<t_wm_sheet_detail_origin, bool>>> {
                    d=>d.sheet_no == voucherNo
                };

                var details = Repository.Query<t_wm_sheet_detail_origin, decimal?>(predicates,
                    d => d.flow_id,
                    true, pageIndex, pageSize, out total);
                var dtos = ConvertVoucher2DetailDTO_Origin(details, branchNo);
                if (dtos != null && dtos.Count > 0)
                {
                    result.AddRange(dtos);
                }
            }
            else
            {
                // Here the base call replaces result and supplies total itself.
                result = base.ImportVoucherOrderDetails(voucherNo, branchNo, pageIndex, pageSize, out total);
            }
            return result;
        }

        public string DefaultPaywayName
        {
            get
            {
                // The lookup runs on every access and yields "" when no row matches or the name is
                // empty.
                t_bd_payment_info paymentDefault = this.Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return (paymentDefault != null && !string.IsNullOrEmpty(paymentDefault.pay_name)) ? paymentDefault.pay_name : "";
            }
        }

        public string DefaultPaywayId
        {
            get
            {
                // This returns the matched pay_way itself, so the value is either "RMB" or "".
                t_bd_payment_info paymentDefault = this.Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return (paymentDefault != null && !string.IsNullOrEmpty(paymentDefault.pay_way)) ? paymentDefault.pay_way : "";
            }
        }


        /// <summary>
        /// 审核后收款
        /// </summary>
        /// <param name="pay_type">1 全单折现 2 自行录入</param>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, decimal pay_money, bool rcPay, string operId, ref string err, out decimal payMoney)
        {
            payMoney = new decimal(0);
            // pay_type "1" ignores pay_money; any other type with a zero or negative amount
            // returns false without setting err.
            if (pay_type != "1" && pay_money <= new decimal(0)) return false;
            // SingleOrDefault throws if more than one master shares this sheet_no.
            var SOmaster = Repository.t_wm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (null == SOmaster) return false;

            // branch_no needs at least four characters, or Substring throws before anything is
            // built.
            var payNo = _sheetNoSrv.GetSheetNo("RP", SOmaster.branch_no.Substring(0, 4));

            var payMaster = new t_fm_recpay_master
            {
                sheet_no = payNo,
                trans_no = "RP",
                supcust_no = SOmaster.supcust_no,
                settle_date = SOmaster.pay_date,
                is_bysheet = "1",
                pay_way = string.IsNullOrEmpty(SOmaster.pay_way) ? "PTB" : SOmaster.pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                flag_post = "0",
                other2 = SOmaster.other,
                other1 = SOmaster.other1
            };
            if (pay_type == "1")
            {
                // The amount is sheet total minus discount, rounded half away from zero, e.g.
                // 100.125 − 0 gives 100.13, not 100.12.
                payMaster.sheet_amt = Math.Round(Convert.ToDecimal(SOmaster.sheet_amt - SOmaster.dis_amt), 2, MidpointRounding.AwayFromZero);
            }
            else
            {
                // A caller-supplied amount is used unrounded.
                payMaster.sheet_amt = pay_money;
            }

            var ret = false;
            // Either routine may set err and payMoney; payMoney stays 0 unless the chosen routine
            // changes it.
            if (rcPay)
            {
                ret = PayMoneyAfterApproveByRC(SOmaster, payMaster, ref err, ref payMoney);
            }
            else
            {
                ret = PayMoneyAfterApproveByRMB(SOmaster, payMaster, ref err, ref payMoney);
            }
            return ret;
        }
    }
}
