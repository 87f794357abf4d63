/*
 * An upload request that adds one payload to ApiRequest: the list of VipBirthdayPlanFlow records
 * held in dtFlow.
 */
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    public class UploadVipBirthdayPlanFlowRequest : ApiRequest
    {
        /// <summary>
        /// The property stores the caller's list as given, so later changes to that list show
        /// through.
        /// </summary>
        private List<VipBirthdayPlanFlow> _dtFlow;
        public List<VipBirthdayPlanFlow> dtFlow
        {
            get
            {
                return this._dtFlow;
            }
            set
            {
                this._dtFlow = value;
            }
        }

    }
}
