/*
 * Identifies a plan by its number and carries no other fields.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CompleteMaterialPlanDTO
    {
        public string plan_no { get; set; }
    }
}
