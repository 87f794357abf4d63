/*
 * Finds one member card and returns it in a DataTable. GetSingleVipCard builds a fixed nine-column
 * table, narrows t_rm_vip_info by key, status list, validity dates, own branch and area member
 * types, and adds at most one row. AreaVipTypes maps a branch to the type ids of its two-character
 * area class and is internal so other code in the assembly can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Member cards from t_rm_vip_info.
    /// </summary>
    public class VipService : IVipService
    {
        public DataTable GetSingleVipCard(string cardKey, bool isAreaOper, int findType, string cardStatus, string branchNo,
            bool isVipOnly, bool isExistsAreaVipType)
        {
            // The columns are added before any check, so a blank key still returns the same schema
            // with no rows.
            var table = new DataTable("vip_card");
            table.Columns.Add("card_id", typeof(string));
            table.Columns.Add("card_no", typeof(string));
            table.Columns.Add("vip_name", typeof(string));
            table.Columns.Add("card_type", typeof(string));
            table.Columns.Add("card_status", typeof(string));
            table.Columns.Add("branch_no", typeof(string));
            table.Columns.Add("residual_amt", typeof(decimal));
            table.Columns.Add("sav_start_date", typeof(DateTime));
            table.Columns.Add("sav_end_date", typeof(DateTime));
            if (string.IsNullOrWhiteSpace(cardKey))
                return table;
            string key = cardKey.Trim();
            DateTime today = DateTime.Today;
            using (var repository = new EvmetorRepository())
            {
                IQueryable<t_rm_vip_info> cards = repository.t_rm_vip_info.AsNoTracking();
                // findType 1 matches card_no only, 2 matches card_id only, and any other value
                // matches either column.
                if (findType == 1)
                    cards = cards.Where(e => e.card_no == key);
                else if (findType == 2)
                    cards = cards.Where(e => e.card_id == key);
                else
                    cards = cards.Where(e => e.card_id == key || e.card_no == key);
                if (!string.IsNullOrWhiteSpace(cardStatus))
                {
                    // cardStatus is a comma list: "0, 1,," becomes ["0","1"] and only cards in
                    // those states pass; a string of only commas gives an empty list, and then no
                    // card matches.
                    List<string> statuses = cardStatus.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                    cards = cards.Where(e => statuses.Contains(e.card_status));
                }
                // A null start or end date leaves that side open; today is read once, so both
                // bounds use the same date.
                cards = cards.Where(e => (e.sav_start_date == null || e.sav_start_date <= today)
                    && (e.sav_end_date == null || e.sav_end_date >= today));
                string branch = string.IsNullOrWhiteSpace(branchNo) ? string.Empty : branchNo.Trim();
                if (!isAreaOper && isVipOnly && branch.Length > 0)
                {
                    // Only the first four characters of the branch are compared, so branch
                    // "000102" matches cards of branch "0001"; this applies only to non-area
                    // operators who ask for member cards only.
                    string ownBranch = branch.Length > 4 ? branch.Substring(0, 4) : branch;
                    cards = cards.Where(e => e.branch_no == ownBranch);
                }
                if (isExistsAreaVipType && branch.Length > 0)
                {
                    // When the branch has no class, the list is empty and no card passes this
                    // filter.
                    List<string> types = AreaVipTypes(repository, branch);
                    cards = cards.Where(e => types.Contains(e.card_type));
                }
                // Ordering by card_id makes the pick repeatable when the key matches one card's
                // card_id and another card's card_no.
                t_rm_vip_info card = cards.OrderBy(e => e.card_id).FirstOrDefault();
                if (card != null)
                {
                    // Null amounts and dates go in as DBNull.Value, because DataTable cells use it
                    // for missing values.
                    table.Rows.Add(card.card_id, card.card_no, card.vip_name, card.card_type, card.card_status, card.branch_no,
                        (object)card.residual_amt ?? DBNull.Value, (object)card.sav_start_date ?? DBNull.Value,
                        (object)card.sav_end_date ?? DBNull.Value);
                }
            }
            return table;
        }

        /// <summary>
        /// The member types bound to the area of the branch: t_rm_vip_type rows whose branch_clsno
        /// is the first two characters of the branch's class.
        /// </summary>
        internal static List<string> AreaVipTypes(EvmetorRepository repository, string branchNo)
        {
            string cls = repository.t_bd_branch_info.Where(e => e.branch_no == branchNo)
                .Select(e => e.branch_clsno).FirstOrDefault();
            // For example, class "0203" becomes "02"; a null or blank class becomes empty and
            // yields no types.
            cls = cls == null ? string.Empty : cls.Trim();
            if (cls.Length > 2)
                cls = cls.Substring(0, 2);
            if (cls.Length == 0)
                return new List<string>();
            return repository.t_rm_vip_type.Where(t => t.branch_clsno == cls).Select(t => t.type_id).ToList();
        }
    }
}
