/*
 * Plain data holder that carries only a plan_no string.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipFenxiaoTichengDTO
    {
        public string plan_no { get; set; }
    }
}
