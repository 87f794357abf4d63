/*
 * Detail row deriving from CommunicationDetail. Its flow_id overrides the base's virtual or
 * abstract property and is mapped here as the identity key, so the database numbers each insert.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_vip_ta_flow_detail : CommunicationDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public override decimal flow_id { get; set; }
        public string card_id { get; set; }
        public string sheet_no { get; set; }
        public DateTime? talk_date { get; set; }
        public string talk_result { get; set; }
        public string talk_status { get; set; }
        public string talk_type { get; set; }
    }
}
