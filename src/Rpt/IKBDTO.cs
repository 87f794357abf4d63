/*
 * Declares one nullable decimal property, kb_sale_amt, for implementing report DTOs.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 扣率类接口
    /// </summary>
    interface IKBDTO
    {
        decimal? kb_sale_amt { get; set; }
    }
}
