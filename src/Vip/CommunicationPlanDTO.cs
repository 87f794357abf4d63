/*
 * Data contracts for the communication plan sheet. The master DTO's primary_key is plan_no, so an
 * empty plan number sends SaveSheet down the new-sheet path. The detail DTO carries the member
 * display fields shown in the list plus card_id and talk_status, which CreateDetail copies into
 * the detail entity with flow_id. The Edit variants hold the plan and detail fields on their own,
 * with the plan dates declared directly on the master.
 */
using System;
using System.Runtime.Serialization;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    [DataContract, Serializable]
    public partial class CommunicationPlanDTO : CommunicationMasterDTO
    {
        public override string primary_key
        {
            get { return this.plan_no; }
        }
        public string plan_no { get; set; }//计划编号
        public string plan_name { get; set; }//计划名称
        public string model_no { get; set; }//计划模版
        public string mk_no { get; set; }//营销计划
        public string talk_content { get; set; }//通讯内容
    }

    [DataContract, Serializable]
    public partial class CommunicationPlanDetailDTO : CommunicationDetailDTO
    {
        public string card_no { get; set; }//会员卡号
        public string vip_name { get; set; }//会员姓名
        public string vip_typename { get; set; }//会员类型
        public string vip_sex { get; set; }//会员性别
        public string mobile { get; set; }//手机号码
        public DateTime? oper_date { get; set; }//办卡日期

        /// <summary>
        /// CreateDetail does not read this; it takes the plan number from the master instead.
        /// </summary>
        public string plan_no { get; set; }//营销计划
        public string card_id { get; set; }//会员ID
        public string talk_status { get; set; }//通讯情况
    }

    /// <summary>
    /// Same plan fields, plus begin, end and finish dates; its primary_key is also plan_no.
    /// </summary>
    [DataContract, Serializable]
    public class CommunicationPlanEditDTO : CommunicationMasterDTO
    {
        public override string primary_key
        {
            get { return this.plan_no; }
        }
        public string plan_no { get; set; }//计划编号
        public string plan_name { get; set; }//计划名称
        public string model_no { get; set; }//计划模版
        public string mk_no { get; set; }//营销计划
        public DateTime? begin_date { get; set; }//开始日期
        public DateTime? end_date { get; set; }//截止日期
        public DateTime? finish_date { get; set; }//完成日期
        public string talk_content { get; set; }//通讯内容
    }

    /// <summary>
    /// Holds only the plan number, member id and communication status, beside flow_id from the base
    /// class.
    /// </summary>
    [DataContract, Serializable]
    public class CommunicationPlanEditDetailDTO : CommunicationDetailDTO
    {
        public string plan_no { get; set; }//营销计划
        public string card_id { get; set; }//会员ID
        public string talk_status { get; set; }//通讯情况
    }
}
