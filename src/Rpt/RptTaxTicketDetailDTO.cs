/*
 * Holds one row of the tax ticket detail report. Each property name matches a column alias in
 * RptTaxTicketDetailAppService's SELECT, and the class extends BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
 

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTaxTicketDetailDTO : BaseReportDTO
    {
		/// <summary>
        /// branch_no
        /// </summary>
        private string _branchNo;
        /// <summary>
        /// Null when the ticket's branch has no t_bd_branch_info row; the service drops such rows
        /// before returning.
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
        /// payer
        /// </summary>
        private string _payer;
        /// <summary>
        /// Read directly from t.payer, with no alias.
        /// </summary>
        public string payer
        {
            get
            {
                return _payer;
            }
            set
            {
                _payer = value;
            }
        }
        		/// <summary>
        /// 销售单号
        /// </summary>
        private string _saleFlowNo;
        /// <summary>
        /// Filled from t.sale_flow_no, the column that the sheet_no condition matches by prefix.
        /// </summary>
        public string sale_flow_no
        {
            get
            {
                return _saleFlowNo;
            }
            set
            {
                _saleFlowNo = value;
            }
        }
        		/// <summary>
        /// sale_amount
        /// </summary>
        private decimal _saleAmount;
        /// <summary>
        /// Filled from t.amount. It is the only column the detail report totals, through
        /// SUM(sale_amount).
        /// </summary>
        public decimal sale_amount
        {
            get
            {
                return _saleAmount;
            }
            set
            {
                _saleAmount = value;
            }
        }
        		/// <summary>
        /// 发票号
        /// </summary>
        private string _ticketNo;
        /// <summary>
        /// Filled from t.ticket_no through the ticketNo alias.
        /// </summary>
        public string ticketNo
        {
            get
            {
                return _ticketNo;
            }
            set
            {
                _ticketNo = value;
            }
        }
        		/// <summary>
        /// 会员号
        /// </summary>
        private string _cardId;
        /// <summary>
        /// Filled from t.card_id, which is also the argument passed to dbo.fn_get_vip_name to
        /// produce cardFullName.
        /// </summary>
        public string cardId
        {
            get
            {
                return _cardId;
            }
            set
            {
                _cardId = value;
            }
        }
        		/// <summary>
        /// memo
        /// </summary>
        private string _memo;
        public string memo
        {
            get
            {
                return _memo;
            }
            set
            {
                _memo = value;
            }
        }
        		/// <summary>
        /// 会员名称
        /// </summary>
        private string _cardFullName;
        /// <summary>
        /// The result of dbo.fn_get_vip_name(t.card_id), computed in the query rather than read
        /// from a ticket column.
        /// </summary>
        public string cardFullName
        {
            get
            {
                return _cardFullName;
            }
            set
            {
                _cardFullName = value;
            }
        }
    }
}
