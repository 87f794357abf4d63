using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 对单 of a CH sheet with its voucher: the sheet itself and, per item, barcode, date and place, the
    /// voucher's quantity against the sheet's.
    /// </summary>
    public class CHContrastResponseDTO
    {
        public CHMasterDTO master { get; set; }

        public List<CHContrastDetailDTO> rows { get; set; }
    }
}
