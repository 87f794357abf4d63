using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Domain.Lantelin.Contract;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class DCAppService : BaseSheetAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, t_im_check_master, t_im_check_detail>
    {
        public override void CreatePosPrintContent(PosPrintDTO printDto, DCMasterDTO master, List<DCDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            // sheet_no, branch_name, item_no and item_name must be non-null here, since Trim is
            // called on them.
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">调出:" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal sumSaleQty = 0;
            foreach (var item in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(item.item_no.Trim()) + "/</td></tr>");
                // Quantities are rounded to two places with banker's rounding, and the total adds
                // the rounded values so it matches the printed lines: 1.005 and 2.335 print as
                // 1.00 and 2.34, total 3.34.
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(item.item_name.Trim()) + "</td><td align=\"right\">" + Math.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + "</td></tr>");
                sumSaleQty += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + sumSaleQty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }

        //生成pos打印字符串中的数据体
        public override string CreateBluetoothPrintContent(DCMasterDTO master, List<DCDetailDTO> details)
        {
            List<byte> bList = new List<byte>();
            BluetoothPrintHelper blue = new BluetoothPrintHelper();
            bList.AddRange(blue.GetText("存货盘点单\n"));
            StringBuilder content = new StringBuilder();
            content.Append(blue.DashLine);
            content.Append("No:" + master.sheet_no + "\n");
            content.Append("调出:" + master.branch_name + "\n");
            content.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            content.Append("审核人:" + master.confirm_manName + "\n");
            content.Append("制单人:" + master.oper_name + "\n");
            // The setting defaults to "0"; only "1" adds the company name line.
            string posCorNameAppendix = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true);
            if (posCorNameAppendix == "1")
            {
                var cslList = Repository.t_sys_customer.ToList();
                // The name comes from the first customer row, or is empty when there are none.
                string cname = cslList.Count > 0 ? cslList[0].name : "";
                content.Append("公司名称:" + cname + "\n");
            }
            content.Append(blue.DashLine);
            bList.AddRange(blue.GetText(content.ToString()));
            decimal sumSaleQty = 0;
            bList.AddRange(blue.GetTwoColumn("货号/品名", "数量\n"));
            foreach (var item in details)
            {
                bList.AddRange(blue.GetText(item.item_no + "/" + item.item_name + "\n"));
                bList.AddRange(blue.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00") + "\n"));
                sumSaleQty += Math.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            bList.AddRange(blue.GetText(blue.DashLine));
            bList.AddRange(blue.GetTwoColumn("合计:", sumSaleQty.ToString() + "\n"));
            bList.AddRange(blue.GetText("备注:" + master.memo + "\n"));
            bList.AddRange(blue.GetText("取货人签名:\n\n\n\n"));
            bList.AddRange(blue.GetText("收货人签名:\n\n\n\n"));
            // The collected printer bytes are returned as UTF-8 text; sequences that are not valid
            // UTF-8 become replacement characters.
            string str = Encoding.UTF8.GetString(bList.ToArray());
            return str;
        }

        /// <summary>
        /// 允许盘点单中出现重复商品
        /// </summary>
        public bool DCRepeatItemAllowed
        {
            // Read from the settings service on every access.
            get { return _crSetSrv.DCRepeatItemAllowed(); }
        }

        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Composes onto the query without running it; the two filters combine as AND when it
            // is enumerated.
            var items2 = items.Where(e => e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P");
            var items3 = items2.Where(e => e.sale_flag != "2");
            return items3;
        }
        
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // && binds tighter than ||, so this fetches items that are neither stock-managed nor
            // combine_sta "1", plus every discontinued item.
            var params_qry = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            var params_lst = params_qry.ToList();

            // With no offending items msg is set empty, which means nothing to report.
            if (params_lst.Count <= 0)
            {
                msg = string.Empty; //不需要提示的返回空
                return true;
            }

            string msgFMt1 = string.Empty;
            string msgFMt2 = string.Empty;
            string msgFMt3 = string.Empty;
            string msgFMt4 = string.Empty;
            msg = string.Empty;
            foreach (var item in params_lst)
            {
                // The branches exclude each other, so an item that fails both checks is listed
                // only under the stock/bundle heading.
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    if (string.IsNullOrWhiteSpace(msgFMt2))
                    {
                        msgFMt2 = "<br>不管理库存并且非捆绑商品：";
                    }
                    // msg carries <br> markup and is shown as HTML, so item numbers are encoded
                    // before they join it.
                    msgFMt2 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(msgFMt4))
                    {
                        msgFMt4 = "<br>已淘汰：";
                    }
                    msgFMt4 += string.Format("{0},", WebUtility.HtmlEncode(item.item_no));
                }
            }
            if (!string.IsNullOrWhiteSpace(msgFMt1))
            {
                msgFMt1 = msgFMt1.Substring(0, msgFMt1.Length - 1);
                msg += msgFMt1 + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgFMt2))
            {
                // Drops the trailing comma: "<br>…：A01,B02," becomes "…A01,B02", then "。" closes
                // the group.
                msgFMt2 = msgFMt2.Substring(0, msgFMt2.Length - 1);
                msg += msgFMt2 + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgFMt3))
            {
                msgFMt3 = msgFMt3.Substring(0, msgFMt3.Length - 1);
                msg += msgFMt3 + "。";
            }
            if (!string.IsNullOrWhiteSpace(msgFMt4))
            {
                msgFMt4 = msgFMt4.Substring(0, msgFMt4.Length - 1);
                msg += msgFMt4 + "。";
            }
            // The result is always true; callers find invalid items only through a non-empty msg.
            return true;
        }

        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is handled the same as an empty one.
            var ittlst = items ?? new List<InnerItemInfo>();

            if (ittlst.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Per-reason messages are given only for a single match; with several matches only the
            // filter below applies.
            if (ittlst.Count == 1)
            {
                var first = ittlst.First();

                if (first.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许盘点！", itemNo);
                    return 0;
                }

                if (first.item_stock != "1" && first.combine_sta != "1" && first.combine_sta != "P")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return 0;
                }

                if (first.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }

            // The return value is the number of usable items; 0 always comes with msg set.
            validItems = ittlst.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            var validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The order of the checks decides which message shows when an item fails more than
            // one.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许盘点！", item.item_no);
                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        protected override Expression<Func<t_im_check_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Keys not handled below keep the base ordering.
            Expression<Func<t_im_check_detail, object>> expr = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "item_no":
                    // Wrapping the key in an anonymous type lets LINQ to Entities order by
                    // value-type columns; casting them to object is not translatable.
                    expr = (e) => new { e.item_no }; break;
                case "real_qty":
                    expr = (e) => new { e.real_qty }; break;
                case "sale_price":
                    expr = (e) => new { e.sale_price }; break;
                case "memo":
                    expr = (e) => new { e.memo }; break;
            }
            return expr;
        }

        protected override Func<DCDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // These sort DTOs in memory, so members can be boxed to object directly; unknown keys
            // keep the base ordering.
            Func<DCDetailDTO, object> expr = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "item_no":
                    expr = (e) => e.item_no; break;
                case "item_subno":
                    expr = (e) => e.item_subno; break;
                case "item_name":
                    expr = (e) => e.item_name; break;
                case "unit_no":
                    expr = (e) => e.unit_no; break;
                case "item_size":
                    expr = (e) => e.item_size; break;
                case "real_qty":
                    expr = (e) => e.real_qty; break;
                case "sale_price":
                    expr = (e) => e.sale_price; break;
                case "sale_total":
                    expr = (e) => e.sale_total; break;
                case "memo":
                    expr = (e) => e.memo; break;
            }
            return expr;
        }
    }
}
