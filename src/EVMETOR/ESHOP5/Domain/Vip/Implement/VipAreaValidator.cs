using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Whether a member belongs to an area (the delivery areas of the milk plans).
    /// </summary>
    public class VipAreaValidator
    {
        /// <summary>
        /// True when the card exists and its branch lies in a known area: the branch's class
        /// (branch_clsno) is a row of t_bd_branch_area.
        /// </summary>
        public bool IsExisits(string cardId)
        {
            if (string.IsNullOrWhiteSpace(cardId))
                return false;
            string id = cardId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return (from vip in repository.t_rm_vip_info
                        join branch in repository.t_bd_branch_info on vip.branch_no equals branch.branch_no
                        join area in repository.t_bd_branch_area on branch.branch_clsno equals area.branch_clsno
                        where vip.card_id == id
                        select vip.card_id).Any();
            }
        }
    }
}
