/*
 * Builds the HTML tables of a point-of-sale receipt for sale-order lines, and maps sale-order DTOs
 * to and from sheet entities, next to settings, price and item-lookup helpers of the partial
 * service class. Each of the four render methods appends one complete table to a StringBuilder
 * supplied by the caller. Each also adds its line values into totals passed by ref, so the caller
 * owns both the buffer and the running sums across calls. Two of the render methods read the
 * operator's price rights and a system setting to choose between a three-column and a four-column
 * layout. The entity mappers stamp approval data and the current time, and the item helpers turn
 * lookups and database rows into SOItemDTO objects.
 */
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService

    {
        #region 变量
        #endregion
        #region 打印相关函数

        /// <summary>
        /// Appends a two-column table of code/name and quantity, where each detail takes two rows:
        /// one spanning row for item number and name, then the right-aligned quantity with any gift
        /// quantity in brackets. Only real_qty goes into total, so gift quantities are printed but
        /// not counted. A null real_qty prints and counts as 0, and a null item_no or item_name
        /// throws on Trim.
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            // fontSize is inserted as-is into the inline style, so it is expected to carry a CSS
            // unit such as 12px; a bare number is not a valid CSS length.
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");

            foreach (SODetailDTO detail in details)
            {
                // Null values become 0 here, so the formatting and summing below never see null.
                decimal real_qty = detail.real_qty.HasValue ? detail.real_qty.GetValueOrDefault() : 0;
                decimal valid_price = detail.valid_price.HasValue ? detail.valid_price.GetValueOrDefault() : 0;
                decimal sub_amt = detail.sub_amt.HasValue ? detail.sub_amt.GetValueOrDefault() : 0;
                decimal send_qty = detail.send_qty.HasValue ? detail.send_qty.GetValueOrDefault() : 0;



                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(real_qty), 2).ToString().Trim());
                // The gift text goes inside the quantity cell, which is still open and is closed
                // only afterwards, so quantity and gift share one cell, for example "5(赠:1)".
                if (send_qty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                }

                sb.Append("</td></tr>");
                // The rounded value is summed rather than the raw one, so the total matches the
                // printed figures. Math.Round uses banker's rounding by default, so 1.005 prints
                // and counts as 1.00 while 1.015 becomes 1.02.
                total = total + Math.Round(Convert.ToDecimal(real_qty), 2);
            }


            sb.Append("</table>");
        }

        /// <summary>
        /// Appends a price and amount table in which each detail gives a name row spanning three
        /// columns, then a unit-price cell spanning the first two columns and the line amount in
        /// the third. total grows by each rounded sub_amt, and quantities are neither shown nor
        /// counted. A null price or amount shows as 0.
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            foreach (SODetailDTO detail in details)
            {
                decimal valid_price = detail.valid_price.HasValue ? detail.valid_price.GetValueOrDefault() : 0;
                decimal sub_amt = detail.sub_amt.HasValue ? detail.sub_amt.GetValueOrDefault() : 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(Convert.ToDecimal(valid_price), 2).ToString().Trim());
                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                total = total + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }


        /// <summary>
        /// Appends a quantity-and-amount table, adding each line's rounded real and gift quantity
        /// into totalQty and its rounded sub_amt into totalAmt. The layout is fixed once before the
        /// loop. The four-column layout with unit price is used only when the pi_posprint_add
        /// setting is "1" and the operator holds the Appoint or Replace price right; otherwise
        /// three columns are used. Both services are created inside the method, so rights and
        /// setting are read again on every call.
        /// </summary>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal totalQty, ref decimal totalAmt)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");

            ISysSettingService sysService = new SysSettingService();
            IOperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(printDto.CurrentOperId);
            bool isZG = false;
            // Either right alone is enough. An operator with neither right, or with an empty
            // rights list, gets the three-column layout.
            if (rights.Contains(PriceGrantType.Appoint) || rights.Contains(PriceGrantType.Replace))
            {
                isZG = true;
            }
            // Only the exact value "1" enables the price column. Any other returned value,
            // including the "0" passed as the default, leaves it off.
            bool isPosPrint_add = sysService.GetSystemValByVarId("pi_posprint_add", "0", false) == "1";
            if (isPosPrint_add && isZG)
            {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:25%\" align=\"right\">金额</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            }


            foreach (SODetailDTO detail in details)
            {
                decimal real_qty = detail.real_qty.HasValue ? detail.real_qty.GetValueOrDefault() : 0;
                decimal valid_price = detail.valid_price.HasValue ? detail.valid_price.GetValueOrDefault() : 0;
                decimal sub_amt = detail.sub_amt.HasValue ? detail.sub_amt.GetValueOrDefault() : 0;
                decimal send_qty = detail.send_qty.HasValue ? detail.send_qty.GetValueOrDefault() : 0;
                if (isPosPrint_add && isZG)
                {
                    sb.AppendFormat("<tr><td colspan=\"4\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    // In this layout the first cell of the value row holds the gift text, which is
                    // empty when send_qty is 0 or less, followed by the unit price and the
                    // quantity. The quantity cell is left open here and is closed after the
                    // branches, before the amount cell, which gives four cells to match the
                    // header.
                    sb.AppendFormat("<tr><td>{2}</td><td  align=\"right\">{0}</td><td  align=\"right\">{1}", Math.Round(valid_price, 2).ToString().Trim(), Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim(), send_qty > 0 ? string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim()) : "");
                    // Gift quantity is added here without a check. Adding 0 when there is no gift
                    // changes nothing, so both layouts count gifts the same way.
                    totalQty = totalQty + Math.Round(Convert.ToDecimal(send_qty), 2);

                }
                else
                {
                    sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(real_qty), 2).ToString().Trim());
                }
                // The gift text is appended only in the three-column layout, because the
                // four-column layout already placed it in its first cell.
                if (isPosPrint_add && isZG)
                {
                }
                else
                {
                    if (send_qty > 0)
                    {
                        sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                        totalQty = totalQty + Math.Round(Convert.ToDecimal(send_qty), 2);
                    }
                }
                // Closes the quantity cell that both branches left open.
                sb.Append("</td>");

                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                // totalQty ends as the sum of rounded real and gift quantities, so a line of 2
                // with 1 gift adds 3, while totalAmt takes only sub_amt.
                totalQty = totalQty + Math.Round(Convert.ToDecimal(real_qty), 2);
                totalAmt = totalAmt + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }


        /// <summary>
        /// Uses the same rights check, setting, totals and four-column layout as
        /// renderPosPrintQtyAndAmt. It differs in the three-column layout, where code/name,
        /// quantity and amount sit in one row instead of a name row followed by a value row. Here
        /// the rights and setting are read before the table is opened.
        /// </summary>
        private void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal totalQty, ref decimal totalAmt)
        {
            ISysSettingService sysService = new SysSettingService();
            IOperGrantService service = new OperGrantService();
            List<PriceGrantType> rights = service.GetPriceRights(printDto.CurrentOperId);
            bool isZG = false;
            if (rights.Contains(PriceGrantType.Appoint) || rights.Contains(PriceGrantType.Replace))
            {
                isZG = true;
            }
            bool isPosPrint_add = sysService.GetSystemValByVarId("pi_posprint_add", "0", false) == "1";
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            if (isPosPrint_add && isZG)
            {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td  style=\"width:20%\" align=\"right\">单价</td><td  style=\"width:20%\" align=\"right\">数量</td><td  style=\"width:25%\" align=\"right\">金额</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:35%\">货号/品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            }


            foreach (SODetailDTO detail in details)
            {
                decimal real_qty = detail.real_qty.HasValue ? detail.real_qty.GetValueOrDefault() : 0;
                decimal valid_price = detail.valid_price.HasValue ? detail.valid_price.GetValueOrDefault() : 0;
                decimal sub_amt = detail.sub_amt.HasValue ? detail.sub_amt.GetValueOrDefault() : 0;
                decimal send_qty = detail.send_qty.HasValue ? detail.send_qty.GetValueOrDefault() : 0;
                if (isPosPrint_add && isZG)
                {
                    sb.AppendFormat("<tr><td colspan=\"4\">{0}/{1}</td></tr>", detail.item_no.Trim(), detail.item_name.Trim());
                    sb.AppendFormat("<tr><td>{2}</td><td  align=\"right\">{0}</td><td  align=\"right\">{1}", Math.Round(valid_price, 2).ToString().Trim(), Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim(), send_qty > 0 ? string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim()) : "");
                    totalQty = totalQty + Math.Round(Convert.ToDecimal(send_qty), 2);
                }
                else
                {
                    // Name, quantity and amount share a single row here, one cell per header
                    // column and with no colspan.
                    sb.AppendFormat("<tr><td align=\"left\">{0}/{1}</td>", detail.item_no.Trim(), detail.item_name.Trim());
                    sb.AppendFormat("<td align=\"right\">{0}", Math.Round(Convert.ToDecimal(real_qty), 2).ToString().Trim());
                    if (send_qty > 0)
                    {
                        sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                        totalQty = totalQty + Math.Round(Convert.ToDecimal(send_qty), 2);
                    }

                }
                sb.Append("</td>");

                sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                totalQty = totalQty + Math.Round(Convert.ToDecimal(real_qty), 2);
                totalAmt = totalAmt + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }

            sb.Append("</table>");
        }
        #endregion

        /// <summary>
        /// Maps one sale-order detail DTO onto a new sheet detail row under sheetNo. order_qty and
        /// come_num always start at 0, and every other field except large_qty is copied as it is.
        /// </summary>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SODetailDTO dto)
        {
            // large_qty is derived unless box_conn_qty is exactly "0". When box_conn_qty is null,
            // empty or any other value, large_qty is real_qty divided by spec, with a null
            // real_qty read as 0 and a null spec as 1, so 24 units at spec 12 give 2. A spec of 0
            // makes the decimal division throw DivideByZeroException. Only box_conn_qty "0" keeps
            // the DTO's own large_qty.
            t_wm_sheet_detail sodet = new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = (string.IsNullOrEmpty(dto.box_conn_qty)
                             || (dto.box_conn_qty != "0"))
                                ? dto.real_qty.GetValueOrDefault(0)
                                  /
                                  dto.spec.GetValueOrDefault(1)
                                : dto.large_qty,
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

            return sodet;
        }

        /// <summary>
        /// Builds the sheet header written on approval and returns null for a null DTO. It sets the
        /// approved flag, records operId as confirm_man, stamps the current local time as work_date
        /// and sets trans_no to "SO". The customer goes into supcust_no and the salesman into
        /// order_man.
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_wm_sheet_master mst = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                pay_date = dto.pay_date,
                order_man = dto.sale_man,
                voucher_no = dto.voucher_no,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                car_id = dto.car_id,
                approve_flag = ApproveFlag.Approved,
                pay_way = dto.pay_way,
                trans_no = "SO",
                dis_amt = dto.dis_amt,
                other1 = dto.other1,
                memo = dto.memo


            };

            return mst;
        }

        /// <summary>
        /// Copies the approval result back onto the DTO returned to the caller. work_date,
        /// time_stamp and sheet_amt come from the stored master, the confirming operator's id and
        /// name come from the arguments, and isApproved is set true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(
            SOMasterDTO mstDTO
            , t_wm_sheet_master master
            , string operId
            , string operName
            , string branchNo
            , string branchName)
        {
            //master
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// Reads the supplier number from queryParams and passes it, with the branch and item
        /// numbers, to GetBasePrice. A missing supplyNo key throws KeyNotFoundException, a
        /// non-string value throws InvalidCastException, and a null value is passed on as null.
        /// </summary>
        public List<PriceDTO> GetValidBasePrice(string branchNo, System.Collections.Generic.Dictionary<string, object> queryParams, List<string> itemNos)
        {
            string supplyNo = (string)queryParams["supplyNo"];

            List<PriceDTO> prices = GetBasePrice(branchNo, supplyNo, itemNos);

            return prices;
        }

        #region ConfigurationManager
        /// <summary>
        /// Each of these setting properties calls _ssSetSrv on every read, and this class keeps no
        /// cached copy.
        /// </summary>
        public bool PromptPriceBelowCost
        {
            get
            {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }


        public bool SupcustAsyncVip
        {
            get
            {
                return _ssSetSrv.SupcustAsyncVip();
            }
        }







        public int SSValidDay
        {
            get
            {
                return _ssSetSrv.SSValidDay();
            }
        }

        public bool AutoCalcPrice
        {
            get
            {
                return _ssSetSrv.AutoCalcPrice();
            }
        }




        #endregion


        #region 物流

        #region Express



        /// <summary>
        /// Converts an express DTO to its entity. oper_date is always stamped with the current
        /// local time and is not taken from the DTO. A null DTO throws NullReferenceException.
        /// </summary>
        private t_wm_express ConvertSOExpressDTO(SOExpressDTO entity)
        {
            var _entity = new t_wm_express
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now
            };
            return _entity;
        }

        #endregion
        #endregion
        /// <summary>
        /// Ignores the query parameters and returns a fixed fragment that starts with " and", so it
        /// can only follow an existing WHERE condition. The fragment drops rows whose bp.sale_flag
        /// is '1' or '2'. Rows with a NULL sale_flag drop out too, because a &lt;&gt; comparison
        /// with NULL is not true in SQL.
        /// </summary>
        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string extraWhereSQL = " and bp.sale_flag <> '1' and bp.sale_flag <> '2'";


            return extraWhereSQL;
        }

        #region 得到一个指定的商品信息
        /// <summary>
        /// Fills in one item for the order in a fixed sequence: price data for the stock point,
        /// promotion code names, an optional discount into num1, conversion, the fresh-item
        /// quantity, fresh-item handling and a final refresh. num1 is set before the conversion
        /// call and real_qty before FreshItem, so each of those calls receives the value already
        /// set.
        /// </summary>
        private SOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, SOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);

            if (!string.IsNullOrEmpty(discount))
            {
                // Convert.ToDecimal parses the string with the current culture, and a non-numeric
                // discount throws FormatException. An empty or null discount leaves num1 as the
                // earlier steps filled it in.
                itemDTO.num1 = Convert.ToDecimal(discount);
            }

            // The returned object replaces itemDTO, so all later steps and the return value use it
            // rather than the instance passed in.
            itemDTO = Convert2ItemDTO_New(itemDTO);

            // Only an item that is both fresh and weighed takes decFreshQty as its quantity, while
            // decFreshAmt is passed to FreshItem in every case.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }

            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);

            RefreshItemDTO(itemDTO);

            return itemDTO;
        }

        #endregion

        /// <summary>
        /// Builds one SOItemDTO per DataTable row in row order, and an empty table gives an empty
        /// list. Every listed column must exist, or the indexer throws ArgumentException. String
        /// fields turn DBNull into an empty string through ToString, but the numeric conversions
        /// throw InvalidCastException on DBNull, so those columns need values.
        /// </summary>
        private List<SOItemDTO> ConvertToDTO(DataTable data)
        {
            List<SOItemDTO> DTO = new List<SOItemDTO>();
            foreach (DataRow row in data.Rows)
            {
                SOItemDTO cdto = new SOItemDTO();
                cdto.item_no = row["item_no"].ToString();
                cdto.item_name = row["item_name"].ToString();
                cdto.item_subno = row["item_subno"].ToString();
                cdto.item_rem = row["item_rem"].ToString();
                cdto.unit_no = row["unit_no"].ToString();
                cdto.item_size = row["item_size"].ToString();
                // purchase_spec passes through a string before conversion, so it is parsed with
                // the current culture's decimal separator.
                cdto.spec = Convert.ToDecimal(row["purchase_spec"].ToString());
                cdto.base_price = Convert.ToDecimal(row["base_price"]);
                cdto.tax = Convert.ToDecimal(row["sale_tax"]);
                cdto.sale_price = Convert.ToDecimal(row["sale_price"]);
                cdto.pro_code1 = row["pro_code1"].ToString();
                cdto.pro_code2 = row["pro_code2"].ToString();
                cdto.pro_code3 = row["pro_code3"].ToString();
                cdto.pro_code4 = row["pro_code4"].ToString();
                cdto.pro_code5 = row["pro_code5"].ToString();
                cdto.pro_code6 = row["pro_code6"].ToString();
                cdto.pro_code7 = row["pro_code7"] == null ? "" : row["pro_code7"].ToString();
                cdto.pro_code8 = row["pro_code8"] == null ? "" : row["pro_code8"].ToString();
                cdto.pro_code9 = row["pro_code9"] == null ? "" : row["pro_code9"].ToString();
                cdto.stock_type = row["stock_type"].ToString();
                cdto.stock_qty = Convert.ToDecimal(row["stock_qty"]);
                cdto.item_clsno = row["item_clsno"].ToString();
                cdto.item_brand = row["item_brand"].ToString();
                // cost_price is taken from the avg_cost column, while cost_amt always starts at
                // zero and is not read from the row.
                cdto.cost_price = Convert.ToDecimal(row["avg_cost"]);
                cdto.cost_amt = new decimal(0);
                cdto.main_supcust = row["main_supcust"].ToString();
                cdto.product_area = row["product_area"].ToString();
                cdto.valid_days = Convert.ToInt32(row["valid_days"]);
                // not_sale_days is converted straight to short, so values outside the short range
                // throw OverflowException.
                cdto.not_sale_days = Convert.ToInt16(row["not_sale_days"]);
                cdto.place_no = row["place_no"].ToString();
                cdto.place_name = row["place_name"].ToString();
                cdto.vip_price = Convert.ToDecimal(row["vip_price"]);
                cdto.combine_sta = row["combine_sta"].ToString();

                DTO.Add(cdto);
            }
            return DTO;
        }
    }
}
