using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// A line of a pre-count sheet (t_im_checkrecord_detail): the quantities counted in the first, second and final counts and their differences.
    /// </summary>
    public class YPDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? f_qty { get; set; }

        public decimal? c_qty { get; set; }

        public decimal? m_qty { get; set; }

        public decimal? cf_diversity { get; set; }

        public decimal? m_diversity { get; set; }
    }
}
