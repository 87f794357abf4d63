using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>Lines of a stored-value conversion sheet are the same line when they are for the same item.</summary>
    public class CFDetailsDTOComparer : IEqualityComparer<CFDetailDTO>
    {
        public bool Equals(CFDetailDTO x, CFDetailDTO y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return string.Equals(x.item_no, y.item_no);
        }

        public int GetHashCode(CFDetailDTO obj)
        {
            return obj == null || obj.item_no == null ? 0 : obj.item_no.GetHashCode();
        }
    }
}
