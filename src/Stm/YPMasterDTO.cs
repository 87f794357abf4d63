using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The head of a pre-count sheet (YP, t_im_checkrecord_master): the branch, the shelf and the counter.
    /// </summary>
    public class YPMasterDTO : BaseBusinessMasterDTO
    {
        public string branch_no { get; set; }

        public string check_id { get; set; }

        public string check_name { get; set; }

        public string shelf_no { get; set; }

        public string order_status { get; set; }
    }
}
