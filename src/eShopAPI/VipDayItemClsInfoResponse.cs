/*
 * A response that extends ApiResponse with a list of t_rm_vipday_itemcls rows, a count and a
 * maximum flow id.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class VipDayItemClsInfoResponse : ApiResponse
    {
        /// <summary>
        /// Count is stored on its own and is not worked out from vipdayItemCls, so the two can
        /// disagree.
        /// </summary>
        private int _Count;
        public int Count
        {
            get
            {
                return this._Count;
            }
            set
            {
                this._Count = value;
            }
        }

        private List<t_rm_vipday_itemcls> _vipdayItemCls;
        public List<t_rm_vipday_itemcls> vipdayItemCls
        {
            get
            {
                return this._vipdayItemCls;
            }
            set
            {
                this._vipdayItemCls = value;
            }
        }

        /// <summary>
        /// This is a long with a default of 0 when it is not set.
        /// </summary>
        private long _maxFlowId;
        public long maxFlowId
        {
            get
            {
                return this._maxFlowId;
            }
            set
            {
                this._maxFlowId = value;
            }
        }
    }
}
