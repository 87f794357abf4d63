/*
 * Extends SSAppService's approval and stop hooks and its price lookup for reference items.
 * BeforeApprove drops detail rows whose real and sent quantities are both zero and saves that
 * change. It then snapshots the remaining rows as origin records, runs component combining and,
 * when a system setting is on, automatic processing, before handing over to the base approval. The
 * stop hooks build a minimal master marked Stop, limit which columns the stop writes, and copy
 * modifier data back to the DTO. UpdatePriceInfoForReferenceInfo fills purchase, sale, customer
 * base and customer limit prices from the query parameters.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService

    {
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A row is dropped only when both real_qty and send_qty are 0; a row with real_qty
                // 0 and send_qty 2 is kept.
                var zeroDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (zeroDetails != null && zeroDetails.Count > 0)
                {
                    foreach (var detail in zeroDetails)
                    {
                        // This removes rows from the caller's own list, so every later step and
                        // base.BeforeApprove see only the remaining rows.
                        details.Remove(detail);
                    }
                    // If every row had zero quantities, approval fails with an error message
                    // instead of approving an empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows go to validation and SaveUpdate as their own argument,
                    // apart from the remaining rows, so the removal is saved before approval goes
                    // on; any failure returns false with err set by the callee.
                    var flag = SheetValidator.ValidateBeforeUpdateSave(master, details,null,null, zeroDetails, ref err);
                    if (!flag)
                    {
                        return flag;
                    }
                    var flag1 = this.SaveUpdate(master, details, null, zeroDetails, null, operId, branchNo, ref err);
                    if (!flag1)
                    {
                        return flag1;
                    }
                }
                // Each remaining row is copied into an origin record with order_qty and come_num
                // set to 0, keeping the quantities and prices as they stood at approval.
                List<t_wm_sheet_detail_origin> list = new List<t_wm_sheet_detail_origin>();
                foreach (t_wm_sheet_detail detail in details)
                {
                    t_wm_sheet_detail_origin model = new t_wm_sheet_detail_origin()
                    {
                        flow_id = detail.flow_id,
                        row_id = detail.row_id,
                        item_no = detail.item_no,
                        large_qty = detail.large_qty,
                        order_qty = 0,
                        come_num = 0,
                        memo = detail.memo,
                        real_qty = detail.real_qty,
                        send_qty = detail.send_qty,
                        sheet_no = detail.sheet_no,
                        sub_amt = detail.sub_amt,
                        tax = detail.tax,
                        valid_price = detail.valid_price,
                        sale_price = detail.sale_price,
                        orgi_price = detail.orgi_price,
                        num1 = detail.num1,
                        cost_price=detail.cost_price
                        ,item_barcode=detail.item_barcode
                        ,package_ratio=detail.package_ratio
                    };
                    list.Add(model);
                }
                this.Repository.Add<t_wm_sheet_detail_origin>(list);

                // A failure here, or in automatic processing below, ends approval before the base
                // method runs, with err set by the callee.
                if (!CombineStaToComponent(master, details, ref err))
                    return false;

                // The setting defaults to "0" when absent; only the value "1" turns on automatic
                // processing.
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result, with its message in err.
                err = ex.Message;
                return false;
            }
        }

        #region 终止单据相关

        protected override t_wm_sheet_master CreateStopMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master instead of throwing.
            if (dto != null)
            {
                // Only the key, customer, date, staff, time_stamp and modification fields are set;
                // time_stamp comes from the DTO unchanged.
                return new t_wm_sheet_master
                {
                    sheet_no = dto.sheet_no,
                    branch_no=dto.branch_no,
                    supcust_no = dto.cust_no,
                    valid_date = dto.valid_date,
                    order_man = dto.sale_man,
                      time_stamp=dto.time_stamp,
                    modified_id = operId,
                    modified_date = DateTime.Now,
                    order_status = Domain.Core.OrderStatus.Stop,
                };
            }
            else
                return null;
        }

        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // A stop writes only these three columns, so the mostly empty master built by
            // CreateStopMaster does not overwrite other stored fields.
            return new List<Expression<Func<t_wm_sheet_master, object>>>()
                {
                    e => e.order_status,
                    e => e.modified_date,
                    e => e.modified_id
                };
        }

        protected override void DealStopReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The modification date and time_stamp come from the master, while the modifier id is
            // taken from operId.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        #endregion
        
        /// <summary>
        /// 更新商品在该业务下的价格信息
        /// </summary>
        /// <param name="obj">商品参考信息</param>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="queryParams">订单主体参数</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj
            , string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty string rather than an exception; the same holds for
            // supplyNo and customerNo.
            var operateObjNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> price = GetValidPrice(operateObjNo, supplyNo, new List<string>() { obj.item_no });
            List<PriceDTO> sale_price = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            // Only the first match is used; with no match, the existing obj.price is left as it
            // was.
            if (price.Any())
            {
                obj.price = price.First().price;
            }
            if (sale_price.Any())
            {
                obj.sale_price = sale_price.First().price;
            }
            var customerNo = queryParams.ContainsKey("customerNo") ? Convert.ToString(queryParams["customerNo"]) : "";
            List<PriceDTO> customerprices = GetBasePrice(operateObjNo, customerNo, new List<string>() { obj.item_no });
            if (customerprices != null && customerprices.Count > 0)
            {
                obj.base_price = customerprices.First().price;
            }
            // Limit prices come from the item's row for this customer with supcust_flag "C"; if
            // several rows match, only the first is used.
            var itemsConstraintprice = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag == "C");
            if (itemsConstraintprice.Any())
            {
                var constraintprice = itemsConstraintprice.First();

                    obj.bottom_price = constraintprice.bottom_price;
                    obj.top_price = constraintprice.top_price;
                    obj.last_price = constraintprice.last_price;
            }
            else
            {
                // With no matching row, all three limits are reset to 0 instead of keeping earlier
                // values.
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
            }
        }
    }
}
