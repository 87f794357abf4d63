/*
 * Adjusts ZR grid column settings by the operator's branch after the base class has applied its
 * rights rules. Head-office operators get five extra price, amount and tax columns, while other
 * operators have the existing orgi_price column made read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 此部分需要处理供应商进价的修改
    /// </summary>
    public class ZRGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            OperService os = new OperService();
            t_sys_operator oper = os.GetOperator(operId);
            // Operator 1001 is always treated as head office 0000; for everyone else, the
            // operator's branch_no, trimmed, decides.
            String branchno = (operId == "1001") ? "0000" : oper.branch_no.Trim();
            // The five columns are built fresh on each call with fixed widths, formatters, editors
            // and order indexes 13, 14, 15, 15 and 12, so tax and tax_amt share 15. Most have
            // editable "0"; sub_amt sets none.
            t_sys_grid_column_setting colOrgi_price = new t_sys_grid_column_setting { flag = "ZRGrid", field = "valid_price", title = "进价", width = 75, align = "right", halign = "center", formatter = "price", editor = "edInPriceNumber",editable="0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 13, operId = "" };
            t_sys_grid_column_setting colsubamt = new t_sys_grid_column_setting { flag = "ZRGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber",  sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 14, operId = "" };
            t_sys_grid_column_setting coltax = new t_sys_grid_column_setting { flag = "ZRGrid", field = "tax", title = "参考税率", width = 80, align = "right", halign = "center", formatter = "rate", editor = "edNumberFormatTax", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting coltaxamt = new t_sys_grid_column_setting { flag = "ZRGrid", field = "tax_amt", title = "参考税额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
            t_sys_grid_column_setting colsendamt = new t_sys_grid_column_setting { flag = "ZRGrid", field = "send_amt", title = "赠送金额", width =86, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", editable = "0", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "" };
            if (branchno == "0000")
            {
                cols.Add(colOrgi_price);
                cols.Add(colsubamt);
                cols.Add(coltax);
                cols.Add(coltaxamt);
                cols.Add(colsendamt);
            }
            else
            {
                // Other branches keep orgi_price but with editable "0" and an empty editor. If the
                // list has no such column, nothing changes.
                t_sys_grid_column_setting colitem_str = cols.FirstOrDefault(e => e.field == "orgi_price");
                if (colitem_str != null)
                {
                    colitem_str.editable = "0";
                    colitem_str.editor = "";
                }
            }
        }

    }
}
