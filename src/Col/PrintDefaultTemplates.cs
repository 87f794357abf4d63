using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Col
{
    /// <summary>
    /// 打印默认模板 (码表): the built-in print columns of each print page, from which a page's print layout starts before the
    /// saved template and the operator's settings change it. The pages are the joint-operation settlement sheets
    /// (联营结算 LY, 代销结算 DX), whose lines are items with their sales and the supplier's share.
    /// </summary>
    public static class PrintDefaultTemplates
    {
        private static readonly Dictionary<string, PrintGridColumnDTO[]> Pages = new Dictionary<string, PrintGridColumnDTO[]>
        {
            { "LY", SettlementLines() },
            { "DX", SettlementLines() }
        };

        /// <summary>A new copy of the default columns of the page (none for a page without defaults), so callers may change them.</summary>
        public static List<PrintGridColumnDTO> CloneDefaultColumns(string page_id)
        {
            PrintGridColumnDTO[] cols;
            if (page_id == null || !Pages.TryGetValue(page_id, out cols))
                return new List<PrintGridColumnDTO>();
            return cols.Select(c => new PrintGridColumnDTO
            {
                temp_no = c.temp_no, field = c.field, title = c.title, width = c.width, align = c.align,
                halign = c.halign, formatter = c.formatter, hidden = c.hidden, orderIndex = c.orderIndex
            }).ToList();
        }

        private static PrintGridColumnDTO[] SettlementLines()
        {
            string[][] cols =
            {
                new[] { "branch_name", "机构", "left" }, new[] { "item_no", "商品编码", "left" }, new[] { "item_subno", "自编码", "left" },
                new[] { "item_name", "商品名称", "left" }, new[] { "sale_qty", "销售数量", "right" }, new[] { "sale_amount", "销售金额", "right" },
                new[] { "sup_ly_rate", "扣率", "right" }, new[] { "sup_ly_amount", "扣点金额", "right" }, new[] { "tax", "税率", "right" },
                new[] { "tax_amount", "税额", "right" }
            };
            return cols.Select((c, i) => new PrintGridColumnDTO
            {
                field = c[0], title = c[1], width = 100, align = c[2], halign = "center", formatter = "", hidden = false, orderIndex = i
            }).ToArray();
        }
    }
}
