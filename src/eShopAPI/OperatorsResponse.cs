/*
 * Returns operator-related data on top of the ApiResponse base: operator, salesman and data-grant
 * lists, plus a count and a flow id. Count is a separate stored int, not computed from any list.
 * It stays 0 unless set and can differ from the list sizes.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 操作员响应对象
    /// </summary>
    public class OperatorsResponse : ApiResponse
    {
        private int _operator_count;
        private List<t_sys_operator> _operator;
        private List<t_rm_saleman> _saleman;
        private List<t_sys_oper_data_grant> _datagrant;
        private long _flowId;
        public int Count
        {
            get { return _operator_count; }
            set { _operator_count = value; }
        }
        
        /// <summary>
        /// Null until assigned. Callers should not assume an empty list when nothing was loaded.
        /// </summary>
        public List<t_sys_operator> operators
        {
            get { return _operator; }
            set { _operator = value; }
        }
        public List<t_rm_saleman> saleMans
        {
            get { return _saleman; }
            set { _saleman = value; }
        }
        
        public List<t_sys_oper_data_grant> dataGrant
        {
            get { return _datagrant; }
            set { _datagrant = value; }
        }
        /// <summary>
        /// The long is stored independently of the lists and is 0 when never assigned.
        /// </summary>
        public long maxFlowId
        {
            get { return _flowId; }
            set { _flowId = value; }
        }

    }
}
