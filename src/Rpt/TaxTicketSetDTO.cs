/*
 * Carries one branch's tax-ticket settings: a tax value, payer and checker names, and the seller's
 * address, phone, bank and account. Each public property, named in lower case with underscores,
 * only reads and writes a private field, with no checks or conversion.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class TaxTicketSetDTO
    {
        private long id;
        private string branchNo;
        private decimal taxRate;
        private string payerName;
        private string checkerName;
        private string salerAddr;
        private string salerTel;
        private string salerBank;
        private string salerAccount;

        public long Id { get => id; set => id = value; }
        public string branch_no { get => branchNo; set => branchNo = value; }
        /// <summary>
        /// The tax property is a decimal backed by taxRate; any value is accepted unchanged.
        /// </summary>
        public decimal tax { get => taxRate; set => taxRate = value; }
        public string payer { get => payerName; set => payerName = value; }
        public string checker { get => checkerName; set => checkerName = value; }
        public string saler_addr { get => salerAddr; set => salerAddr = value; }
        public string saler_tel { get => salerTel; set => salerTel = value; }
        public string saler_bank { get => salerBank; set => salerBank = value; }
        public string saler_account { get => salerAccount; set => salerAccount = value; }
    }
}
