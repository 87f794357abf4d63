/*
 * Maps ticket rows keyed by a database-generated int Id. Each row carries an amount, seller
 * details, a print count, and a destroy marker with its date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_tax_ticket
    {
        /// <summary>
        /// The Identity option means the database assigns Id on insert. New rows should leave it at
        /// 0 and read it back after saving.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public decimal? amount { get; set; }
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string checker { get; set; }
        public string destroy { get; set; }
        public DateTime? destroy_date { get; set; }
        public string item_nos { get; set; }
        public string memo { get; set; }
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        public string payer { get; set; }
        public int? printed_times { get; set; }
        /// <summary>
        /// sale_flow_no is a plain string with no key or relation declared, so nothing here
        /// enforces that it matches a flow.
        /// </summary>
        public string sale_flow_no { get; set; }
        public string sale_man { get; set; }
        public string saler_account { get; set; }
        public string saler_addr { get; set; }
        public string saler_bank { get; set; }
        public string saler_tel { get; set; }
        public string ticket_category { get; set; }
        public string ticket_code { get; set; }
        public string ticket_no { get; set; }
    }
}
