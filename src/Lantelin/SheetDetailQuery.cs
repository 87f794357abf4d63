/*
 * Reads every line of one t_ms_sheet_detail sheet into a detail DTO type with one SQL query, and
 * works out the tax held in a tax-inclusive amount. The GetDetailBySql methods of LliaoBack,
 * LliaoOut and MI call Read, then set sale_total and tax_amt on each line, using TaxOf for the
 * tax.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// The lines of a back-room sheet (t_ms_sheet_detail) as MB, MC and MK read them back
    /// (their GetDetailBySql): each line with its item, the names of the item's codes, and the
    /// stock and average cost of the item at the sheet's branch.
    /// </summary>
    internal static class SheetDetailQuery
    {
        internal static List<T> Read<T>(EvmetorRepository repository, string sheetNo) where T : BaseBusinessDetailDTO
        {
            var master = repository.t_ms_sheet_master.FirstOrDefault(m => m.sheet_no == sheetNo);
            // An unknown sheet number gives an empty list, never null, and runs no line query, so
            // the callers' loops do nothing.
            if (master == null)
                return new List<T>();

            var sql = new StringBuilder();
            sql.AppendLine(";with stockQty as (");
            // Sums stock and averages cost per item over this branch only, so each item yields one
            // row and the left join below cannot repeat a line.
            sql.AppendLine("select branch_no=s.branch_no,s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s");
            sql.AppendLine("where branch_no = @branch_no");
            sql.AppendLine("group by s.branch_no,s.item_no)");
            sql.AppendLine("select flow_id = d.flow_id, row_id = d.row_id, branch_no = m.branch_no,");
            sql.AppendLine("item_no = i.item_no, item_name = i.item_name, item_size = i.item_size, item_subno = i.item_subno,");
            sql.AppendLine("item_rem = i.item_rem, item_supcust = i.item_supcust,");
            // The names of the nine item codes; a code with no matching row comes out as an empty
            // string.
            for (int n = 1; n <= 9; n++)
                sql.AppendFormat("pro_code{0}=ISNULL(b{0}.code_name,''),", n).AppendLine();
            sql.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00), item_price = i.price, spec = i.purchase_spec, unit_no = i.unit_no,");
            sql.AppendLine("real_qty = d.real_qty, sheet_no = d.sheet_no, large_qty = d.large_qty, memo = d.memo,");
            sql.AppendLine("sale_price = d.sale_price, sub_amt = d.sub_amt,");
            // The net amount uses the line's tax, or else the item's purchase tax: a valid price
            // of 113 with a quantity of 1 at 0.13 gives 100.
            sql.AppendLine("not_tax_amt = d.valid_price * d.real_qty / (1 + ISNULL(d.tax,ISNULL(i.purchase_tax,0.00))),");
            sql.AppendLine("tax = ISNULL(d.tax,0.00), price = d.valid_price, valid_price = d.valid_price, stock_type = i.stock_type,");
            sql.AppendLine("produce_date = d.produce_date, stock_qty = ISNULL(ss.stock_qty,0.00)");
            sql.AppendLine("from t_ms_sheet_detail d");
            sql.AppendLine("inner join t_ms_sheet_master m on d.sheet_no = m.sheet_no");
            sql.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // The left join keeps items that have no stock at the branch, and their stock and cost
            // come out as 0.
            sql.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");
            for (int n = 1; n <= 9; n++)
                sql.AppendFormat("left join t_bd_base_code b{0} on b{0}.code_id = i.pro_code{0} and b{0}.type_no = 'S{0}'", n).AppendLine();
            sql.AppendLine("where d.sheet_no=@sheet_no");

            // A null branch is sent as DBNull, which matches no stock row, so every line then gets
            // 0 stock and 0 cost.
            return repository.QueryReadUncommitted<T>(sql.ToString(),
                new SqlParameter("@sheet_no", sheetNo),
                new SqlParameter("@branch_no", (object)master.branch_no ?? DBNull.Value));
        }

        /// <summary>The tax held in a tax-inclusive amount: 113 at 0.13 holds 13.</summary>
        internal static decimal TaxOf(decimal? amount, decimal? tax)
        {
            // A null amount or tax counts as 0, so either one gives a tax of 0.
            return amount.GetValueOrDefault() * tax.GetValueOrDefault() / (tax.GetValueOrDefault() + 1);
        }
    }
}
