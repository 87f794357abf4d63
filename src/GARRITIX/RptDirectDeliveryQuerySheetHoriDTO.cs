/*
 * Holds one row of a transfer-sheet report: the sending and receiving branch codes and names, the
 * sheet and voucher numbers, the status flags, the outgoing and incoming quantities and amounts
 * with and without tax, and the tax, date and memo for each side. The two dates are serialized
 * through EvmetorDateTimeConverter.
 */
using System;
using System.Data.SqlClient;
using Evmetor.Payments;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.BasicData.Contract;
using EVMETOR.ESHOP5.Domain.BasicData.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  public   class RptDirectDeliveryQuerySheetHoriDTO: BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string sheet_no { get; set; }
        public string voucher_no { get; set; }
        public string order_status { get; set; }
        public string approve_flag { get; set; }
        /// <summary>
        /// The quantity and amount fields are nullable, so a missing value stays null rather than
        /// becoming 0.
        /// </summary>
        public decimal? mo_qty { get; set; }
        public decimal? mo_amt { get; set; }
        public decimal? notax_mo_amt { get; set; }
        public decimal? mi_qty { get; set; }
        public decimal? mi_amt { get; set; }
        public decimal? notax_mi_amt { get; set; }
        public decimal? tax_amt_fh { get; set; }
        public decimal? tax_amt_sh { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date_fh { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date_sh { get; set; }
        public string memo_fh { get; set; }
        public string memo_sh { get; set; }
    }
}
