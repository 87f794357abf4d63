/*
 * Filters branch-area rows and projects them into a list of branch-area DTOs. It also builds
 * optional area filters from a `type` query parameter and renders a combination/split sheet as an
 * HTML receipt table stored on the print DTO. Item queries are split into valid items and invalid
 * items; the invalid ones are reported as an HTML-formatted message grouped by reason.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;


using EVMETOR.ESHOP5.Entity;
using Gma.QrCodeNet.Encoding;



namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单  
    /// </summary>
    public partial class CSAppService
    {
        #region 导出支所对应
        /// <summary>
        /// 导出支所对应
        /// </summary>
        /// <param name="query">数据源</param>
        /// <param name="queryParams">查询参数</param>
        /// <returns></returns>
        public virtual List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // Each parameter value is treated dynamically and converted through its own
            // ToObject<string> method; a missing key becomes an empty string.
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";

            if (!string.IsNullOrEmpty(type))
            {
                // Type "1" with no pid restricts the result to root areas, whose parent is null or
                // empty; type "1" with a pid falls through to the child filter below.
                if ("1".Equals(type) && string.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                }
            }

            // A non-empty pid restricts rows to direct children of that parent, whatever the type
            // is.
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the entity rows before projection, so duplicate rows are removed
            // only when the whole row matches; the name is shown as "[code]name", e.g.
            // "[01]North".
            var queryResult = query.Distinct().Select(c => new BranchAreaDTO()
           {
               id = c.branch_clsno.Trim(),
               name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
               pid = c.branch_cls_parent.Trim()
           });

            return queryResult.ToList();
        }
        #endregion

        #region CreateBranchAreaWhereExpression
        public virtual List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>> whereExpressionList = new List<System.Linq.Expressions.Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";

            // A filter is added only for type "0", an area caller and a non-blank area number; in
            // any other case the list comes back empty.
            if ("0".Equals(type))
            {
                if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
                {
                    // The lambda captures areaNo, so Trim runs again when the query provider
                    // evaluates the expression.
                    whereExpressionList.Add(p => p.branch_clsno == areaNo.Trim());
                }
            }

            return whereExpressionList;
        }
        #endregion

        #region 小票打印方法

        /// <summary>
        /// 生成小票
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public void CreatePosPrintContent(PosPrintDTO printDto, CSMasterDTO master, List<CSDetailDTO> details)
        {
            // Builds a fixed two-column table whose width and font size come from the print DTO;
            // each text field from the sheet is HTML-encoded before insertion.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">" + printDto.title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\">调出:"+ WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");

            // A null work date prints as an empty value instead of throwing.
            sb.Append("<tr><td  colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");

            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            decimal sumMqty= new decimal(0);
            // Each detail adds two rows, the item number followed by a slash, then the name with
            // its quantity right-aligned.
            foreach (CSDetailDTO detail in details)
            {
                sb.Append("<tr><td colspan=\"2\">" + WebUtility.HtmlEncode(detail.item_no.Trim()) + "/</td></tr>");
                sb.Append("<tr><td>" + WebUtility.HtmlEncode(detail.item_name.Trim()) + "</td>");
                sb.Append("<td align=\"right\">" + Math.Round(Convert.ToDecimal(detail.real_qty), 2).ToString().Trim() + "</td></tr>");

                // The total adds the already-rounded quantities, so it matches the printed lines.
                // For example, 1.005 and 2.004 print as 1.00 and 2.00, because decimal Math.Round
                // rounds the midpoint to even, and the total is 3.00.
                sumMqty = sumMqty + Math.Round(Convert.ToDecimal(detail.real_qty), 2);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + sumMqty.ToString() + "&nbsp;</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"2\">收货人签名：</td></tr>");
            sb.Append("</table>");
            // The HTML is returned through printDto.content rather than a return value.
            printDto.content = sb.ToString();
        }
        #endregion

        #region

        /// <summary>
        /// 捆绑、库存商品验证
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Keeps items that manage stock or are bundled; sale_flag "2" (retired) items are
            // excluded by the next filter.
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// 捆绑、库存商品验证
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // && binds tighter than ||, so this selects items that are neither stock-managed nor
            // bundled, plus any item with sale_flag "2". It is the exact complement of
            // GetValidQueryableItems.
            items = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            List<InnerItemInfo> invalidItems = items.ToList();
            if (invalidItems.Count <= 0)
            {
                msg = "";
                return true;
            }

            string valStr1 = string.Empty;
            string valStr3 = string.Empty;
            msg = "";
            // Because of the else-if, an item that fails both checks is listed only under the
            // stock/bundle heading. Each heading string is created on the first item that needs
            // it.
            foreach (InnerItemInfo info in invalidItems)
            {
                if (info.item_stock != "1" && info.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(valStr1))
                    {
                        valStr1 = "<br>不管理库存并且非捆绑商品：";
                    }

                    valStr1 += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                }
                else if (info.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(valStr3))
                    {
                        valStr3 = "<br>已淘汰：";
                    }

                    valStr3 += string.Format("{0},", WebUtility.HtmlEncode(info.item_no));
                }
            }
            if (!string.IsNullOrWhiteSpace(valStr1))
            {
                // Drops the trailing comma before closing the group with "。", e.g. "A01,B02,"
                // becomes "A01,B02。".
                valStr1 = valStr1.Substring(0, valStr1.Length - 1);
                msg += valStr1 + "。";
            }
            if (!string.IsNullOrWhiteSpace(valStr3))
            {
                valStr3 = valStr3.Substring(0, valStr3.Length - 1);
                msg += valStr3 + "。";
            }

            return true;
        }

        #endregion
    }
}
