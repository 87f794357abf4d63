/*
 * Describes a row keyed by branch_no plus item_clsno, with one string per weekday. The Column
 * Order values put branch_no first in the composite key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_im_autoplan_set
    {
        [Key, Column(Order = 0)]
        public string branch_no { get; set; }
        [Key, Column(Order = 1)]
        public string item_clsno { get; set; }
        /// <summary>
        /// The seven weekday columns are untyped strings, stored as given and declared
        /// alphabetically rather than in week order.
        /// </summary>
        public string friday { get; set; }
        public string monday { get; set; }
        public string saturday { get; set; }
        public string sunday { get; set; }
        public string thursday { get; set; }
        public string tuesday { get; set; }
        public string wednesday { get; set; }
    }
}
