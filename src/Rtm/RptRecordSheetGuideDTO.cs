/*
 * Data carrier, derived from BaseEntityDTO, that pairs a record number and a guide number with an
 * other-fee amount.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptRecordSheetGuideDTO : BaseEntityDTO
    {
        public string record_no { get; set; }
        public string guide_no { get; set; }
        public decimal other_fee { get; set; }
    }
}
