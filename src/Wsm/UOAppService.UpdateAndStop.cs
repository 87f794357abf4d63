/*
 * Overrides base-class hooks of a partial service class for warehouse sheets. Two hooks return
 * expression lists that name the master and detail columns this class lists for updating, and
 * another names the master columns it lists for stopping. After an update save, the class adds
 * nothing of its own and defers to the base. After a stop, it fills the returned master DTO from
 * the sheet master and the operator arguments.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        /// <summary>
        /// Each call builds a new list of property selectors. Each selector returns object, so
        /// value-type members are boxed and fit the shared Func signature.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_master, object>>> result = new List<Expression<Func<t_wm_sheet_master, object>>>();
            result.Add(e => e.branch_no);
            result.Add(e => e.memo);
            result.Add(e => e.modified_date);
            result.Add(e => e.modified_id);
            result.Add(e => e.order_man);
            result.Add(e => e.sheet_amt);
            result.Add(e => e.supcust_no);
            result.Add(e => e.pay_date);
            result.Add(e => e.car_id);
            result.Add(e => e.pay_way);
            result.Add(e => e.other1);
            result.Add(e => e.dis_amt);
            result.Add(e => e.voucher_no);
            result.Add(e => e.discount);
            return result;
        }


        /// <summary>
        /// Unlike the master list, this list also includes the key-like fields sheet_no and row_id
        /// alongside the quantity, price and date values.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_detail, object>>> result = new List<Expression<Func<t_wm_sheet_detail, object>>>();

            result.Add(e => e.item_no);
            result.Add(e => e.large_qty);
            result.Add(e => e.memo);
            result.Add(e => e.order_qty);
            result.Add(e => e.orgi_price);
            result.Add(e => e.num1);
            result.Add(e => e.valid_price);
            result.Add(e => e.real_qty);
            result.Add(e => e.row_id);
            result.Add(e => e.sale_price);
            result.Add(e => e.send_qty);
            result.Add(e => e.sheet_no);
            result.Add(e => e.sub_amt);
            result.Add(e => e.tax);
            result.Add(e => e.memo1);
            result.Add(e => e.memo2);
            result.Add(e => e.produce_date);
            result.Add(e => e.valid_date);
            result.Add(e => e.item_barcode);
            result.Add(e => e.cost_price);
            return result;
        }


        /// <summary>
        /// Adds no steps of its own and passes every argument, including err by reference, straight
        /// to the base, returning its result.
        /// </summary>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }


        /// <summary>
        /// Lists only three columns, order_status and the two modification stamps, so other master
        /// fields are not among those named for a stop.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            return new List<Expression<Func<t_wm_sheet_master, object>>>()
            {
                  e => e.order_status,
                  e => e.modified_date,
                  e => e.modified_id,
            };
        }

        /// <summary>
        /// 处理终止的返回
        /// </summary>
        protected override void DealStopReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Date and time_stamp come from the master entity, while modify_id and modify_name
            // come from the operator arguments.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
    }
}
