/*
 * Holds one row of the per-branch tax ticket summary. Its property names match the aliases
 * branch_no, branch_name, ticketCount and sheetCount in RptTaxTicketBranchAppService's SELECT.
 */
using EVMETOR.ESHOP5.Application.Core;
 

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTaxTicketBranchDTO : BaseReportDTO
    {
		/// <summary>
        /// branch_no
        /// </summary>
        private string _branchNo;
        /// <summary>
        /// Null when the grouped tickets have no matching t_bd_branch_info row; the service removes
        /// such rows.
        /// </summary>
        public string branch_no
        {
            get
            {
                return _branchNo;
            }
            set
            {
                _branchNo = value;
            }
        }
        		/// <summary>
        /// branch_name
        /// </summary>
        private string _branchName;
        public string branch_name
        {
            get
            {
                return _branchName;
            }
            set
            {
                _branchName = value;
            }
        }
        		/// <summary>
        /// sheetCount
        /// </summary>
        private int _sheetCount;
        /// <summary>
        /// Count of distinct sale flows for branch codes whose first four characters equal
        /// branch_no; the report's date filters do not narrow it.
        /// </summary>
        public int sheetCount
        {
            get
            {
                return _sheetCount;
            }
            set
            {
                _sheetCount = value;
            }
        }
        		/// <summary>
        /// ticketCount
        /// </summary>
        private int _ticketCount;
        /// <summary>
        /// Count of this branch's tickets whose destroy is null, empty or '0', within the chosen
        /// filters.
        /// </summary>
        public int ticketCount
        {
            get
            {
                return _ticketCount;
            }
            set
            {
                _ticketCount = value;
            }
        }
    }
}
