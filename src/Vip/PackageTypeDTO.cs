/*
 * List row for package types; PackageTypeAppService sorts, exports and deletes by these fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PackageTypeDTO : BaseEntityDTO
    {
        public string code_id { get; set; }
        public string code_name { get; set; }
        public string memo { get; set; }

    }
}
