using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// The print-column helpers of the sheets that lay their print out column by column (the page's default columns,
    /// then the saved print template, then the operator's own settings of the menu).
    /// </summary>
    public abstract partial class BaseSheetAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
    {
        /// <summary>打印模板的列: the columns saved for the print template temp_no of the page page_id, in their order.</summary>
        protected List<PrintGridColumnDTO> LoadPrintGridColumns(decimal temp_no, string page_id)
        {
            return Repository.Database.SqlQuery<PrintGridColumnDTO>(
                "SELECT temp_no, field, title, width, align, halign, formatter, hidden, orderIndex FROM t_sys_print_template_column" +
                " WHERE temp_no = @temp_no AND page_id = @page_id ORDER BY orderIndex",
                new SqlParameter("@temp_no", temp_no), new SqlParameter("@page_id", page_id ?? string.Empty)).ToList();
        }

        /// <summary>
        /// 商品附加属性列: when the sheet's lines show the item property columns (IsItemAdditionalProps), the properties the
        /// item settings switch on are added as print columns pro_code1..9, titled as the settings name them, after the others.
        /// </summary>
        protected void DealItemAdditionalProps(string page_id, decimal temp_no, List<PrintGridColumnDTO> cols)
        {
            if (!IsItemAdditionalProps)
                return;
            IItemSettingService itemSetSrv = new ItemSettingService();
            for (int i = 1; i <= 9; i++)
            {
                string text = string.Empty;
                bool used;
                switch (i)
                {
                    case 1: used = itemSetSrv.UseProp1(ref text); break;
                    case 2: used = itemSetSrv.UseProp2(ref text); break;
                    case 3: used = itemSetSrv.UseProp3(ref text); break;
                    case 4: used = itemSetSrv.UseProp4(ref text); break;
                    case 5: used = itemSetSrv.UseProp5(ref text); break;
                    case 6: used = itemSetSrv.UseProp6(ref text); break;
                    case 7: used = itemSetSrv.UseProp7(ref text); break;
                    case 8: used = itemSetSrv.UseProp8(ref text); break;
                    default: used = itemSetSrv.UseProp9(page_id, ref text); break;
                }
                if (!used || cols.Any(c => c.field == "pro_code" + i))
                    continue;
                cols.Add(new PrintGridColumnDTO
                {
                    temp_no = temp_no, field = "pro_code" + i, title = text, width = 100,
                    align = "left", halign = "center", formatter = "", hidden = false, orderIndex = 880 + i
                });
            }
        }

        /// <summary>
        /// 旧版列设置: the print columns the operator set for the menu (t_sys_grid_column_setting rows of flag menuId and
        /// the operator marked isPrint "1"), with their 1-based order as saved.
        /// </summary>
        protected List<PrintGridColumnDTO> LoadOldSettingCols(string menuId, string operId)
        {
            return Repository.t_sys_grid_column_setting
                .Where(c => c.flag == menuId && c.operId == operId && c.isPrint == "1")
                .OrderBy(c => c.orderIndex)
                .ToList()
                .Select(c => new PrintGridColumnDTO
                {
                    field = c.field, title = c.title, width = c.width, align = c.align, halign = c.halign,
                    formatter = c.formatter, hidden = c.hidden == "1", orderIndex = c.orderIndex
                }).ToList();
        }
    }
}
