/*
 * Links a guide_no to an agency_no with an is_locate text flag; guide_no then agency_no form the
 * key, so each pair appears once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_travel_guideagency
    {
        [Key, Column(Order = 0)]
        public string guide_no { get; set; }
        [Key, Column(Order = 1)]
        public string agency_no { get; set; }
        public string is_locate { get; set; }
    }
}
