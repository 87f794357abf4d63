/*
 * Returns POS status records on top of ApiResponse, along with a count and a flow id. The three
 * values are set independently. Count is not taken from posInfo, and the flow id is named
 * pos_maxFlowId rather than maxFlowId as in the sibling responses.
 */
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// PosInfoResponse 的摘要说明
    /// </summary>
    public class PosInfoResponse : ApiResponse
    {
        private int _pos_count;

        private List<t_sys_pos_status> _pos_info;

        private long _flowId;

        /// <summary>
        /// It stays 0 unless assigned and is not kept in step with posInfo.
        /// </summary>
        public int Count
        {
            get
            {
                return this._pos_count;
            }
            set
            {
                this._pos_count = value;
            }
        }

        public List<t_sys_pos_status> posInfo
        {
            get
            {
                return this._pos_info;
            }
            set
            {
                this._pos_info = value;
            }
        }

        /// <summary>
        /// Long value that is 0 when never assigned.
        /// </summary>
        public long pos_maxFlowId
        {
            get
            {
                return this._flowId;
            }
            set
            {
                this._flowId = value;
            }
        }
    }
}
