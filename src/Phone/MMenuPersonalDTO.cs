/*
 * Carries one menu entry: a nullable id, a menu id string and an integer sort value.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MMenuPersonalDTO
    {
        public int? id { get; set; }

        public string menu_id { get; set; }

        public int sort { get; set; }
    }
}
