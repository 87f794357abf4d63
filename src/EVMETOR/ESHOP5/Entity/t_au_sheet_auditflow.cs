/*
 * Entity whose key comes from the database; the other columns, au_id and sheet_id among them, are
 * plain values the caller sets.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_au_sheet_auditflow
    {
        /// <summary>
        /// As an identity, flow_id is assigned by the database on insert and read back after
        /// SaveChanges, so a value set before adding the row is not stored.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public decimal flow_id { get; set; }
        public int au_id { get; set; }
        public DateTime? create_date { get; set; }
        public string creator { get; set; }
        public string is_audited { get; set; }
        public string is_pass { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public decimal? sheet_amt { get; set; }
        public string sheet_id { get; set; }
        public string sheet_no { get; set; }
    }
}
