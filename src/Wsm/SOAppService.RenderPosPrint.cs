/*
 * Builds the HTML table body of a POS receipt from sales order detail rows, in four layouts:
 * quantity only, amount only, quantity and amount, and a variant where code/name and quantity
 * share a row. The renderers add to totals passed by ref, so the caller owns and sums them. For
 * the quantity-and-amount layouts, an extra price column appears only when a system setting and
 * the operator's price rights both allow it. The class also maps DTOs to warehouse sheet entities,
 * reads settings through to services, and records an RMB payment in one transaction. It also
 * updates express info and turns an item DataTable into DTOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json;




namespace EVMETOR.ESHOP5.Application.Wsm {
    public partial class SOAppService  {

        /// <summary>
        /// Writes a two-column table with one row for code/name and one right-aligned quantity row
        /// per detail. Gift quantities are shown but never added to total, which is appended to
        /// rather than reset.
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total) {
            //表格 开始 +++
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //表头 开始
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            //表头 结束
            foreach (var detail in details) {
                //数量
                decimal recNum = (detail.real_qty == null ? 0 : detail.real_qty ?? 0);
                //单价
                decimal recPrice = (detail.valid_price == null ? 0 : detail.valid_price ?? 0);
                //金额
                decimal recAmt = (detail.sub_amt == null ? 0 : detail.sub_amt ?? 0);
                //赠品数量
                decimal sendQty = (detail.send_qty == null ? 0 : detail.send_qty ?? 0);
                //货号/品名
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                // Math.Round on a decimal rounds half to even, so 2.345 prints as 2.34 and 2.355
                // as 2.36.
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(recNum), 2).ToString().Trim());
                // Gift text goes inside the same quantity cell and only when positive, so zero or
                // negative gifts print nothing.
                if (sendQty > 0) {
                    sb.AppendFormat("(赠:{0})",Math.Round(Convert.ToDecimal(sendQty),2).ToString().Trim());
                }
                // Closes the cell opened above whether or not gift text was added.
                sb.Append("</td></tr>");
                // Adds the rounded line value, so the total is a sum of rounded figures: two lines
                // of 1.004 give 2.00 here, not 2.01.
                total += Math.Round(Convert.ToDecimal(recNum), 2);
            }
            sb.Append("</table>");

        }

        /// <summary>
        /// Writes a three-column table with a code/name row and a price/amount row per detail. The
        /// total gets the rounded line amount from sub_amt, not price times quantity.
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total) {
            //表格 开始 +++
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //表头 开始
            sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            //表头 结束
            foreach (var detail in details) {
                //单价
                decimal recPrice = (detail.valid_price == null ? 0 : detail.valid_price ?? 0);
                //金额
                decimal recAmt = (detail.sub_amt == null ? 0 : detail.sub_amt ?? 0);
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                // Price spans the first two columns so the amount lands in the third, under the 金额
                // header.
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(Convert.ToDecimal(recPrice), 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(recAmt), 2).ToString().Trim());
                total += Math.Round(Convert.ToDecimal(recAmt), 2);
            }
            sb.Append("</table>");

        }

        /// <summary>
        /// Lays out quantity and amount. It uses four columns with unit price when setting
        /// pi_posprint_add is "1" and the operator has Sale or Cost price rights, and three columns
        /// otherwise. totalQty gets real plus gift quantities; totalAmt gets line amounts.
        /// </summary>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal totalQty, ref decimal totalAmt) {
            //表格 开始 +++
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //表头 开始
            ISysSettingService sysSetting = new SysSettingService();
            // The grant and setting services are created on each call, so rights and the setting
            // are read fresh for every receipt.
            IOperGrantService _opSrv = new OperGrantService();
            List<PriceGrantType> myPriceRightList = _opSrv.GetPriceRights(printDto.CurrentOperId);
            bool _zhuanbie = false; 
            // Either the Sale or the Cost right is enough to show prices.
            if (myPriceRightList.Contains(PriceGrantType.Sale) || myPriceRightList.Contains(PriceGrantType.Cost)) {
                _zhuanbie = true; 
            }
            // The setting defaults to "0" and only the exact string "1" turns the price column on.
            bool formulateTheBill = sysSetting.GetSystemValByVarId("pi_posprint_add", "0", false) == "1" ? true : false;
            // The header chosen here must match the row shape built in the loop, which tests the
            // same two flags.
            if (formulateTheBill && _zhuanbie) {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:25%\" align=\"right\">金额</td></tr>");
            } else {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            }
            
            //表头 结束
            foreach (var detail in details) {
                //数量
                decimal recNum = (detail.real_qty == null ? 0 : detail.real_qty ?? 0);
                //单价
                decimal recPrice = (detail.valid_price == null ? 0 : detail.valid_price ?? 0);
                //金额
                decimal recAmt = (detail.sub_amt == null ? 0 : detail.sub_amt ?? 0);
                //赠品数量
                decimal sendQty = (detail.send_qty == null ? 0 : detail.send_qty ?? 0);
                //货号/品名
                if (formulateTheBill && _zhuanbie) {
                    sb.AppendFormat("<tr><td colspan=\"4\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    // Format arguments are out of order on purpose: the first cell gets {2}, the
                    // gift text or an empty string; then price {0} and quantity {1}, read from
                    // detail.real_qty instead of recNum. The quantity cell stays open for the
                    // closing tag below.
                    sb.AppendFormat("<tr><td>{2}</td><td  align=\"right\">{0}</td><td  align=\"right\">{1}",  Math.Round(recPrice, 2).ToString().Trim(), Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim(),sendQty>0?string.Format( "(赠:{0})",Math.Round(Convert.ToDecimal(sendQty),2).ToString().Trim()):"");
                    // In the four-column layout the gift quantity is always added; a zero gift
                    // adds nothing.
                    totalQty += Math.Round(Convert.ToDecimal(sendQty), 2);
                } else {
                    sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    // The quantity cell spans two columns so the amount still lands in the third
                    // column.
                    sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(recNum), 2).ToString().Trim());
                }
                // The four-column row already carries its gift text, so only the three-column
                // layout appends gifts here.
                if (formulateTheBill && _zhuanbie) {

                }else {
                    if (sendQty > 0) {
                        sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(sendQty), 2).ToString().Trim());
                        // Real 5 with gift 1 adds 6 to totalQty, once this line and the real
                        // quantity below are both counted.
                        totalQty += Math.Round(Convert.ToDecimal(sendQty), 2);
                    }
                }
                
                // Closes the quantity cell left open by either branch above.
                sb.Append("</td>");
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(recAmt), 2).ToString().Trim());
                // Real quantity is added in both layouts, after any gift quantity already counted.
                totalQty += Math.Round(Convert.ToDecimal(recNum), 2);
                totalAmt += Math.Round(Convert.ToDecimal(recAmt), 2);
            }
            sb.Append("</table>");

        }
        /// <summary>
        /// Same rights, setting and totals logic as the quantity-and-amount renderer. The
        /// difference is the three-column layout: code/name and quantity share one row instead of
        /// the name taking a full row. The rights and setting are read before the table opens.
        /// </summary>
        private void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal totalQty, ref decimal totalAmt) {
            ISysSettingService sysSetting = new SysSettingService();
            IOperGrantService _opSrv = new OperGrantService();
            List<PriceGrantType> myPriceRightList = _opSrv.GetPriceRights(printDto.CurrentOperId);
            bool _zhuanbie = false;
            if (myPriceRightList.Contains(PriceGrantType.Sale) || myPriceRightList.Contains(PriceGrantType.Cost)) {
                _zhuanbie = true;
            }
            bool formulateTheBill = sysSetting.GetSystemValByVarId("pi_posprint_add", "0", false) == "1" ? true : false;
            //表格 开始 +++
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //表头 开始
            if (formulateTheBill && _zhuanbie) {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:25%\" align=\"right\">金额</td></tr>");
            } else {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            }
            //表头 结束
            foreach (var detail in details) {
                //数量
                decimal recNum = (detail.real_qty == null ? 0 : detail.real_qty ?? 0);
                //单价
                decimal recPrice = (detail.valid_price == null ? 0 : detail.valid_price ?? 0);
                //金额
                decimal recAmt = (detail.sub_amt == null ? 0 : detail.sub_amt ?? 0);
                //赠品数量
                decimal sendQty = (detail.send_qty == null ? 0 : detail.send_qty ?? 0);
                // The four-column branch matches the other renderer, with the gift text in the
                // first cell of the data row.
                if (formulateTheBill && _zhuanbie) {
                    //货号/品名
                    sb.AppendFormat("<tr><td colspan=\"4\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    sb.AppendFormat("<tr><td>{2}</td><td  align=\"right\">{0}</td><td  align=\"right\">{1}",
                                  Math.Round(recPrice, 2).ToString().Trim(),
                                  Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim(),sendQty>0?string.Format("(赠:{0})",Math.Round(Convert.ToDecimal(sendQty),2).ToString().Trim()):"");
                    // Gift quantity counts toward totalQty here regardless of its sign.
                    totalQty += Math.Round(Convert.ToDecimal(sendQty), 2);
                } else {
                    //货号/品名
                    sb.AppendFormat("<tr><td align=\"left\">{0}/{1}</td>", detail.item_no.Trim(), detail.item_name.Trim());
                    // Code/name sits in the first cell of this row, so the quantity cell takes the
                    // second column without a span.
                    sb.AppendFormat("<td align=\"right\">{0}", Math.Round(Convert.ToDecimal(recNum), 2).ToString().Trim());
                    // Gifts are shown and counted only when positive in this layout.
                    if (sendQty > 0) {
                        sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(sendQty), 2).ToString().Trim());
                        totalQty += Math.Round(Convert.ToDecimal(sendQty), 2);
                    }
                }
                
             
                // Closes the quantity cell opened by whichever branch ran.
                sb.Append("</td>");
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(recAmt), 2).ToString().Trim());
                // Both totals take rounded per-line values, as in the other renderers.
                totalQty += Math.Round(Convert.ToDecimal(recNum), 2);
                totalAmt += Math.Round(Convert.ToDecimal(recAmt), 2);
            }
            sb.Append("</table>");

        }

        /// <summary>
        /// Maps one detail DTO to a sheet detail row bound to sheetNo, with order_qty and come_num
        /// set to zero.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SODetailDTO dto) {
            // large_qty is real_qty divided by spec unless box_conn_qty is exactly "0", in which
            // case the DTO's large_qty is kept. A null or zero spec divides by 1: real 24 with
            // spec 12 gives 2, and with spec 0 gives 24.
            return new t_wm_sheet_detail {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = String.IsNullOrEmpty(dto.box_conn_qty) || dto.box_conn_qty != "0" ? (dto.real_qty ?? 0) / ((dto.spec ?? 0) == 0 ? 1 : dto.spec.Value) : dto.large_qty,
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
                package_ratio = dto.package_ratio
            };
        }

        /// <summary>
        /// Builds an approved master from the DTO, or returns null for a null DTO. The customer
        /// number goes to supcust_no, sale_man to order_man, trans_no is "SO", confirm_man is
        /// operId and work_date is now.
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(SOMasterDTO dto, string operId, string branchNo) {
            if (dto == null) {
                return null;
            }
            var master = new t_wm_sheet_master() {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                delivery_date=dto.delivery_date,
                order_man=dto.sale_man,
                voucher_no = dto.voucher_no,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                car_id=dto.car_id,
                approve_flag = ApproveFlag.Approved,
                pay_way=dto.pay_way,
                trans_no="SO",
                dis_amt=dto.dis_amt,
                other1=dto.other1,
                memo = dto.memo
            };
            return master;
        }


        /// <summary>
        /// These properties call the settings service on every read, with nothing cached, so each
        /// access reflects the stored setting at that moment.
        /// </summary>
        public bool PromptPriceBelowCost {
            get {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }

        public bool Buyerdefault {
            get {
                return _ssSetSrv.Buyerdefault();
            }
        }

        public bool SupcustAsyncVip {
            get {
                return _ssSetSrv.SupcustAsyncVip();
            }
        }

        public bool PromitLessCredit {
            get {
                return _ssSetSrv.PromitLessCredit();
            }
        }

        public bool Iswmusevip {
            get {
                return _ssSetSrv.Iswmusevip();
            }
        }

        public string VipManageByArea {
            get {
                return _ssSetSrv.VipManageByArea();
            }
        }

        public bool SOBySS {
            get {
                return _ssSetSrv.SOBySS();
            }
        }

        public bool PayAfterApprove {
            get {
                return _ssSetSrv.PayAfterApprove();
            }
        }
        /// <summary>
        /// The only property served by the purchase settings service rather than the sales one.
        /// </summary>
        public int PayValidDay {
            get {
                return _poSetSrv.PayValidDay();
            }
        }

        public int SSValidDay {
            get {
                return _ssSetSrv.SSValidDay();
            }
        }

        public bool AutoCalcPrice {
            get {
                return _ssSetSrv.AutoCalcPrice();
            }
        }

        public bool SODisplayPresale {
            get {
                return _ssSetSrv.SODisplayPresale();
            }
        }

        public string ChangeWeiXinSheet {
            get {
                return _ssSetSrv.ChangeWeiXinSheet();
            }
        }

        public string ShowNotPrintStyle {
            get {
                return _ssSetSrv.ShowNotPrintStyle();
            }
        }

        /// <summary>
        /// The exposed name differs from the service call; the value comes from PromptPreStockZero.
        /// </summary>
        public string PreStockQty {
            get {
                return _ssSetSrv.PromptPreStockZero();
            }
        }

        /// <summary>
        /// Inserts the payment master and one RMB detail that points back to the sheet via
        /// voucher_no. It then approves the payment and adds its amount to the sheet's paid_amt. On
        /// any exception it rolls back, puts the message in err and returns false; payMoney is set
        /// only on success.
        /// </summary>
        private bool PayMoneyAfterApproveByRMB(t_wm_sheet_master mst, t_fm_recpay_master pmst, ref string err, ref decimal payMoney) {
            var dtl = new t_fm_recpay_detail {
                sheet_no = pmst.sheet_no,
                voucher_no = mst.sheet_no,
                sheet_amt = pmst.sheet_amt,
                sheet_amt_native = pmst.sheet_amt,
                other_amt = mst.dis_amt,
                discount = 1m,
                chr_selected = "1",
                coin_no = "RMB"
            };
            // One transaction covers both saves, so the inserts and the approval/paid update
            // commit or roll back together.
            var tran = Repository.Database.BeginTransaction();
            try {
                Repository.Add(pmst);
                Repository.Add(dtl);
                // The first save stores the new rows before their approval fields change, and the
                // second save writes those changes with the sheet's paid_amt.
                Repository.Save();
                pmst.approve_flag = "1";
                pmst.confirm_man = pmst.oper_id;
                pmst.work_date = DateTime.Now;
                // Null on either side counts as zero: paid_amt null plus a sheet_amt of 100 gives
                // 100.
                mst.paid_amt = (mst.paid_amt == null ? 0 : mst.paid_amt) + (pmst.sheet_amt == null ? 0 : pmst.sheet_amt);
                Repository.Save();
                tran.Commit();
                payMoney = pmst.sheet_amt.Value;
                return true;
            } catch (Exception e) {
                tran.Rollback();
                err = e.Message;
                return false;
            } finally {
                // The transaction is disposed on every path, after commit or rollback.
                if (tran != null) {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks run in order and the first failure sets err and returns null: an Id below 1, then
        /// a blank express name, then a blank express number. On success only name, number and memo
        /// are written, and the input entity is returned as given.
        /// </summary>
        public SOExpressDTO EditSheetExpress(SOExpressDTO entity, ref string err) {
            if (entity.Id < 1) {
                err = "信息不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName)) {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo)) {
                err = "物流单号必填";
                return null;
            }

            t_wm_express wmSheetExpress = ConvertSOExpressDTO(entity);
            // Only the listed properties are updated, so other columns of the express row keep
            // their stored values.
            List<Expression<Func<t_wm_express, object>>> updateFields = new List<Expression<Func<t_wm_express, object>>>();
            updateFields.Add(e => e.express_name);
            updateFields.Add(e => e.express_no);
            updateFields.Add(e => e.memo);

            Repository.UpdateProperties(wmSheetExpress, updateFields);
            Repository.Save();
            return entity;
        }
        /// <summary>
        /// Copies display fields for a grid and returns null for a null entity.
        /// </summary>
        private SOExpressGridDTO ConvertToSOExpressGridDTO(t_wm_express entity) {
            if (entity == null) return null;
            return new SOExpressGridDTO() {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
        }

        /// <summary>
        /// Ignores the query parameters and always adds a filter excluding sale_flag '1' and '2'.
        /// The leading " and" means it is appended to an existing WHERE clause that defines the
        /// alias bp.
        /// </summary>
        public override string GetExtraWhereSQL(System.Collections.Generic.Dictionary<string, object> dicQueryParams) {
            string sbExtraWhereSQL = " and bp.sale_flag <> '1' and bp.sale_flag <> '2'";
 
            return sbExtraWhereSQL;
        }



        /// <summary>
        /// Produces one DTO per row in table order, so an empty table gives an empty list.
        /// Convert.ToDecimal and Convert.ToInt32 throw on DBNull, so numeric columns must hold
        /// values; cost_amt always starts at zero.
        /// </summary>
        private List<SOItemDTO> ConvertToDTO(System.Data.DataTable data) {
            List<SOItemDTO> items = new List<SOItemDTO>();
            foreach (System.Data.DataRow item in data.Rows) {
                SOItemDTO itemDTO = new SOItemDTO();
                itemDTO.item_no = item["item_no"].ToString();
                itemDTO.item_name = item["item_name"].ToString();
                itemDTO.item_subno = item["item_subno"].ToString();
                itemDTO.item_rem = item["item_rem"].ToString();
                itemDTO.unit_no = item["unit_no"].ToString();
                itemDTO.item_size = item["item_size"].ToString();
                // spec is parsed from the column's string form, so an empty value throws
                // FormatException instead of becoming zero.
                itemDTO.spec = Convert.ToDecimal(item["purchase_spec"].ToString());
                itemDTO.base_price = Convert.ToDecimal(item["base_price"]);
                itemDTO.tax = Convert.ToDecimal(item["sale_tax"]);
                itemDTO.sale_price = Convert.ToDecimal(item["sale_price"]);
                itemDTO.pro_code1 = item["pro_code1"].ToString();
                itemDTO.pro_code2 = item["pro_code2"].ToString();
                itemDTO.pro_code3 = item["pro_code3"].ToString();
                itemDTO.pro_code4 = item["pro_code4"].ToString();
                itemDTO.pro_code5 = item["pro_code5"].ToString();
                itemDTO.pro_code6 = item["pro_code6"].ToString();
                itemDTO.pro_code7 = item["pro_code7"] == null ? "" : item["pro_code7"].ToString(); ;
                itemDTO.pro_code8 = item["pro_code8"] == null ? "" : item["pro_code8"].ToString();
                itemDTO.pro_code9 = item["pro_code9"] == null ? "" : item["pro_code9"].ToString(); ;
                itemDTO.stock_type = item["stock_type"].ToString();
                itemDTO.stock_qty = Convert.ToDecimal(item["stock_qty"]);
                itemDTO.item_clsno = item["item_clsno"].ToString();
                itemDTO.item_brand = item["item_brand"].ToString();
                // cost_price is taken from the avg_cost column.
                itemDTO.cost_price = Convert.ToDecimal(item["avg_cost"]);
                itemDTO.cost_amt = 0;
                itemDTO.main_supcust = item["main_supcust"].ToString();
                itemDTO.product_area = item["product_area"].ToString();
                // valid_days uses Convert.ToInt32, so it takes the full Int32 range.
                itemDTO.valid_days = Convert.ToInt32(item["valid_days"]);
                // not_sale_days passes through Convert.ToInt16, so a value outside -32768..32767
                // throws OverflowException.
                itemDTO.not_sale_days = Convert.ToInt16(item["not_sale_days"]);
                itemDTO.place_no = item["place_no"].ToString();
                itemDTO.place_name = item["place_name"].ToString();
                itemDTO.vip_price = Convert.ToDecimal(item["vip_price"]);
                itemDTO.combine_sta = item["combine_sta"].ToString();
                items.Add(itemDTO);
            }
            return items;
        }
    }
}
