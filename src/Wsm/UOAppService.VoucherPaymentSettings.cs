/*
 * Adds voucher-detail import, settings properties and post-approval payment to the UO application
 * service. ImportVoucherOrderDetails picks a source table by sheet type and runs a paged query
 * through Repository.Query. It turns the rows into SODetailDTO through a converter, and sheet
 * types it does not handle go to the base class. Most settings properties read a value from
 * _ssSetSrv or _poSetSrv on each access. The two default payway properties look up the payment
 * record whose pay_way is "RMB". PayMoneyAfterApprove builds a t_fm_recpay_master from a sheet
 * master and passes it to one of two settlement methods, which set err and payMoney.
 */
using System;
using System.Collections.Generic;

using System.Linq;

using System.Linq.Expressions;



using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Common;


using EVMETOR.ESHOP5.Domain.Wsm.Contract;

using EVMETOR.ESHOP5.Domain.Pur.Contract;


using EVMETOR.ESHOP5.Domain.Base.Contract;

using EVMETOR.ESHOP5.Domain.Common.Contract;




using EVMETOR.ESHOP5.Domain;

using EVMETOR.ESHOP5.AutoMapper;




using System.ComponentModel.DataAnnotations;

using EVMETOR.ESHOP5.Application.Core;



namespace EVMETOR.ESHOP5.Application.Wsm

{
    public partial class UOAppService



    {






        /// <summary>
        /// Returns one page of detail rows for a voucher, with total set through the query's out
        /// argument; null pageIndex or pageSize are passed to the query unchanged.
        /// </summary>
        public List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, string branchNo, int? pageIndex, int? pageSize, out int total)

