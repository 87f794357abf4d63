/*
 * Builds a deferred query of branch price rows, each joined to its item for number, name, unit and
 * size, and left-joined to its supplier for the name.
 */
using System.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class SelfpurchaseInfoAppService
    {
        /// <summary>The branch's items with their names and their supplier at the branch.</summary>
        protected IQueryable<SelfpurchaseInfoDTO> CreateBaseEntityDTO(IQueryable<t_pc_branch_price> prices)
        {
            // The inner join drops a price row whose item_no has no item row. The left join keeps
            // a price row with no matching supplier, and its sup_name is then null.
            return from p in prices
                   join i in Repository.t_bd_item_info on p.item_no equals i.item_no
                   join s in Repository.t_bd_supcust_info on p.supcust_no equals s.supcust_no into sj
                   from s in sj.DefaultIfEmpty()
                   select new SelfpurchaseInfoDTO
                   {
                       // branch_no, supcust_no and sup_rate come from the price row, not from the
                       // item or the supplier.
                       branch_no = p.branch_no,
                       item_no = p.item_no,
                       item_subno = i.item_subno,
                       item_name = i.item_name,
                       unit_no = i.unit_no,
                       item_size = i.item_size,
                       supcust_no = p.supcust_no,
                       sup_name = s.sup_name,
                       sup_rate = p.sup_rate
                   };
        }
    }
}
