/*
 * Supports a wholesale return sheet (trans_no "RI"). It builds a text receipt for a Bluetooth
 * printer, maps DTOs to sheet entities for approval, and runs the pre-approval steps. The approval
 * members override base-class hooks. CreateDetail and CreateApproveMaster build the entities,
 * GetMasterApproveProperties names the master columns for the update, and
 * DealApproveReturnMasterDTO copies results back onto the DTO. BeforeApprove drops empty rows,
 * stamps an average cost on each row and on a copy row, saves, and runs the combine and optional
 * auto-process checks before the base check. The remaining members read customer contacts, prices,
 * payment defaults and system settings.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {
        /// <summary>
        /// Finds a customer (supcust_flag "C") by number and returns keys sup_addr and sup_tel.
        /// When no row matches, the dictionary is empty, so callers must check Count before
        /// indexing.
        /// </summary>
        public Dictionary<string,string> clientDetail(string custNo)
        {
            var res = new Dictionary<string,string>();
            // The phone value prefers mobile and falls back to sup_tel only when mobile is null or
            // empty. For example, mobile "" and sup_tel "123" gives "123".
            var temp = from a in Repository.t_bd_supcust_info 
                    where a.supcust_no == custNo && a.supcust_flag=="C"
                select new { sup_addr = a.sup_addr,  //地址
                  sup_tel= (string.IsNullOrEmpty(a.mobile))?a.sup_tel:a.mobile} ;//电话

            var result = temp.FirstOrDefault();
            if (result != null)
            {
                // Null values become empty strings, so both keys are present whenever a row is
                // found.
                res.Add("sup_addr",(result.sup_addr??"").ToString());
                res.Add("sup_tel", (result.sup_tel??"").ToString());
            }

            return res;
        }

        /// <summary>
        /// Each printed piece goes through printHelper.GetText into one byte list. Order: heading,
        /// header block between dash lines, column caption, two lines per detail row, totals, then
        /// memo. The bytes are decoded as UTF-8 into the returned string.
        /// </summary>
        public override string CreateBluetoothPrintContent(RIMasterDTO master, List<RIDetailDTO> details)
        {
            var btyes = new List<byte>();
            var printHelper = new BluetoothPrintHelper();//打印对象

            btyes.AddRange(printHelper.GetText("批发退货单" + "\n"));

            var masterDetail = new StringBuilder();
            masterDetail.Append(printHelper.DashLine2);
            masterDetail.Append("No:" + master.sheet_no + "\n");//单据编号
            // An empty voucher_no prints the label followed only by a newline.
            masterDetail.Append("订单号:" + ((string.IsNullOrEmpty(master.voucher_no)) ? "\n" : master.voucher_no.Trim() + "\n"));//对方单号
            // cust_name and cust_no are trimmed with no null check, so the master must carry both.
            masterDetail.Append("客户:" + master.cust_name.Trim() + "\n");//客户


            //2015/11/9 客户信息
            var clientd = clientDetail(master.cust_no.Trim());//客服信息
            // The address and phone lines appear only when clientDetail found a customer row.
            if (clientd.Count > 0)
            {
                masterDetail.Append("客户地址:" + clientd["sup_addr"].ToString().Trim() + "\n");//地址;
                masterDetail.Append("客户电话:" + clientd["sup_tel"].ToString().Trim() + "\n");
            }

            // A null work_date prints an empty value; otherwise the default DateTime text is used.
            masterDetail.Append("审核时间:" + ((!master.work_date.HasValue) ? "" : master.work_date.ToString()) + "\n");//生成日期
            masterDetail.Append("审核人:" + master.confirm_manName + "\n");//操作人
            masterDetail.Append("制单人:" + master.oper_name + "\n");//操作员
            masterDetail.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");//打印时间
            masterDetail.Append(printHelper.DashLine2);
            btyes.AddRange(printHelper.GetText(masterDetail.ToString()));

            // intCount adds both real and gift quantities, and intAmt adds sub_amt. Each value is
            // rounded to 2 places before it is added.
            decimal intAmt = 0, intCount = 0;
            btyes.AddRange(printHelper.GetText("货号/品名\t\t" + "数量".PadLeft(8) + "金额".PadLeft(8) + "\n"));

            foreach (var detail in details)
            {
                // Null quantities, prices and amounts count as zero.
                decimal real_qty = detail.real_qty ?? 0,
                        valid_price = detail.valid_price ?? 0,
                        sub_amt = detail.sub_amt ?? 0,
                        send_qty = detail.send_qty ?? 0;


                btyes.AddRange(printHelper.GetText(detail.item_no + "/" + detail.item_name + "\n"));

                // The quantity text is real_qty rounded to 2 places, with the gift quantity
                // appended in brackets only when send_qty is positive. For example, real 5 and
                // send 1 prints both figures and raises intCount by 6.
                string sss = Math.Round(Convert.ToDecimal(real_qty), 2).ToString();
                if (send_qty > 0)
                {
                    sss += string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                    intCount += Math.Round(Convert.ToDecimal(send_qty), 2);
                }

                // The second line of each row sits under the item name and right-aligns quantity
                // and amount in 10-character fields.
                btyes.AddRange(printHelper.GetText("         \t\t" + sss.PadLeft(10) + Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim().PadLeft(10) + "\n"));

                // The totals use the same rounded values that were printed, so they agree with the
                // rows.
                intCount += Math.Round(Convert.ToDecimal(real_qty), 2);
                intAmt += Math.Round(Convert.ToDecimal(sub_amt), 2);
            }

            btyes.AddRange(printHelper.GetText(printHelper.DashLine2));

            // Total quantity and total amount are right-aligned in 20-character fields after the
            // labels.
            btyes.AddRange(printHelper.GetText("合计数量:" + "\t\t" + intCount.ToString().PadLeft(20).PadLeft(20) + "\n"));
            btyes.AddRange(printHelper.GetText("合计金额:" + "\t\t" + intAmt.ToString().PadLeft(20) + "\n"));
            // A null memo prints as nothing after the label, and blank lines end the receipt.
            btyes.AddRange(printHelper.GetText("备注:" + master.memo + "\n\n\n"));


            var result = Encoding.UTF8.GetString(btyes.ToArray());
            return result;
        }

        /// <summary>
        /// Maps a detail DTO onto an entity for the given sheet. order_qty and come_num are always
        /// zero, whatever the DTO holds.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, RIDetailDTO dto)
        {
            t_wm_sheet_detail item = new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num = 0,//根据那张订单销售出来的    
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
                package_ratio = dto.package_ratio
            };

            return item;
        }

        /// <summary>
        /// A null DTO gives null. Otherwise the approving operator becomes confirm_man, work_date
        /// becomes the current time, approve_flag is set to Approved and trans_no is fixed to "RI".
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,//客户编号
                voucher_no = dto.voucher_no,
                pay_date = dto.pay_date,
                order_man = dto.sale_man,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                oper_id = dto.oper_id,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                car_id = dto.car_id,//驾驶员
                trans_no = "RI",
                pay_way = dto.pay_way,
                other1 = dto.other1,
                memo = dto.memo
            };
        }

        /// <summary>
        /// Writes the approval results back onto the caller's DTO: work date and time stamp from
        /// the saved master, approver id and name, and isApproved = true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, 
            string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;

        }

        /// <summary>
        /// Selects the master properties for the approval update. Fields set in CreateApproveMaster
        /// but not listed here, such as supcust_no or pay_way, are not in this list.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var properties = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            properties.Add(e => e.memo);
            properties.Add(e => e.other1);
            return properties;
        }

        /// <summary>
        /// The steps run in a fixed order. Any step that fails, or any exception, leaves a message
        /// in err and returns false, which stops the approval.
        /// </summary>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                #region 退货保持商品行兼容  2015.09.23

                // Rows with both real_qty and send_qty at zero are removed. If no row is left,
                // approval fails with a message. Otherwise the remaining rows are validated and
                // saved, with the removed rows passed in a separate argument.
                var a = details.Where(x => (x.real_qty == 0 && x.send_qty == 0)).ToList();
                if (a != null && a.Count > 0)
                {
                    foreach (t_wm_sheet_detail b in a)
                    {
                        details.Remove(b);
                    }

                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, a, ref err, null))
                    {
                        return false;
                    }

                    if (!SaveUpdate(master, details, null, a, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                #endregion 退货保持商品行兼容  2015.09.23

                #region 更新批发出库单明细的供应商成本价（记录审核时)

                var detailOrigins = new List<t_wm_sheet_detail_origin>();
                // For each remaining row, GetAvgCost is asked for the branch's cost of that item.
                // First() throws when nothing comes back, and the catch below turns that into err.
                foreach (t_wm_sheet_detail detail in details)
                {
                    var itemNos = new List<string>() { detail.item_no };
                    var itemPrice = GetAvgCost(itemNos, master.branch_no).First();
                    var price = itemPrice.price;
                    detail.cost_price = price;

                    // A copy of each row goes into the origin table, carrying the same cost price
                    // and zero order_qty and come_num.
                    var orgindetail = new t_wm_sheet_detail_origin
                    {
                        flow_id = detail.flow_id,
                        row_id = detail.row_id,
                        item_no = detail.item_no,
                        large_qty = detail.large_qty,
                        order_qty = 0,
                        come_num = 0,//根据那张订单销售出来的    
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
                        cost_price = price,
                        package_ratio = detail.package_ratio,
                        produce_date = detail.produce_date,
                        item_barcode = detail.item_barcode,
                        valid_date = detail.valid_date
                    };

                    detailOrigins.Add(orgindetail);
                }

                // All the copies are added through the repository in one call once the loop ends.
                Repository.Add(detailOrigins);
                #endregion 更新批发出库单明细的供应商成本价（记录审核时)

                //SaveUpdate方法里面执行了.updateQty = Convert.ToInt32(EnumUpdateType.Approved);语句,导致更新商品现存量时只更新了金额  
                //这边只需把审核时改成还原状态，即不更新库存即可 2015.03.30
                if(!SaveUpdate(master, details, null, null, details, operId, branchNo, ref err))//此处特别注意顺序  2015.09.21
                {
                    return false;
                }

                //合单验证
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                //ADD 2015.08.26 批准销售订单需求
                var open = _sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0");
                // The auto-process step runs only when the Open_Auto_Process setting equals "1";
                // "0" is passed as the second argument.
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                // Reached only after every step above has passed; the base class then decides the
                // result.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e1)
            {
                // The exception message is reported through err.
                err = e1.Message;
                return false;
            }
        }

        /// <summary>
        /// Takes the supplier number from queryParams["supplyNo"]. A missing key throws, and a
        /// non-string value fails the cast. The lookup itself is done by GetBasePrice.
        /// </summary>
        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams,
            List<string> itemNos)
        {
            string supCustNo = (string)(dynamic)queryParams["supplyNo"];
            var prices = GetBasePrice(branchNo, supCustNo, itemNos);
            return prices;
        }

        /// <summary>
        /// This and the other boolean or string settings properties below just return the matching
        /// _ssSetSrv value.
        /// </summary>
        public string VipManageByArea
        {
            get
            {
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
                // Both payment properties read the payment row whose pay_way is "RMB" and return
                // "" when that row or its field is missing or empty.
                var item = Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return item != null && !string.IsNullOrEmpty(item.pay_name) ? item.pay_name : "";
            }
        }

        public string DefaultPaywayId
        {
            get
            {
                var item = Repository.t_bd_payment_info.FirstOrDefault(p => p.pay_way == "RMB");
                return item != null && !string.IsNullOrEmpty(item.pay_way) ? item.pay_way : "";
            }
        }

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
    }
}
