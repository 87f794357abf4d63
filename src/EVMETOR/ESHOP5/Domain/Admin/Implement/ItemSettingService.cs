/*
 * Tells whether item property S1 to S9 is in use and gives its display name. Each public UsePropN
 * passes its number to UseProp, which builds the type_no and queries t_bd_basecode_type in its own
 * repository. The name comes back through the ref argument, and only when the result is true.
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// The item properties from t_bd_basecode_type (types S1 ... S9, whose codes t_bd_base_code
    /// holds and t_bd_item_info.pro_codeN points at).
    /// </summary>
    public class ItemSettingService : IItemSettingService
    {
        public bool UseProp1(ref string text) { return UseProp(1, ref text); }

        public bool UseProp2(ref string text) { return UseProp(2, ref text); }

        public bool UseProp3(ref string text) { return UseProp(3, ref text); }

        public bool UseProp4(ref string text) { return UseProp(4, ref text); }

        public bool UseProp5(ref string text) { return UseProp(5, ref text); }

        public bool UseProp6(ref string text) { return UseProp(6, ref text); }

        public bool UseProp7(ref string text) { return UseProp(7, ref text); }

        public bool UseProp8(ref string text) { return UseProp(8, ref text); }

        public bool UseProp9(string gridFlag, ref string text) { return UseProp(9, ref text); }

        private static bool UseProp(int index, ref string text)
        {
            // For index 3 the type looked up is "S3".
            string typeNo = "S" + index;
            using (var repository = new EvmetorRepository())
            {
                // Only a type whose use_flag is "1" counts. Just type_name is selected, and if
                // several rows match, the first row the database returns is used.
                var type = repository.t_bd_basecode_type.Where(e => e.type_no == typeNo && e.use_flag == "1")
                    .Select(e => new { e.type_name }).FirstOrDefault();
                // On false, text keeps whatever value the caller passed in.
                if (type == null)
                    return false;
                text = type.type_name;
                return true;
            }
        }
    }
}
