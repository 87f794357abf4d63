/*
 * A plain data holder with one string field, project_no.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CompleteMaterialPlanProjectDTO
    {
        public string project_no { get; set; }
    }
}
