/*
 * Maps a trans_no key to its name, deliver_place, is_oil and seq_no; seq_no is a string, so
 * ordering by it compares text and "10" sorts before "9".
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_bd_trans_typ
    {
        [Key]
        public string trans_no { get; set; }
        public string trans_name { get; set; }
        public string deliver_place { get; set; }
        public string is_oil { get; set; }
        public string seq_no { get; set; }
    }
}