        {

            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");

            if (string.IsNullOrEmpty(sheetType)) throw new ArgumentNullException("sheetType");

            // A pageIndex of 0 is accepted, but a pageSize of 0 is rejected.
            if (pageIndex.HasValue && pageIndex.Value < 0)

                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)

                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));



            var result = new List<SODetailDTO>();

            // Starts total at 0; each branch then overwrites it through its query or the base
            // call.
            total = 0;



            if (sheetType == "WO")//微信单，微信订单界面

            {

                // The filter list holds one condition, sheet_no equal to voucherNo, and rows are
                // ordered by flow_id cast to decimal?.
                List<Expression<Func<t_order_bill_weixin, bool>>> whereLambdas = new List<Expression<Func<t_order_bill_weixin, bool>>>();

                whereLambdas.Add(d => d.sheet_no == voucherNo);

                IQueryable<t_order_bill_weixin> order_bill_weixin_list=Repository.Query(whereLambdas, d => (decimal?)d.flow_id,

                    true, pageIndex, pageSize, out total);

                List<SODetailDTO> objList = ConvertVoucher2DetailDTO(order_bill_weixin_list, branchNo);

                // If the converter returns null or an empty list, the caller still gets an empty
                // list rather than null.
                if (objList != null && objList.Count > 0)

                {

                    result.AddRange(objList);

                }

            }

            else if (sheetType == "SS" || sheetType == "SO")

            {

                // Sheet types "SS" and "SO" share the same source, t_wm_sheet_detail_origin, and
                // the same converter variant.
                List<Expression<Func<t_wm_sheet_detail_origin, bool>>> whereLambdas = new List<Expression<Func<t_wm_sheet_detail_origin, bool>>>();

                whereLambdas.Add(d => d.sheet_no == voucherNo);

                IQueryable<t_wm_sheet_detail_origin> sheet_details_list=Repository.Query(whereLambdas, d => (decimal?)d.flow_id,

                    true, pageIndex, pageSize, out total);

                List<SODetailDTO> objList = ConvertVoucher2DetailDTO_Origin(sheet_details_list, branchNo);

                if (objList != null && objList.Count > 0)

                {

                    result.AddRange(objList);

                }

            } 

            else

            {

                // Any other sheet type replaces result with the base overload's return value; that
                // overload takes no sheetType.
                result = base.ImportVoucherOrderDetails(voucherNo, branchNo, pageIndex, pageSize, out total);

            }

            return result;

        }



        #region




        public bool Buyerdefault

        {

            get { return this._ssSetSrv.Buyerdefault(); }

        }



        public string DefaultPaywayName

        {

            get

            {

                // Returns an empty string when no "RMB" record exists or when its pay_name is
                // empty.
                var payment = Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");

                return (payment != null && !string.IsNullOrEmpty(payment.pay_name)) ? payment.pay_name : "";

            }

        }

        public string DefaultPaywayId

        {

            get

            {

                // Because the filter matches pay_way "RMB", this returns either "RMB" or an empty
                // string.
                var payment = Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");

                return (payment != null && !string.IsNullOrEmpty(payment.pay_way)) ? payment.pay_way : "";

            }

        }






        public bool PromitLessCredit

        {

            get { return this._ssSetSrv.PromitLessCredit(); }

        }



        public bool Iswmusevip

        {

            get { return this._ssSetSrv.Iswmusevip(); }

        }



        public string VipManageByArea

        {

            get { return this._ssSetSrv.VipManageByArea(); }

        }



        public bool SOBySS

        {

            get { return this._ssSetSrv.SOBySS(); }

        }







        public bool PayAfterApprove

        {

            get { return this._ssSetSrv.PayAfterApprove(); }

        }



        public int PayValidDay

        {

            get { return this._poSetSrv.PayValidDay(); }

        }









        public bool SODisplayPresale

        {

            get { return this._ssSetSrv.SODisplayPresale(); }

        }



        public string ChangeWeiXinSheet

        {

            get { return this._ssSetSrv.ChangeWeiXinSheet(); }

        }



        public string ShowNotPrintStyle

        {

            get { return this._ssSetSrv.ShowNotPrintStyle(); }

        }



        public string PreStockQty

        {

            // PreStockQty returns the value of PromptPreStockZero.
            get { return this._ssSetSrv.PromptPreStockZero(); }

        }



        #endregion



        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, decimal pay_money, bool rcPay, string operId, ref string err, out decimal payMoney)

        {

            // payMoney stays 0 on every early false return.
            payMoney = 0;

            // Pay type "1" takes its amount from the sheet, so pay_money is ignored. Any other
            // type needs a positive pay_money; for example, type "2" with 0 returns false.
            if (pay_type != "1" && pay_money <= 0)

                return false;

            // SingleOrDefault throws if more than one master shares this sheet_no.
            var sm = this.Repository.t_wm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);

            if (sm == null)

                return false;

            // The new sheet number is prefixed by the first four characters of branch_no, so a
            // branch_no shorter than four characters throws here.
            var sheet_no_rp = this._sheetNoSrv.GetSheetNo("RP", sm.branch_no.Substring(0, 4));

            // An empty pay_way on the master becomes "PTB"; other2 and other1 copy the master's
            // other and other1 fields.
            var recpay = new t_fm_recpay_master()

            {

                sheet_no = sheet_no_rp,

                trans_no = "RP",

                supcust_no = sm.supcust_no,

                settle_date = sm.pay_date,

                is_bysheet = "1",

                pay_way = string.IsNullOrEmpty(sm.pay_way) ? "PTB" : sm.pay_way,

                approve_flag = "0",

                oper_id = operId,

                oper_date = DateTime.Now,

                flag_post = "0",

                other2 = sm.other,

                other1 = sm.other1

            };

            if (pay_type == "1")

            {

                // The sheet amount minus the discount is rounded to 2 places with midpoint away
                // from zero; for example, 100.005 becomes 100.01.
                recpay.sheet_amt = Math.Round(Convert.ToDecimal(sm.sheet_amt - sm.dis_amt), 2, MidpointRounding.AwayFromZero);

            }

            else

            {

                recpay.sheet_amt = pay_money;

            }

            bool result = false;

            // rcPay chooses the settlement method; both receive err and payMoney by ref, and their
            // result is returned as is.
            if (rcPay)

            {

                result = PayMoneyAfterApproveByRC(sm, recpay, ref err, ref payMoney);

            }

            else

            {

                result = PayMoneyAfterApproveByRMB(sm, recpay, ref err, ref payMoney);

            }



            return result;

        }

    }

}
