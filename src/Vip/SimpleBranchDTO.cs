/*
 * A branch reduced to its name and number, with no other fields.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SimpleBranchDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
    }
}
