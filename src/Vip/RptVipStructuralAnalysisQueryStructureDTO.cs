/*
 * Carries one row of a VIP structure report: a section label, then decimal counts and percents
 * grouped as an overall count, an unconsumed count, an active count with four numbered active
 * tiers, and new-VIP figures. Each property just wraps its backing field, so no value is derived,
 * bounded or cross-checked here. Any relation between a count and its percent must be kept by the
 * code that fills the row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipStructuralAnalysisQueryStructureDTO : BaseReportDTO
    {
        public RptVipStructuralAnalysisQueryStructureDTO()
        {
        }
        private string _section_name;
        public string section_name
        {
            get => _section_name;
            set => _section_name = value;
        }

        /// <summary>
        /// Counts here are decimal, unlike the int vip_count in the activity row, so copying a
        /// value between the two types needs an explicit decimal-to-int conversion.
        /// </summary>
        private decimal _vip_count;
        public decimal vip_count
        {
            get => _vip_count;
            set => _vip_count = value;
        }

        private decimal _vip_unconsume_count;
        public decimal vip_unconsume_count
        {
            get => _vip_unconsume_count;
            set => _vip_unconsume_count = value;
        }

        private decimal _vip_active_count;
        public decimal vip_active_count
        {
            get => _vip_active_count;
            set => _vip_active_count = value;
        }

        /// <summary>
        /// Stored as given and never recomputed from vip_active_count and vip_count, so changing
        /// only a count leaves this percent stale.
        /// </summary>
        private decimal _vip_active_percent;
        public decimal vip_active_percent
        {
            get => _vip_active_percent;
            set => _vip_active_percent = value;
        }

        /// <summary>
        /// The first, second, third and forth tiers each pair a count with a percent. They are
        /// independent fields, and no shared total across them is enforced here.
        /// </summary>
        private decimal _vip_active_first_count;
        public decimal vip_active_first_count
        {
            get => _vip_active_first_count;
            set => _vip_active_first_count = value;
        }

        private decimal _vip_active_first_percent;
        public decimal vip_active_first_percent
        {
            get => _vip_active_first_percent;
            set => _vip_active_first_percent = value;
        }

        private decimal _vip_active_second_count;
        public decimal vip_active_second_count
        {
            get => _vip_active_second_count;
            set => _vip_active_second_count = value;
        }

        private decimal _vip_active_second_percent;
        public decimal vip_active_second_percent
        {
            get => _vip_active_second_percent;
            set => _vip_active_second_percent = value;
        }

        private decimal _vip_active_third_count;
        public decimal vip_active_third_count
        {
            get => _vip_active_third_count;
            set => _vip_active_third_count = value;
        }

        private decimal _vip_active_third_percent;
        public decimal vip_active_third_percent
        {
            get => _vip_active_third_percent;
            set => _vip_active_third_percent = value;
        }

        private decimal _vip_active_forth_count;
        public decimal vip_active_forth_count
        {
            get => _vip_active_forth_count;
            set => _vip_active_forth_count = value;
        }

        private decimal _vip_active_forth_percent;

        public decimal vip_active_forth_percent
        {
            get => _vip_active_forth_percent;
            set => _vip_active_forth_percent = value;
        }

        /// <summary>
        /// New-VIP figures form a separate group, and new_vip_consume_percent is not tied by this
        /// class to new_vip_count or new_vip_consume_count.
        /// </summary>
        private decimal _new_vip_count;
        public decimal new_vip_count
        {
            get => _new_vip_count;
            set => _new_vip_count = value;
        }

        private decimal _new_vip_consume_count;
        public decimal new_vip_consume_count
        {
            get => _new_vip_consume_count;
            set => _new_vip_consume_count = value;
        }

        private decimal _new_vip_consume_percent;
        public decimal new_vip_consume_percent
        {
            get => _new_vip_consume_percent;
            set => _new_vip_consume_percent = value;
        }
    }
}
