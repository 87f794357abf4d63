using System;
using System.Web;
using System.Data;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Linq.Expressions;
using Newtonsoft.Json;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 业务模块前端页面――存货盘点
    /// 日期：2016.01.20
    /// </summary>
    public class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region Query & Validation & Private

        private ICRSetting _crSetSrv;//存货对账中心配置服务

        /// <summary>
        /// 生成POS打印内容
        /// </summary>
        public override void CreatePosPrintContent(PosPrintDTO printDto, CRMasterDTO master, List<CRDetailDTO> details)
        {
            StringBuilder content = new StringBuilder();
            content.Append("<table border=\"0\"  class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");  //title
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");

            // Trim is called on sheet_no, branch_name, item_no and item_name, so these must be
            // non-null. memo and the person names are encoded without Trim.
            content.Append("<tr><td  colspan=\"2\">No:" + HttpUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">调出:" + HttpUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : HttpUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">审核人：" + HttpUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            content.Append("<tr><td  colspan=\"2\">制单人：" + HttpUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");//明细头
            content.Append("<tr><td  colspan=\"2\">");
            content.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            content.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal real_qty = 0;
            foreach (var item in details)
            {
                content.Append("<tr><td colspan=\"2\">" + HttpUtility.HtmlEncode(item.item_no.Trim()) + "/</td></tr>");//明细内容
                // Each quantity is rounded to 2 places before it is printed and added, so the
                // total matches the printed lines. For example, 1.004 + 1.004 prints 1.00, 1.00
                // and a total of 2.00, where the raw sum 2.008 would show 2.01.
                content.Append("<tr><td>" + HttpUtility.HtmlEncode(item.item_name.Trim()) + "</td><td align=\"right\">" + Decimal.Round(Convert.ToDecimal(item.real_qty), 2).ToString().Trim() + "</td></tr>");
                real_qty += Decimal.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            content.Append("</table>");
            content.Append("</td></tr>");
            content.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");//尾部
            content.Append("<tr><td>合计:</td><td align=\"right\">" + real_qty.ToString() + "&nbsp;</td></tr>");
            content.Append("<tr><td  colspan=\"2\">备注：" + HttpUtility.HtmlEncode(master.memo) + "</td></tr>");
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            content.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            content.Append("</table>");
            printDto.content = content.ToString();
        }

        public override string CreateBluetoothPrintContent(CRMasterDTO master, List<CRDetailDTO> details)
        {
            //字节
            List<byte> content = new List<byte>();
            BluetoothPrintHelper printHelper = new BluetoothPrintHelper();

            content.AddRange(printHelper.GetText("存货盘点单" + "\n"));

            StringBuilder sb = new StringBuilder();
            sb.Append(printHelper.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("调出:" + master.branch_name + "\n");
            sb.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            // The company line is printed only when the system value is "1"; "0" is the default
            // when it is unset. The name comes from the first t_sys_customer row and is empty when
            // the table has no rows.
            var needCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (needCorName)
            {
                var cors = Repository.t_sys_customer.ToList();
                var corName = cors.Count > 0 ? cors[0].name : "";
                sb.Append("公司名称:" + corName + "\n");
            }
            sb.Append(printHelper.DashLine);
            content.AddRange(printHelper.GetText(sb.ToString()));

            decimal real_qty = 0;
            content.AddRange(printHelper.GetTwoColumn("货号/品名", "数量" + "\n"));
            foreach (var item in details)
            {
                content.AddRange(printHelper.GetText(item.item_no + "/" + item.item_name + "\n"));
                content.AddRange(printHelper.GetTwoColumn("", Convert.ToDecimal(item.real_qty).ToString("0.00") + "\n"));
                // The total adds values rounded with Decimal.Round, not the "0.00" strings printed
                // above.
                real_qty += Decimal.Round(Convert.ToDecimal(item.real_qty), 2);
            }
            content.AddRange(printHelper.GetText(printHelper.DashLine));
            content.AddRange(printHelper.GetTwoColumn("合计:", real_qty.ToString() + "\n"));
            content.AddRange(printHelper.GetText("备注:" + master.memo + "\n"));
            content.AddRange(printHelper.GetText("取货人签名:" + "\n\n\n\n"));
            content.AddRange(printHelper.GetText("收货人签名:" + "\n\n\n\n"));

            string str = Encoding.UTF8.GetString(content.ToArray());
            return str;
        }

        /// <summary>
        /// 是否允许商品重复
        /// </summary>
        public bool CRRepeatItemAllowed
        {
            get
            {
                // The value is read from the setting service on every access and is not cached.
                return this._crSetSrv.CRRepeatItemAllowed();
            }
        }

        /// <summary>
        /// 获取有效的商品清单
        /// </summary>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Valid means stock-managed or bundled ("1" or "P") and not discontinued. The query
            // stays IQueryable, so Entity Framework translates both filters.
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// 获取无效的商品清单
        /// </summary>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // The invalid filter is the exact negation of the rule in GetValidQueryableItems: not
            // stock-managed and not bundled ("1" or "P"), or discontinued (sale_flag "2"). Change
            // both filters together so no item lands in both lists or in neither.
            items = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1" && e.combine_sta != "P") || e.sale_flag == "2");
            var ls = items.ToList();
            if (ls.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string item1 = string.Empty;
            string item2 = string.Empty;
            string item3 = string.Empty;
            string item4 = string.Empty;
            msg = string.Empty;
            foreach (var item in ls)
            {
                // An item that fails both rules is listed only under the stock/bundle heading. The
                // else-if means the discontinued heading holds only items that pass the
                // stock/bundle rule.
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    if (string.IsNullOrWhiteSpace(item2))
                    {
                        item2 = "<br>不管理库存并且非捆绑商品：";
                    }
                    // Item numbers are HTML-encoded because msg already carries <br> markup and is
                    // rendered as HTML.
                    item2 += string.Format("{0},", HttpUtility.HtmlEncode(item.item_no));
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(item4))
                    {
                        item4 = "<br>已淘汰：";
                    }
                    item4 += string.Format("{0},", HttpUtility.HtmlEncode(item.item_no));
                }
            }

            if (!string.IsNullOrWhiteSpace(item1))
            {
                item1 = item1.Substring(0, item1.Length - 1);
                msg += item1 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item2))
            {
                // This drops the comma after the last number, e.g. "<br>已淘汰：A01,B02," becomes
                // "<br>已淘汰：A01,B02" and then gets "。".
                item2 = item2.Substring(0, item2.Length - 1);
                msg += item2 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item3))
            {
                item3 = item3.Substring(0, item3.Length - 1);
                msg += item3 + "。";
            }

            if (!string.IsNullOrWhiteSpace(item4))
            {
                item4 = item4.Substring(0, item4.Length - 1);
                msg += item4 + "。";
            }

            // This returns true on every path, so callers tell invalid items apart from valid ones
            // only by a non-empty msg.
            return true;
        }

        /// <summary>
        /// 校验商品是否有效
        /// </summary>
        /// <param name="itemNo">传入的商品编码，可以是原编码，可以是子编码，可以是厂商编码</param>
        /// <returns>
        /// 返回值<=0时，表示商品不存在
        /// 返回值=1时，表示存在且仅有一个（包括原编码和厂商编码任一匹配一个）
        /// 返回>1时，表示当前商品编码一对多，需要重新选择确认
        /// </returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it gets the "does not exist" message and 0.
            items = items ?? new List<InnerItemInfo>();

            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // Only a single match gets a specific reason. Status, then stock/bundle, then
            // discontinued are checked, and the first failure sets msg. With several matches,
            // status is not checked, and only the sale and stock/bundle rules filter the list.
            if (items.Count == 1)
            {
                var item1 = items.First();
                if (item1.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许盘点！", itemNo);
                    return 0;
                }
                if (item1.item_stock != "1" && item1.combine_sta != "1" && item1.combine_sta != "P")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", itemNo);
                    return 0;
                }
                if (item1.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // validItems stays empty on every path that returns 0. A count above 1 tells the
            // caller the code matched several items.
            validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList();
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

        /// <summary>
        /// This applies the same three checks, in the same order and with the same messages, as the
        /// single-match branch of ValidateItems. Keep the two in step.
        /// </summary>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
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
            // The base expression is kept for any column not listed, including a null order. Only
            // these four columns get a query-side sort here.
            var orderby = base.CreateDetailOrderByExpression(order);

            switch (order)
            {
                case "item_no":
                    orderby = e => new { e.item_no };
                    break;
                case "real_qty":
                    orderby = e => new { e.real_qty };
                    break;
                case "sale_price":
                    orderby = e => new { e.sale_price };
                    break;
                case "memo":
                    orderby = e => new { e.memo };
                    break;
            }

            return orderby;
        }

        /// <summary>
        /// This sorts DTOs in memory and covers more columns than the query-side sort. Column names
        /// must match case exactly, otherwise the base ordering is kept.
        /// </summary>
        protected override Func<CRDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            var orderby = base.CreateDetailDTOOrderBy(order);

            switch (order)
            {
                case "item_no":
                    orderby = e => e.item_no;
                    break;
                case "item_subno":
                    orderby = e => e.item_subno;
                    break;
                case "item_name":
                    orderby = e => e.item_name;
                    break;
                case "unit_no":
                    orderby = e => e.unit_no;
                    break;
                case "item_size":
                    orderby = e => e.item_size;
                    break;
                case "item_brandname":
                    orderby = e => e.item_brandname;
                    break;
                case "real_qty":
                    orderby = e => e.real_qty;
                    break;
                case "sale_price":
                    orderby = e => e.sale_price;
                    break;
                case "sale_total":
                    orderby = e => e.sale_total;
                    break;
                case "memo":
                    orderby = e => e.memo;
                    break;
            }
            return orderby;
        }
        #endregion
    }
}
