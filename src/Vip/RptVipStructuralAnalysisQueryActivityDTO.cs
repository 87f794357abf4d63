/*
 * Holds one row of a VIP activity report, adding a type label, two integer counts and two decimal
 * percents to the members of BaseReportDTO. Each property only reads or writes its backing field,
 * so nothing here computes or checks these values.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipStructuralAnalysisQueryActivityDTO : BaseReportDTO
    {
        public RptVipStructuralAnalysisQueryActivityDTO()
        {
        }

        private string _vip_type;
        public string vip_type
        {
            get => _vip_type;
            set => _vip_type = value;
        }

        private int _vip_count;
        public int vip_count
        {
            get => _vip_count;
            set => _vip_count = value;
        }

        private int _vip_total;
        public int vip_total
        {
            get => _vip_total;
            set => _vip_total = value;
        }

        /// <summary>
        /// The percents are decimal while the counts are int, and no rounding or range check is
        /// applied, so the stored value is exactly what the caller assigns.
        /// </summary>
        private decimal _vip_percent;
        public decimal vip_percent
        {
            get => _vip_percent;
            set => _vip_percent = value;
        }

        private decimal _vip_health_percent;
        public decimal vip_health_percent
        {
            get => _vip_health_percent;
            set => _vip_health_percent = value;
        }
    }
}
