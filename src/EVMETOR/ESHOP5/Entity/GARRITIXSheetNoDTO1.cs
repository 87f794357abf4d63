using System;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A sheet number row that carries its work date.
    /// </summary>
    public class GARRITIXSheetNoDTO1
    {
        public DateTime? work_date { get; set; }
    }
}
