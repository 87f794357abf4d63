/*
 * Part of the customer return service (code RI) that prints return sheets, maps sheet DTOs to
 * entities and prepares a sheet for approval. Printing looks up the customer's address and phone,
 * then builds the receipt text with each item's quantity and amount and the totals. Approval uses
 * CreateApproveMaster and CreateDetail to build entities and BeforeApprove to drop zero rows, set
 * average cost, write origin rows and save, before handing off to the base class.
 * DealApproveReturnMasterDTO copies the approval result back into the DTO, and the remaining
 * properties read system settings or the default payment method.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 客户退货
    /// 客户退货、申请单是两套单据
    /// Name:RIAppService; Code:RI;
    /// </summary>
    public partial class RIAppService
    {
        /// <summary>
        /// 获取客户详细信息
        /// </summary>
        /// <param name="custNo">客户编号</param>
        /// <returns></returns>
        public Dictionary<string, string> clientDetail(string custNo)
        {
            // Returns an empty dictionary when no customer record matches, and otherwise both keys
            // together, so callers can test Count alone.
            Dictionary<string, string> keyValue = new Dictionary<string, string>();
            // Only records flagged "C" are matched, and mobile wins over sup_tel when it is
            // non-empty: mobile "" with sup_tel "123" yields "123".
            var res = Repository.t_bd_supcust_info.Where(a => a.supcust_no == custNo && a.supcust_flag == "C").Select(a => new
            {
                sup_addr = a.sup_addr,
                sup_tel = (string.IsNullOrEmpty(a.mobile) ? a.sup_tel : a.mobile)
            }).FirstOrDefault();

            if (res != null)
            {
                // Null or empty values are stored as "" so readers can Trim them without a null
                // check.
                keyValue.Add("sup_addr", (res.sup_addr.IsEmpty() ? "" : res.sup_addr).ToString());
                keyValue.Add("sup_tel", (res.sup_tel.IsEmpty() ? "" : res.sup_tel).ToString());
            }
            return keyValue;
        }


        /// <summary>
        /// 蓝牙设备打印
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(RIMasterDTO master, List<RIDetailDTO> details)
        {
            // Each header, item and total segment is turned into bytes by the helper and appended
            // in print order; the bytes are joined into one string at the end.
            List<byte> contentCache = new List<byte>();
            var helper = new EVMETOR.ESHOP5.Common.BluetoothPrintHelper();
            contentCache.AddRange(helper.GetText("批发退货单\n"));

            var sb = new StringBuilder();
            sb.Append(helper.DashLine2);
            sb.Append("No:" + master.sheet_no + "\n");
            // With no voucher number the label is still printed, followed directly by the line
            // break.
            sb.Append("订单号:" + (string.IsNullOrEmpty(master.voucher_no) ? "\n" : master.voucher_no.Trim() + "\n"));
            sb.Append("客户:" + master.cust_name.Trim() + "\n");
            // cust_no and cust_name must be non-null here because Trim is called on them.
            var details_ = this.clientDetail(master.cust_no.Trim());
            if (details_.Count > 0)
            {
                // Both keys are safe to index once Count is above zero, because clientDetail adds
                // them as a pair.
                sb.Append("客户地址:" + details_["sup_addr"].ToString().Trim() + "\n");
                sb.Append("客户电话:" + details_["sup_tel"].ToString().Trim() + "\n");
            }
            // A null work_date prints as an empty value.
            sb.Append("审核时间:" + ((master.work_date == null) ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append("打印时间:" + System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            sb.Append(helper.DashLine2);
            contentCache.AddRange(helper.GetText(sb.ToString()));

            decimal total_qty = 0;
            decimal total_amt = 0;
            contentCache.AddRange(helper.GetText("货号/品名\t\t" + ("数量").PadLeft(8) + ("金额").PadLeft(8) + "\n"));
            foreach (var item in details)
            {
                // Null quantities, prices and amounts count as 0, so a row with no data prints 0
                // and adds nothing to the totals.
                var real_qty = item.real_qty ?? 0;
                var real_price = item.valid_price ?? 0;
                var real_amt = item.sub_amt ?? 0;
                var seld_qty = item.send_qty ?? 0;
                contentCache.AddRange(helper.GetText(item.item_no + "/" + item.item_name + "\n"));
                // Math.Round on a decimal uses banker's rounding, so 2.345 prints as 2.34 and
                // 2.355 as 2.36.
                string qtyString = System.Math.Round(System.Convert.ToDecimal(real_qty), 2) + "";
                // A gift quantity is appended in brackets and counted in the total: real 5 and
                // gift 1 print "5(赠:1)" and add 6 to total_qty.
                if (seld_qty > 0)
                {
                    qtyString = qtyString + string.Format("(赠:{0})", System.Math.Round(System.Convert.ToDecimal(seld_qty), 2) + "".Trim());
                    total_qty = total_qty + System.Math.Round(System.Convert.ToDecimal(seld_qty), 2);
                }
                contentCache.AddRange(helper.GetText("         \t\t" + qtyString.PadLeft(10) + (System.Math.Round(System.Convert.ToDecimal(real_amt), 2) + "" + "".Trim()).PadLeft(10) + "\n"));
                total_qty = total_qty + System.Math.Round(System.Convert.ToDecimal(real_qty), 2);
                // The total amount sums the rounded row amounts and leaves out gift quantities;
                // only the quantity total includes gifts.
                total_amt = total_amt + System.Math.Round(System.Convert.ToDecimal(real_amt), 2);
            }
            contentCache.AddRange(helper.GetText(helper.DashLine2));
            contentCache.AddRange(helper.GetText("合计数量:\t\t" + (total_qty + "").PadLeft(20).PadLeft(20) + "\n"));
            contentCache.AddRange(helper.GetText("合计金额:\t\t" + (total_amt + "").PadLeft(20) + "\n"));
            contentCache.AddRange(helper.GetText("备注:" + master.memo + "\n\n\n"));
            Encoding encode = Encoding.UTF8;
            // The collected bytes are decoded as UTF-8 to form the returned string.
            string content = encode.GetString(contentCache.ToArray());
            return content;
        }

        #region 实现抽象方法
        /// <summary>
        /// 用Master和Detail的DTO构建Model
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, RIDetailDTO dto)
        {
            // order_qty and come_num are always set to 0; the other fields are copied from the
            // DTO, with the sheet number taken from the parameter.
            t_wm_sheet_detail detail = new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num = 0,
                memo = dto.memo,
                real_qty = dto.real_qty,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.valid_price,
                sale_price = dto.sale_price,
                orgi_price = dto.orgi_price,
                num1 = dto.num1,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                valid_date = dto.valid_date,
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio,
            };
            return detail;
        }

        /// <summary>
        /// 用Master和Detail的DTO构建审核Model
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateApproveMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master and no exception.
            if (dto == null) return null;
            // The approve master gets the current time as work_date, the approving operator as
            // confirm_man, the Approved flag and trans_no "RI"; everything else comes from the
            // DTO.
            t_wm_sheet_master sheet = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,//单号
                branch_no = dto.branch_no,//店号
                supcust_no = dto.cust_no,//客户编号
                voucher_no = dto.voucher_no,//订单号
                pay_date = dto.pay_date,//付款日期
                order_man = dto.sale_man,//业务员
                time_stamp = dto.time_stamp,
                confirm_man = operId,//审核人
                oper_id = dto.oper_id,
                work_date = DateTime.Now,//业务日期
                approve_flag = ApproveFlag.Approved,
                car_id = dto.car_id,
                trans_no = "RI",
                pay_way = dto.pay_way,
                other1 = dto.other1,
                memo = dto.memo,
            };
            return sheet;
        }

        /// <summary>
        /// 处理审核后返回信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Writes the approval time, operator, name and time stamp back into the DTO and marks
            // it approved, so the caller sees the post-approval state.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 批准时需要修改的属性列表
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Names the five master columns this override returns for approval; fields such as
            // supcust_no or pay_way set in CreateApproveMaster are not in the list.
            var propertyList = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>
                                   {
                                       e => e.approve_flag,
                                       e => e.confirm_man,
                                       e => e.work_date,
                                       e => e.memo,
                                       e => e.other1,
                                   };
            return propertyList;
        }

        /// <summary>
        /// 产生应收单之前判断单据数据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception below is caught and its message placed in err, so the method reports
            // failure through false and never throws.
            try
            {
                //1、删除整单为0的数据
                var zeroList = details.Where(x => x.real_qty == 0 && x.send_qty == 0)?.ToList();
                if (zeroList != null && zeroList.Count > 0)
                {
                    foreach (var zero in zeroList)
                    {
                        var detailItem = zero;
                        // Rows are removed from the caller's details list itself, so later steps
                        // and the base class see only the remaining rows.
                        details.Remove(detailItem);
                    }
                    // If every row was zero, approval stops here with an error asking for
                    // quantities.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The removed rows go to the validator and SaveUpdate together with the
                    // remaining details, so the stored sheet matches the trimmed list before
                    // origin rows are written.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, zeroList, ref err))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, zeroList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }


                //2、回写单据明细来源表
                var originList = new List<t_wm_sheet_detail_origin>();
                foreach (var dDetail in details)
                {
                    var detailItem = dDetail;
                    // Cost is looked up one item at a time for the master's branch; First throws
                    // if nothing comes back, and the catch below turns that into err.
                    var avgCost = this.GetAvgCost(new List<string> { detailItem.item_no }, master.branch_no).First().price;
                    detailItem.cost_price = avgCost;   //成本价。不取该单进货单的价格，因为有退货、报损可能影响到某一进价，导致商品零售利润分析出来为负
                    // Each origin row copies the detail field by field, with order_qty and
                    // come_num set to 0 and the average cost just computed.
                    var origin = new t_wm_sheet_detail_origin
                    {
                        flow_id = detailItem.flow_id,
                        row_id = detailItem.row_id,
                        item_no = detailItem.item_no,
                        large_qty = detailItem.large_qty,
                        order_qty = 0,
                        come_num = 0,
                        memo = detailItem.memo,
                        real_qty = detailItem.real_qty,
                        send_qty = detailItem.send_qty,
                        sheet_no = detailItem.sheet_no,
                        sub_amt = detailItem.sub_amt,
                        tax = detailItem.tax,
                        valid_price = detailItem.valid_price,
                        sale_price = detailItem.sale_price,
                        orgi_price = detailItem.orgi_price,
                        num1 = detailItem.num1,
                        cost_price = avgCost,
                        package_ratio = detailItem.package_ratio,
                        produce_date = detailItem.produce_date,
                        item_barcode = detailItem.item_barcode,
                        valid_date = detailItem.valid_date,
                    };
                    originList.Add(origin);
                }
                // All origin rows are added in one call once the loop has finished.
                Repository.Add(originList);

                //保存一下已经设置完成本价的到数据库
                if (!SaveUpdate(master, details, null, null, details, operId, branchNo, ref err))
                {
                    return false;
                }

                // 2、回写BU的合并单据明细
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                // 3、如果打开自动加工控制开关，则自动加工
                var openAutoProcess = _sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true);
                // The setting defaults to "0"; auto-processing runs only when it reads exactly
                // "1".
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                // The base BeforeApprove runs last, after all RI-specific steps have succeeded,
                // and its result is returned.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch(Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        #endregion

        #region 重载调用代理方法

        #endregion

        /// <summary>
        /// 会员按大区管理
        /// </summary>
        public string VipManageByArea
        {
            get
            {
                // Each setting property below reads its value from _ssSetSrv each time it is
                // accessed.
                return _ssSetSrv.VipManageByArea();
            }
        }
        public bool Buyerdefault
        {
            get
            {
                return _ssSetSrv.Buyerdefault();
            }
        }
        public string DefaultPaywayName
        {
            get
            {
                // Looks up the payment record whose pay_way is "RMB"; a missing record or empty
                // name gives "".
                var value = base.Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return value == null || string.IsNullOrEmpty(value.pay_name) ? "" : value.pay_name;
            }
        }
        public string DefaultPaywayId
        {
            get
            {
                // Uses the same "RMB" lookup but returns that record's pay_way, or "" when no
                // record exists.
                var value = base.Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return value == null || string.IsNullOrEmpty(value.pay_way) ? "" : value.pay_way;
            }
        }
        /// <summary>
        ///客户同步更新会员信息
        /// </summary>
        public bool SupcustAsyncVip
        {
            get
            {
                return _ssSetSrv.SupcustAsyncVip();
            }
        }
        public bool Iswmusevip
        {
            get
            {
                return _ssSetSrv.Iswmusevip();
            }
        }
        public bool AutoCalcPrice
        {
            get
            {
                return _ssSetSrv.AutoCalcPrice();
            }
        }
        public bool PromptPriceBelowCost
        {
            get
            {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }

    }
}
