using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// PromotionInfoResponse
    /// </summary>
    public class PromotionInfoResponse : ApiResponse
    {
        /// <summary>
        /// A single Count sits beside three lists and is not computed from any of them, so it
        /// cannot be taken as the size of any one list. All three lists and cm stay null until set.
        /// </summary>
        private int _promotion_count;
        private List<t_rm_plan_rule> _planrule;
        private List<t_rm_plan_master> _planmaster;
        private List<t_rm_plan_detail> _plandetail;
        private long _flowId;
        private CmData _cm;
        public int Count
        {
            get { return _promotion_count; }
            set { _promotion_count = value; }
        }
        public List<t_rm_plan_rule> planRule
        {
            get { return _planrule; }
            set { _planrule = value; }
        }
        public List<t_rm_plan_master> planMaster
        {
            get { return _planmaster; }
            set { _planmaster = value; }
        }
        public List<t_rm_plan_detail> planDetail
        {
            get { return _plandetail; }
            set { _plandetail = value; }
        }
        public long maxFlowId
        {
            get { return _flowId; }
            set { _flowId = value; }
        }
        public CmData cm
        {
            get { return _cm; }
            set { _cm = value; }
        }
    }
}
