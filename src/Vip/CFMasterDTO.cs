/*
 * Head of a CF sheet: branch, member card, salesperson, pay way, work date, and confirmer with
 * name. isApproved is a plain bool, so it defaults to false.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFMasterDTO : BaseSheetMasterDTO
    {
        public string branch_no { get; set; }
        public string card_id { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        public bool isApproved { get; set; }
        public string pay_way { get; set; }
        public string sale_id { get; set; }
        public DateTime? work_date { get; set; }
    }
}
