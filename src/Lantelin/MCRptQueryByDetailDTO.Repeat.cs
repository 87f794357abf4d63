/*
 * Declares MCRptQueryByDetailDTO as a BaseReportDTO with no members of its own.
 */
using EVMETOR.ESHOP5.Entity.Admin;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
   public class MCRptQueryByDetailDTO: BaseReportDTO
    {
    }
}
