using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        /// <summary>
        /// Whether an item may go on the loss sheet under the scan's item-type restriction: its item
        /// type (combine_sta) is not among the restricted ones (filterItemNoType, which may hold several).
        /// </summary>
        protected bool MatchItemNoType(InnerItemInfo item, string filterItemNoType)
        {
            return string.IsNullOrEmpty(item.combine_sta) || !filterItemNoType.Contains(item.combine_sta);
        }

        /// <summary>The item's type (combine_sta): "0" an ordinary item.</summary>
        private static string rn(DistinctInnerItemInfo item)
        {
            return item.combine_sta ?? string.Empty;
        }
    }
}
