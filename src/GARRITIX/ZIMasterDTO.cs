/*
 * Header of a business sheet, adding supplier, branch, operator and voucher fields to
 * BaseBusinessMasterDTO, mostly as code and display-name pairs.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class ZIMasterDTO : EVMETOR.ESHOP5.Application.Core.BaseBusinessMasterDTO
    {
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string order_man { get; set; }
        public string order_manName { get; set; }

        public string voucher_no { get; set; }
        /// <summary>
        /// Second branch pair, held apart from branch_no.
        /// </summary>
        public string out_branch_no { set; get; }
        public string out_branch_name { get; set; }
    }
}
