/*
 * Holds some of GuideDTO's guide fields plus other_fee, as plain properties with no base class or
 * JSON converter.
 */
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class GuideInfoDTO
    {
        public string guide_no { get; set; }

        public string guide_name { get; set; }

        /// <summary>
        /// Nullable, so null stays distinct from a zero fee.
        /// </summary>
        public decimal? other_fee { get; set; }

        public string phone { get; set; }

        public string agency_name { get; set; }

        public string pay_way { get; set; }

        public string agency_no { get; set; }

        public string guide_cls_name { get; set; }
    }
}
