using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// A response that extends ApiResponse with a list of VipSpepriceMaster records, a count and a
    /// maximum date-time value.
    /// </summary>
    public class VipSpepriceMasterResponse : ApiResponse
    {
        /// <summary>
        /// Count is set by whoever fills the response and is never checked against the length of
        /// vipSpepriceMaster.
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

        private List<VipSpepriceMaster> _vipSpepriceMaster;
        public List<VipSpepriceMaster> vipSpepriceMaster
        {
            get
            {
                return this._vipSpepriceMaster;
            }
            set
            {
                this._vipSpepriceMaster = value;
            }
        }

        /// <summary>
        /// This is a non-nullable DateTime, so a response that never sets it carries
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _maxBkDateTime;
        public DateTime maxBkDateTime
        {
            get
            {
                return this._maxBkDateTime;
            }
            set
            {
                this._maxBkDateTime = value;
            }
        }
    }
}
