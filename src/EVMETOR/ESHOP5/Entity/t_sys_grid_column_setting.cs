/*
 * Holds one row per flag, operId and field, with column display values such as title, align, width
 * and orderIndex, mostly as strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_grid_column_setting
    {
        /// <summary>
        /// Column Order sets the key order to flag, operId, field, not the declaration order, so
        /// key values must be given in that order.
        /// </summary>
        [Key, Column(Order = 1)]
        public string operId { get; set; }
        [Key, Column(Order = 2)]
        public string field { get; set; }
        public string align { get; set; }
        public string checkbox { get; set; }
        public string editable { get; set; }
        public string editor { get; set; }
        [Key, Column(Order = 0)]
        public string flag { get; set; }
        public string formatter { get; set; }
        public string halign { get; set; }
        public string hidden { get; set; }
        public string isPrint { get; set; }
        public int? orderIndex { get; set; }
        public string sortable { get; set; }
        public string styler { get; set; }
        public string title { get; set; }
        public int? width { get; set; }
    }
}
