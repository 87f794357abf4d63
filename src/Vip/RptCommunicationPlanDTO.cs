/*
 * Holds one row of the plan report: the plan's own fields, the member's contact status on that
 * plan, and the member's sales person, card type and branch. Property names equal the column
 * aliases of the report's select list one for one. Three string fields hold a numeric code when
 * loaded and a display label after the export step rewrites them.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptCommunicationPlanDTO : BaseReportDTO
    {
        /// <summary>
        /// Read from the plan master, and also the report's default sort key.
        /// </summary>
        private string mk_no_;
        /// <summary>
        /// 计划代码
        /// </summary>
        public string mk_no
        {
            get { return mk_no_; }
            set { mk_no_ = value; }
        }

        private string plan_no_;
        /// <summary>
        /// 沟通计划单号
        /// </summary>
        public string plan_no
        {
            get { return plan_no_; }
            set { plan_no_ = value; }
        }

        /// <summary>
        /// Holds code '0' to '3' as loaded, and a label or an empty string after export.
        /// </summary>
        private string plan_approve_flag_;
        /// <summary>
        /// 计划状态
        /// </summary>
        public string plan_approve_flag
        {
            get { return plan_approve_flag_; }
            set { plan_approve_flag_ = value; }
        }

        private string talk_content_;
        /// <summary>
        /// 内容
        /// </summary>
        public string talk_content
        {
            get { return talk_content_; }
            set { talk_content_ = value; }
        }

        private DateTime? begin_date_;
        /// <summary>
        /// 执行时间-start
        /// </summary>
        public DateTime? begin_date
        {
            get { return begin_date_; }
            set { begin_date_ = value; }
        }

        private DateTime? end_date_;
        /// <summary>
        /// 执行时间-end
        /// </summary>
        public DateTime? end_date
        {
            get { return end_date_; }
            set { end_date_ = value; }
        }

        /// <summary>
        /// Comes from the plan's model through a left join, so it is null when no model matches;
        /// export turns null into an empty string.
        /// </summary>
        private string plan_talk_type_;
        /// <summary>
        /// 任务类型
        /// </summary>
        public string plan_talk_type
        {
            get { return plan_talk_type_; }
            set { plan_talk_type_ = value; }
        }

        /// <summary>
        /// Never null as loaded, because the select maps a missing value to '0'. Export then
        /// replaces the code with a label.
        /// </summary>
        private string talk_status_;
        /// <summary>
        /// 完成状态
        /// </summary>
        public string talk_status
        {
            get { return talk_status_; }
            set { talk_status_ = value; }
        }
        
        /// <summary>
        /// The member's own sales person, taken from the member record.
        /// </summary>
        private string sale_id_;
        /// <summary>
        /// 会员人员代码
        /// </summary>
        public string sale_id
        {
            get { return sale_id_; }
            set { sale_id_ = value; }
        }
        
        private string sale_name_;
        /// <summary>
        /// 会员人员姓名
        /// </summary>
        public string sale_name
        {
            get { return sale_name_; }
            set { sale_name_ = value; }
        }

        private string card_type_name_;
        /// <summary>
        /// 会员类型
        /// </summary>
        public string card_type_name
        {
            get { return card_type_name_; }
            set { card_type_name_ = value; }
        }
        
        /// <summary>
        /// Key from the plan detail that is used to join the member record. card_no and the other
        /// member fields are read from that record, so they are null when no member matches.
        /// </summary>
        private string card_id_;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id
        {
            get { return card_id_; }
            set { card_id_ = value; }
        }
        
        private string card_no_;
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no
        {
            get { return card_no_; }
            set { card_no_ = value; }
        }
        
        private string vip_name_;
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name
        {
            get { return vip_name_; }
            set { vip_name_ = value; }
        }

        private string vip_sex_;
        /// <summary>
        /// 会员性别
        /// </summary>
        public string vip_sex
        {
            get { return vip_sex_; }
            set { vip_sex_ = value; }
        }

        private string mobile_;
        /// <summary>
        /// 联系电话
        /// </summary>
        public string mobile
        {
            get { return mobile_; }
            set { mobile_ = value; }
        }

        /// <summary>
        /// Branch where the member is registered, looked up through the member's branch number. It
        /// is null when either the member or the branch is not found.
        /// </summary>
        private string branch_name_;
        /// <summary>
        /// 登记门店
        /// </summary>
        public string branch_name
        {
            get { return branch_name_; }
            set { branch_name_ = value; }
        }
    }
}
