using System.Data;

namespace EVMETOR.ESHOP5.Domain.Vip.Contract
{
    /// <summary>
    /// Member cards.
    /// </summary>
    public interface IVipService
    {
        /// <summary>
        /// The member card a sheet names, as a table of at most one row (card_id, card_no,
        /// vip_name, card_type, card_status, branch_no, residual_amt, sav_start_date,
        /// sav_end_date), or an empty table. findType 1 matches card_no, 2 card_id, any other
        /// value either. cardStatus, when not empty, lists the allowed card_status values
        /// ("0,1"). The stored-value period must enclose today. Outside an area login, a branch
        /// that serves only its own members (isVipOnly) sees only its own cards; where the
        /// branch's area has member types of its own (isExistsAreaVipType), only cards of those
        /// types are found.
        /// </summary>
        DataTable GetSingleVipCard(string cardKey, bool isAreaOper, int findType, string cardStatus, string branchNo,
            bool isVipOnly, bool isExistsAreaVipType);
    }
}
