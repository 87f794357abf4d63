/*
 * Extends CommunicationDetail with card_id, plan_no and talk_status.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_gt_plan_detail : CommunicationDetail
    {
        /// <summary>
        /// Overriding flow_id lets it carry Key and Identity here. The database assigns it on
        /// insert.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public override decimal flow_id { get; set; }
        public string card_id { get; set; }
        public string plan_no { get; set; }
        public string talk_status { get; set; }
    }
}
