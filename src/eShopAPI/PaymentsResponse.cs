/*
 * Returns payment-method records on top of ApiResponse, together with a count and a flow id, each
 * stored as given. Count is not derived from the payments list, so the two agree only if the
 * filler sets both.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 付款方式
    /// </summary>
    public class PaymentsResponse : ApiResponse
    {
        private int _payment_count;
        private List<t_bd_payment_info> _payment;
        private long _flowId;
        public int Count
        {
            get { return _payment_count; }
            set { _payment_count = value; }
        }
        public List<t_bd_payment_info> payments
        {
            get { return _payment; }
            set { _payment = value; }
        }
        /// <summary>
        /// The value is 0 until assigned.
        /// </summary>
        public long maxFlowId
        {
            get { return _flowId; }
            set { _flowId = value; }
        }
    }
}
