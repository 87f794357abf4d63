/*
 * Looks up items in t_bd_item_info and writes the operator-log row that records a milk plan's item
 * change. Each method opens and disposes its own EvmetorRepository. IsExisits builds on
 * GetItemInfoById, and AddItemChangeRecord reports failure through its bool result and the msg
 * reference rather than by throwing.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// Items from t_bd_item_info.
    /// </summary>
    public class ItemInfoService : IItemInfoService
    {
        public t_bd_item_info GetItemInfoById(string itemNo)
        {
            if (string.IsNullOrWhiteSpace(itemNo))
                return null;
            string no = itemNo.Trim();
            using (var repository = new EvmetorRepository())
            {
                // An exact match on the trimmed number, read without change tracking.
                return repository.t_bd_item_info.AsNoTracking().FirstOrDefault(e => e.item_no == no);
            }
        }

        public bool IsExisits(string itemNo)
        {
            t_bd_item_info item = GetItemInfoById(itemNo);
            // A null status counts as usable; only a trimmed "0" makes an existing item count as
            // missing.
            return item != null && (item.status ?? string.Empty).Trim() != "0";
        }

        /// <summary>
        /// Records that a member's milk plan changed its item: one row of the operator log
        /// (t_sys_operator_log, table_name t_rm_vip_reserve_milk_plan, modify_values the new item).
        /// False with the reason in msg when the row cannot be written.
        /// </summary>
        public bool AddItemChangeRecord(int? planId, string cardId, string itemNo, decimal? unitPrice, string operId,
            string planState, string saleId, ref string msg)
        {
            // A blank item number is rejected before the database is touched.
            if (string.IsNullOrWhiteSpace(itemNo))
            {
                msg = "商品编码为空！";
                return false;
            }
            // A null planId or unitPrice formats as an empty string inside the brackets.
            string description = string.Format("订奶计划[{0}]会员[{1}]变更商品为[{2}]，单价{3}，状态{4}，营业员[{5}]",
                planId, cardId, itemNo.Trim(), unitPrice, planState, saleId);
            try
            {
                using (var repository = new EvmetorRepository())
                {
                    // The statement is parameterised; branch_no is always empty, modify_type "U",
                    // and memo holds the plan id as text or is empty.
                    repository.Database.ExecuteSqlCommand(
                        "INSERT INTO t_sys_operator_log(oper_date, oper_id, computer_name, trans_no, branch_no, description, memo, modify_type, modify_values, table_name) "
                        + "VALUES (@oper_date, @oper_id, @computer_name, @trans_no, @branch_no, @description, @memo, @modify_type, @modify_values, @table_name)",
                        new SqlParameter("@oper_date", DateTime.Now),
                        new SqlParameter("@oper_id", operId ?? string.Empty),
                        new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                        new SqlParameter("@trans_no", "订奶计划-商品变更"),
                        new SqlParameter("@branch_no", string.Empty),
                        new SqlParameter("@description", description),
                        new SqlParameter("@memo", planId.HasValue ? planId.Value.ToString() : string.Empty),
                        new SqlParameter("@modify_type", "U"),
                        new SqlParameter("@modify_values", itemNo.Trim()),
                        new SqlParameter("@table_name", "t_rm_vip_reserve_milk_plan"));
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a connection failure, is returned as its message; msg is
                // left untouched on success.
                msg = ex.Message;
                return false;
            }
        }
    }
}
