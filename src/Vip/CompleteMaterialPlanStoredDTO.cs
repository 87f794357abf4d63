/*
 * A plain data holder with two strings, branch_no and server_no.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CompleteMaterialPlanStoredDTO
    {
        public string branch_no { get; set; }
        public string server_no { get; set; }
    }
}
