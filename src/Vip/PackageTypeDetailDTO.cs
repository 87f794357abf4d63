/*
 * Input for creating package types; CreateEntity copies all three fields into a "PK" base-code
 * row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PackageTypeDetailDTO : BaseEntityDTO
    {
        public string code_id { get; set; }
        public string code_name { get; set; }

        public string memo { get; set; }
    }
}
