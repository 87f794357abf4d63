/*
 * Links oper_id, menu_id and refer_no as a three-part key in that order, with an optional
 * oper_date, so each triple is stored once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_sys_sheet_referinfooperset
    {
        [Key, Column(Order = 0)]
        public string oper_id { get; set; }
        [Key, Column(Order = 1)]
        public string menu_id { get; set; }
        [Key, Column(Order = 2)]
        public string refer_no { get; set; }
        public DateTime? oper_date { get; set; }
    }
}
