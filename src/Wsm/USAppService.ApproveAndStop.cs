/*
 * Runs the approval and stop hooks for this sheet service, and fills price fields for a looked-up
 * item. Before approval, detail rows whose real and send quantities are both zero are dropped. The
 * trimmed sheet is validated and saved, each remaining row is copied into an origin-detail record,
 * and CombineStaToComponent runs. AutoProcessToComponent runs only when the Open_Auto_Process
 * setting is "1", and the base check runs last. For stopping, CreateStopMaster builds a master
 * holding only key and stop fields, GetMasterStopProperties names the three columns to write, and
 * DealStopReturnMasterDTO copies the stop information back into the client DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService


    {
        /// <summary>
        /// 审核前的回调方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A row counts as empty only when real_qty and send_qty are both 0. For example,
                // with rows (5,0), (0,0) and (0,3), only the middle row is removed.
                var moveItems = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (moveItems != null && moveItems.Count > 0)
                {
                    // ToList above took a separate copy of the matches, so removing them from
                    // details here does not disturb this loop.
                    foreach (var item in moveItems)
                    {
                        t_wm_sheet_detail dlItem = item;
                        details.Remove(dlItem);
                    }
                    // If every row was empty, approval fails with a message instead of saving a
                    // sheet with no lines.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows are passed to validation and to SaveUpdate along with the
                    // remaining rows. The stored sheet is therefore brought in line with the
                    // trimmed list before approval continues, and any failure returns false with
                    // err set.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, moveItems, ref err))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, moveItems, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }
                // Each remaining row gets one origin record that copies its quantities, prices and
                // identifiers. order_qty and come_num always start at 0.
                var originDetails = new List<t_wm_sheet_detail_origin>();
                foreach (var m in details)
                {
                    t_wm_sheet_detail dM = m;
                    var tempDetail = new t_wm_sheet_detail_origin
                    {
                        flow_id = dM.flow_id,
                        row_id = dM.row_id,
                        item_no = dM.item_no,
                        large_qty = dM.large_qty,
                        order_qty = 0,
                        come_num = 0,
                        memo = dM.memo,
                        real_qty = dM.real_qty,
                        send_qty = dM.send_qty,
                        sheet_no = dM.sheet_no,
                        sub_amt = dM.sub_amt,
                        tax = dM.tax,
                        valid_price = dM.valid_price,
                        sale_price = dM.sale_price,
                        orgi_price = dM.orgi_price,
                        num1 = dM.num1,
                        cost_price = dM.cost_price,
                        item_barcode = dM.item_barcode,
                        package_ratio = dM.package_ratio
                    };
                    originDetails.Add(tempDetail);
                }
                Repository.Add(originDetails);

                //组合套装处理
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                //加工单据处理
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                // The base check is reached only after every step above has succeeded, because any
                // earlier false return skips it.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {

                // Any exception is turned into a false result, with its message placed in err for
                // the caller.
                err = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// 创建停单表名和表头对象（继承自BaseSheetAppService。具体子类应该重写此方法）
        /// </summary>
        /// <param name="dto">明细表</param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateStopMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            // A null dto yields a null master.
            if (dto == null) return null;
            // Only identity, timestamp and stop fields are filled. cust_no maps to supcust_no and
            // sale_man maps to order_man.
            var st = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                order_man = dto.sale_man,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };
            return st;
        }
        /// <summary>
        /// 获得停单表的指定属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            // These three columns are the ones CreateStopMaster sets besides the key fields.
            return new List<Expression<Func<t_wm_sheet_master, object>>>
            {
                e=>e.order_status,
                e=>e.modified_date,
                e=>e.modified_id
            };
        }
        /// <summary>
        /// 把停单数据返回给客户端
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        protected override void DealStopReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // The modify date and time_stamp come from the master, while the operator id and name
            // come from the caller.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string, which is still passed to the price lookups.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var supcust_no = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var list = GetValidPrice(branchNo, supcust_no, new List<string> { obj.item_no });
            var basePriceItem = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            if (list.Any())
            {
                // Only the first match is used. When there are no matches, obj.price keeps
                // whatever value it already had.
                obj.price = list.First().price;
            }
            if (basePriceItem.Any())
            {
                obj.sale_price = basePriceItem.First().price;
            }

            // Customer prices are looked up with the same branch as the supplier price above.
            var customerNo = queryParams.ContainsKey("customerNo") ? Convert.ToString(queryParams["customerNo"]) : "";
            var customerPriceItem = GetBasePrice(branchNo, customerNo, new List<string> { obj.item_no });
            if (customerPriceItem != null && customerPriceItem.Count > 0)
            {
                obj.base_price = customerPriceItem.First().price;
            }


            // Only rows for this item, for the customer number and flagged "C" are considered. The
            // first match supplies the three price limits.
            if (Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag == "C").Any())
            {
                var supcust_item = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == customerNo && r.supcust_flag == "C").First();
                obj.bottom_price = supcust_item.bottom_price;
                obj.top_price = supcust_item.top_price;
                obj.last_price = supcust_item.last_price;
            }
            else
            {
                // When no such row exists, the limits are reset to 0 rather than left at their
                // earlier values.
                obj.bottom_price = 0;
                obj.top_price = 0;
                obj.last_price = 0;
            }
        }
    }
}
