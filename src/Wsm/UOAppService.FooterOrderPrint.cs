/*
 * Builds the sales-order views for this service: a one-row summary footer for a detail grid, the
 * master records used to update an order or mark it stopped, sort selectors for detail columns,
 * and the text of a receipt for a Bluetooth printer. The footer and receipt each loop over the
 * same detail DTOs and total their quantity and amount fields. Nulls count as zero in the footer,
 * and the receipt rounds each value before adding it. The update and stop builders only map DTO
 * fields onto a t_wm_sheet_master and save nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data;
using System.Net;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        #region GetFooterDTO
        /// <summary>
        /// Returns a one-element list holding the summary row for the given detail rows, whatever
        /// the input. It is labelled through item_no, and each of its numeric fields is the sum of
        /// that field over all rows.
        /// </summary>
        public override List<SODetailDTO> GetFooterDTO(List<SODetailDTO> details)
        {
            List<SODetailDTO> ftList = new List<SODetailDTO>();
            // A null or empty list skips the totals, so the fallback below supplies a bare label
            // row with every amount left unset instead of zero.
            if (details != null && details.Count > 0)
            {
                // Nullable fields are summed with GetValueOrDefault, so a null counts as zero. For
                // example, sale_amt values 10, null and 5.5 give 15.5.
                decimal large_qty = 0, real_qty = 0, send_qty = 0, total_qty = 0, stock_qty = 0,
                    sub_amt = 0, sale_amt = 0, tax_amt = 0, orgi_amt = 0, send_amt = 0, untaxed_income = 0,
                    cost_price = 0, cost_amt = 0;
                foreach (var dtlDto in details)
                {
                    large_qty += dtlDto.large_qty.GetValueOrDefault();
                    real_qty += dtlDto.real_qty.GetValueOrDefault();
                    send_qty += dtlDto.send_qty.GetValueOrDefault();
                    total_qty += dtlDto.total_qty.GetValueOrDefault();
                    stock_qty += dtlDto.stock_qty.GetValueOrDefault();
                    sub_amt += dtlDto.sub_amt.GetValueOrDefault();
                    sale_amt += dtlDto.sale_amt.GetValueOrDefault();
                    tax_amt += dtlDto.tax_amt.GetValueOrDefault();
                    orgi_amt += dtlDto.orgi_amt.GetValueOrDefault();
                    send_amt += dtlDto.send_amt.GetValueOrDefault();
                    untaxed_income += dtlDto.untaxed_income.GetValueOrDefault();
                    cost_price += dtlDto.cost_price.GetValueOrDefault();
                    cost_amt += dtlDto.cost_amt.GetValueOrDefault();
                }
                SODetailDTO ftDto = new SODetailDTO();
                ftDto.item_no = "合计";
                ftDto.large_qty = large_qty;
                ftDto.real_qty = real_qty;
                ftDto.send_qty = send_qty;
                ftDto.total_qty = total_qty;
                ftDto.stock_qty = stock_qty;
                ftDto.sub_amt = sub_amt;
                ftDto.sale_amt = sale_amt;
                ftDto.tax_amt = tax_amt;
                ftDto.orgi_amt = orgi_amt;
                ftDto.send_amt = send_amt;
                ftDto.untaxed_income = untaxed_income;
                ftDto.cost_amt = cost_amt;
                ftList.Add(ftDto);
            }
            // This only fires when the totals branch was skipped, so the list never ends up with
            // two rows.
            if (ftList.Count == 0)
            {
                SODetailDTO ftDto = new SODetailDTO();
                ftDto.item_no = "合计";
                ftList.Add(ftDto);
            }
            return ftList;
        }
        #endregion

        #region 真实业务处理

        /// <summary>
        ///  更新订单
        /// </summary>
        /// <param name="dto">传入的单据信息</param>
        /// <param name="operId">操作员编号</param>
        /// <returns>订单对象</returns>
        protected override t_wm_sheet_master CreateUpdateMaster(SOMasterDTO dto, string operId, string branchNo)
        {

            // The order goes back to not approved on every update, and modified_date comes from
            // the server clock. Note the field renames: cust_no becomes supcust_no and sale_man
            // becomes order_man. trans_no is fixed to "SO" for this service.
            t_wm_sheet_master master = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                dis_amt = dto.dis_amt,
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                car_id = dto.car_id,
                trans_no = "SO",
            };
            return master;
        }
        /// <summary>
        /// A null DTO yields null rather than an exception.
        /// </summary>
        protected override t_wm_sheet_master CreateStopMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            // Only the key, the caller's time_stamp, the modifier and the Stop status are filled
            // in. Everything else stays at its default.
            t_wm_sheet_master master = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };
            return master;
        }
        #endregion



        #region 其他

        /// <summary>
        /// 构建订单详情搜索中的排序  例如  序号，货号 等等
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override Func<SODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base selector is taken first, so any column key not matched below keeps whatever
            // ordering the base class gives.
            Func<SODetailDTO, object> expOrder = base.CreateDetailDTOOrderBy(order);

            // Each case overrides the base result for one column name. The lambda returns the
            // field as object, which lets numeric, date and text columns share one return type.
            switch (order)
            {
                case "sale_price":
                    expOrder = e => e.sale_price;
                    break;
                case "valid_price":
                    expOrder = e => e.valid_price;
                    break;
                case "sale_amt":
                    expOrder = e => e.sale_amt;
                    break;
                case "send_qty":
                    expOrder = e => e.send_qty;
                    break;
                case "send_amt":
                    expOrder = e => e.send_amt;
                    break;
                case "stock_type":
                    expOrder = e => e.stock_type;
                    break;
                case "item_barcode":
                    expOrder = e => e.item_barcode;
                    break;
                case "num1":
                    expOrder = e => e.num1;
                    break;
                case "total_qty":
                    expOrder = e => e.total_qty;
                    break;
                case "orgi_price":
                    expOrder = e => e.orgi_price;
                    break;
                case "orgi_amt":
                    expOrder = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    expOrder = e => e.item_clsno;
                    break;
                case "item_clsname":
                    expOrder = e => e.item_clsname;
                    break;
                case "item_brand":
                    expOrder = e => e.item_brand;
                    break;
                case "item_brandname":
                    expOrder = e => e.item_brandname;
                    break;
                case "main_supcust":
                    expOrder = e => e.main_supcust;
                    break;
                case "product_area":
                    expOrder = e => e.product_area;
                    break;
                case "produce_date":
                    expOrder = e => e.produce_date;
                    break;
                case "valid_date":
                    expOrder = e => e.valid_date;
                    break;
                case "stock_qty":
                    expOrder = e => e.stock_qty;
                    break;
                case "base_price":
                    expOrder = e => e.base_price;
                    break;
                case "presell_qty":
                    expOrder = e => e.presell_qty;
                    break;
                case "valid_days":
                    expOrder = e => e.valid_days;
                    break;
                case "place_no":
                    expOrder = e => e.place_no;
                    break;
                case "place_name":
                    expOrder = e => e.place_name;
                    break;
                case "package_ratio":
                    expOrder = e => e.package_ratio;
                    break;
            }
            return expOrder;
        }
        #endregion

        #region 打印相关

        /// <summary>
        /// Builds the receipt as a byte list through the print helper and then decodes it to a
        /// string. master.cust_name and master.cust_no must not be null, because both are trimmed
        /// directly. details must not be null either, because it is enumerated without a check.
        /// </summary>
        public override string CreateBluetoothPrintContent(SOMasterDTO master, List<SODetailDTO> details)
        {
            List<byte> buffer = new List<byte>();
            BluetoothPrintHelper helper = new BluetoothPrintHelper();
            buffer.AddRange(helper.GetText("批发销售单\n"));

            StringBuilder masterBuilder = new StringBuilder();
            masterBuilder.Append(helper.DashLine2);
            masterBuilder.Append("No:" + master.sheet_no + "\n");
            // An empty voucher_no still writes the label and a newline, so the layout keeps the
            // same number of lines.
            masterBuilder.Append("订单号:" + (string.IsNullOrEmpty(master.voucher_no) ? "\n" : master.voucher_no.Trim() + "\n"));
            masterBuilder.Append("客户:" + master.cust_name.Trim() + "\n");
            // The address and phone lines are printed only when the lookup returns entries. In
            // that case both the sup_addr and sup_tel keys must be present, or the indexer throws
            // KeyNotFoundException.
            Dictionary<string, string> custDetail = this.clientDetail(master.cust_no.Trim());
            if (custDetail.Count > 0)
            {
                masterBuilder.Append("客户地址:" + custDetail["sup_addr"].ToString().Trim() + "\n");
                masterBuilder.Append("客户电话:" + custDetail["sup_tel"].ToString().Trim() + "\n");
            }
            // A missing work_date prints an empty value after the label.
            masterBuilder.Append("审核时间:" + (master.work_date.HasValue ? master.work_date.ToString() : "") + "\n");
            masterBuilder.Append("审核人:" + master.confirm_manName + "\n");
            masterBuilder.Append("制单人:" + master.oper_name + "\n");
            // The setting is read with default "0", and only the exact value "1" turns on the
            // company-name line.
            bool printCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (printCorName)
            {
                // The company name comes from the first t_sys_customer row. If the table is empty,
                // the label prints with no name.
                List<t_sys_customer> customers = this.Repository.t_sys_customer.ToList();
                string corName = customers.Count > 0 ? customers[0].name : "";
                masterBuilder.Append("公司名称:" + corName + "\n");
            }
            masterBuilder.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            masterBuilder.Append(helper.DashLine2);
            buffer.AddRange(helper.GetText(masterBuilder.ToString()));

            decimal real_qty = 0;
            decimal sale_amt = 0;

            // The column header uses a width of 6, while the item rows below use 8.
            buffer.AddRange(helper.GetText("货号/品名\t\t" + "数量".PadLeft(6) + "单价".PadLeft(6) + "金额".PadLeft(6) + "\n"));
            foreach (var dtlDto in details)
            {
                // Null quantity, price, amount and gift values become zero before they are rounded
                // and printed.
                decimal real_qty_ = dtlDto.real_qty ?? 0;
                decimal valid_price_ = dtlDto.valid_price ?? 0;
                decimal sub_amt_ = dtlDto.sub_amt ?? 0;
                decimal send_qty_ = dtlDto.send_qty ?? 0;

                buffer.AddRange(helper.GetText(dtlDto.item_no + "/" + dtlDto.item_name + "\n"));
                // Quantities are rounded to two decimals for display, so 2.345 prints as 2.35
                // under banker's rounding.
                string realqty = Math.Round(Convert.ToDecimal(real_qty_), 2).ToString();
                // A gift quantity is appended to the quantity text and also added to the running
                // total. For example, real_qty 3 with send_qty 1 prints "3(赠:1)" and adds 4 to the
                // total quantity.
                if (send_qty_ > 0)
                {
                    realqty += string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty_), 2).ToString().Trim());
                    real_qty += Math.Round(Convert.ToDecimal(send_qty_), 2);
                }

                // The item line is indented so the numbers sit under the header columns. It shows
                // quantity, then valid_price, then sub_amt, each right-aligned in 8 characters.
                buffer.AddRange(helper.GetText("         \t\t"
                                                + realqty.PadLeft(8)
                                                + Math.Round(Convert.ToDecimal(valid_price_), 2).ToString().Trim().PadLeft(8)
                                                + Math.Round(Convert.ToDecimal(sub_amt_), 2).ToString().Trim().PadLeft(8)
                                                + "\n"));

                // The totals add up the rounded values, so the footer matches the printed lines
                // rather than the raw values.
                real_qty += Math.Round(Convert.ToDecimal(real_qty_), 2);
                sale_amt += Math.Round(Convert.ToDecimal(sub_amt_), 2);
            }

            buffer.AddRange(helper.GetText(helper.DashLine2));
            // The total amount is the sum of sub_amt. The line is labelled as an amount, but no
            // sale_amt field from the rows feeds into it.
            buffer.AddRange(helper.GetText("合计数量:\t\t" + real_qty.ToString().PadLeft(20) + "\n"));
            buffer.AddRange(helper.GetText("合计金额:\t\t" + sale_amt.ToString().PadLeft(20) + "\n"));
            // The memo is followed by three newlines, which feed blank paper past the last printed
            // line.
            buffer.AddRange(helper.GetText("备注:" + master.memo + "\n\n\n"));

            // The collected bytes are decoded as UTF-8 into the returned string.
            return Encoding.UTF8.GetString(buffer.ToArray());
        }
        #endregion
    }
}
