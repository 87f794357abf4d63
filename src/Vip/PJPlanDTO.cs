/*
 * A plain data holder with one string field, plan_no.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PJPlanDTO
    {
        public string plan_no { get; set; }
    }
}
