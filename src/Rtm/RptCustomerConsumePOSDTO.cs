/*
 * Holds one row of the per-POS sales report. Property names repeat the query's column aliases, and
 * every value is nullable because the query's left joins can leave columns empty.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptCustomerConsumePOSDTO : BaseReportDTO
    {
        private string branchClsno;
        private string branchClsname;
        private string branchNo;
        private string branchName;
        private string posId;
        private string posDesc;
        private string operDate;
        private Nullable<decimal> posAmt;
        private Nullable<decimal> sumAmt;
        private Nullable<decimal> amtRate;
        private Nullable<int> posQty;
        private Nullable<int> sumQty;
        private Nullable<decimal> qtyRate;
        private Nullable<decimal> avgPrice;
        private Nullable<int> vipPosQty;

        public string branch_clsno { get => branchClsno; set => branchClsno = value; }
        public string branch_clsname { get => branchClsname; set => branchClsname = value; }

        public string branch_no { get => branchNo; set => branchNo = value; }
        public string branch_name { get => branchName; set => branchName = value; }

        public string pos_id { get => posId; set => posId = value; }
        public string pos_desc { get => posDesc; set => posDesc = value; }

        /// <summary>
        /// A string, because the query returns the day as varchar(10) text in yyyy-mm-dd form, not
        /// as a date.
        /// </summary>
        public string oper_date { get => operDate; set => operDate = value; }

        public decimal? pos_amt { get => posAmt; set => posAmt = value; }
        public decimal? sum_amt { get => sumAmt; set => sumAmt = value; }
        /// <summary>
        /// amt_rate and qty_rate hold plain fractions computed without scaling, such as 0.25 for a
        /// quarter of the branch total, not percentages.
        /// </summary>
        public decimal? amt_rate { get => amtRate; set => amtRate = value; }

        /// <summary>
        /// Counts of distinct flow numbers, so they are whole numbers, unlike the decimal amounts
        /// and rates.
        /// </summary>
        public int? pos_qty { get => posQty; set => posQty = value; }
        public int? sum_qty { get => sumQty; set => sumQty = value; }
        public decimal? qty_rate { get => qtyRate; set => qtyRate = value; }

        public decimal? avg_price { get => avgPrice; set => avgPrice = value; }
        public int? vip_pos_qty { get => vipPosQty; set => vipPosQty = value; }
    }
}
