using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    //该类继承自BaseBusinessMasterDTO 几个主要字段详见BaseBusinessMasterDTO的描述
    public class YDMasterDTO : BaseBusinessMasterDTO
    {
        ///<summary>是否停用】</summary>
        public bool? isStop { get; set; }

        ///<summary>主供编号】</summary>
        public string sup_no { get; set; }

        ///<summary>主供名称】</summary>
        public string sup_name { get; set; }

        ///<summary>调出门店编号】</summary>
        public string branch_no { get; set; }

        ///<summary>调入门店编号】</summary>
        public string d_branch_no { get; set; }

        ///<summary>调入门店名】</summary>
        public string d_branch_name { get; set; }

        ///<summary>调出门店名】</summary>
        public string branch_name { get; set; }

        ///<summary>移库日期】</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        ///<summary>制单人ID】</summary>
        public string order_man { get; set; }

        ///<summary>制单人】</summary>
        public string order_manName { get; set; }

        ///<summary>物流状态】</summary>
        public string order_status { get; set; }

        ///<summary>审核状态】</summary>
        public string audit_status { get; set; }
    }
}
