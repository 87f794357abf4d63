using System;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>A purchase receipt (PI) a distribution sheet can take its lines from; SheetDate is its work date.</summary>
    public class SheetNoPIDTO : GARRITIXSheetNoDTO1
    {
        public DateTime? SheetDate { get; set; }
    }
}
