/*
 * Plain code-and-name pair, without the memo or base DTO fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class PackageTypeCodeDTO
    {
        public string code_id { get; set; }
        public string code_name { get; set; }
    }
}
