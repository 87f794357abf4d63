/*
 * Maps per-item settings with one row per item_no, since item_no alone is the key. The
 * scale-related fields are held as strings and nullable decimals.
 */
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Entity
{
    public class t_rm_balance_info
    {
        [Key]
        public string item_no { get; set; }
        /// <summary>The item's number in the scale's barcode format library (PLU).</summary>
        public string id { get; set; }
        /// <summary>0 plain, 1 by weight, 2 by count.</summary>
        public string weighing { get; set; }
        public string usedate { get; set; }
        public string unit { get; set; }
        /// <summary>
        /// tare and packweight are nullable, so a row may leave them empty. Handle null before
        /// doing any arithmetic with them.
        /// </summary>
        public decimal? tare { get; set; }
        public string packtype { get; set; }
        public decimal? packweight { get; set; }
        public string packerror { get; set; }
        public string account { get; set; }
        /// <summary>
        /// other1 through other8 are eight separate free string columns, and this class gives none
        /// of them a meaning.
        /// </summary>
        public string other1 { get; set; }
        public string other2 { get; set; }
        public string other3 { get; set; }
        public string other4 { get; set; }
        public string other5 { get; set; }
        public string other6 { get; set; }
        public string other7 { get; set; }
        public string other8 { get; set; }
        public string depart_no { get; set; }
    }
}
