using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// Credit check of a wholesale customer: the credit line is credit_amt of its
    /// t_bd_supcust_info row (supcust_flag "C"); the open receivables are the unpaid part
    /// (sheet_amt - paid_amt) of its approved sale sheets (SS) less that of its approved
    /// returns (RI).
    /// </summary>
    public class CustomerValidator : ICustomerValidator
    {
        public bool ValidOverCredit(string custId, decimal amount)
        {
            if (string.IsNullOrWhiteSpace(custId))
                return false;
            string key = custId.Trim();
            using (var repository = new EvmetorRepository())
            {
                decimal? credit = repository.t_bd_supcust_info
                    .Where(e => e.supcust_flag == "C" && e.supcust_no == key)
                    .Select(e => e.credit_amt).FirstOrDefault();
                if (!credit.HasValue || credit.Value <= 0)
                    return false;
                var open = repository.t_wm_sheet_master
                    .Where(e => e.supcust_no == key && e.approve_flag == ApproveFlag.Approved
                        && (e.trans_no == "SS" || e.trans_no == "RI"))
                    .Select(e => new { e.trans_no, unpaid = (e.sheet_amt ?? 0) - (e.paid_amt ?? 0) })
                    .ToList();
                decimal receivable = open.Sum(e => e.trans_no == "RI" ? -e.unpaid : e.unpaid);
                return receivable + amount > credit.Value;
            }
        }
    }
}
