/*
 * Holds one row of the unpaid-records report. Its property names repeat the column aliases the
 * report query selects.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptGZQueryNotReturnDTO : BaseReportDTO
    {
        private string flowNo;
        private Nullable<DateTime> operDate;
        private string operId;
        private string operName;
        private Nullable<decimal> saleAmt;
        private Nullable<decimal> payAmt;
        private string payFlag;
        private string custNo;
        private string custName;
        private string custMan;
        private string custTel;

        public string flow_no { get => flowNo; set => flowNo = value; }

        /// <summary>
        /// The date is written through EvmetorDateTimeConverter instead of Newtonsoft's default
        /// date format.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get => operDate; set => operDate = value; }
        public string oper_id { get => operId; set => operId = value; }
        public string oper_name { get => operName; set => operName = value; }

        public Nullable<decimal> sale_amt { get => saleAmt; set => saleAmt = value; }
        /// <summary>
        /// The query defaults pay_amt to 0.00, so it is not null from that query; sale_amt may be
        /// null.
        /// </summary>
        public Nullable<decimal> pay_amt { get => payAmt; set => payAmt = value; }
        /// <summary>
        /// Receives the label text the query computes, not the stored '0' flag.
        /// </summary>
        public string pay_flag { get => payFlag; set => payFlag = value; }
        /// <summary>
        /// Lines up with temp_cust_no, which the query aliases as cust_no.
        /// </summary>
        public string cust_no { get => custNo; set => custNo = value; }
        public string cust_name { get => custName; set => custName = value; }
        public string cust_man { get => custMan; set => custMan = value; }
        public string cust_tel { get => custTel; set => custTel = value; }
    }
}
