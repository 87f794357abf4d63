using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// Whether a member card may take part in business.
    /// </summary>
    public class VipMemberValidator
    {
        /// <summary>
        /// True when the card exists, is in normal state (card_status "0") and is not frozen.
        /// </summary>
        public bool IsExisits(string cardId)
        {
            if (string.IsNullOrWhiteSpace(cardId))
                return false;
            string id = cardId.Trim();
            using (var repository = new EvmetorRepository())
            {
                return repository.t_rm_vip_info.Any(e => e.card_id == id && e.card_status == "0" && !e.freeze_flag);
            }
        }
    }
}
