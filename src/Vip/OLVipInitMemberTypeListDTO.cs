/*
 * Has the same member type and branch fields as OLVipInitMemberTypeDTO, without the list of branch
 * numbers.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class OLVipInitMemberTypeListDTO
    {
        public string branch_name { get; set; }
        public string branch_no { get; set; }
        public string memo { get; set; }
        public string type_id { get; set; }
        public string type_name { get; set; }
    }
}
