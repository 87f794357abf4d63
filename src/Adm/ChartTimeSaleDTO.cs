using EVMETOR.ESHOP5.Application.Bas;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The home page's hourly receipt counts of today and yesterday: the big screen's TimeSaleDTO.
    /// </summary>
    public class ChartTimeSaleDTO : TimeSaleDTO
    {
    }

    /// <summary>
    /// One row of the hourly count query: day (-1 yesterday, 1 today), hour 1 to 24, receipt count.
    /// </summary>
    public class ChartTimeSaleRptDTO
    {
        public int aDay { get; set; }
        public int aHour { get; set; }
        public int aCount { get; set; }
    }
}
