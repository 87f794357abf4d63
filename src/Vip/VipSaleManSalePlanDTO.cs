/*
 * Carries one plan record tied to a branch, a salesperson and a project: its plan type, period,
 * money and gross-profit targets, and who last modified it and when. Every property reads and
 * writes its own private field directly, with no validation, defaults or derived values, so
 * whatever a caller sets is returned unchanged. The class derives from BaseEntityDTO, whose
 * members sit alongside these.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VipSaleManSalePlanDTO DTO类
    /// </summary>
    public class VipSaleManSalePlanDTO : BaseEntityDTO 
    {
        /// <summary>
        /// flow_id is a non-nullable decimal, so a new instance reports 0 until it is set, while
        /// the other numeric and date fields start as null.
        /// </summary>
        private decimal __flow_id;
        /// <summary>
        /// plan_type, time_type and plan_time are plain strings, so their setters accept any text;
        /// the codes noted beside the properties are not enforced here.
        /// </summary>
        private string __plan_type;
        private string __branch_no;
        private string __branch_name;
        private string __time_type;
        private string __plan_time;
        /// <summary>
        /// Both targets are nullable: null means no target was given, which is not the same as a
        /// target of 0.
        /// </summary>
        private decimal? __total_money;
        private decimal? __total_profit;
        private string __sale_id;
        private string __sale_name;
        private string __project_no;
        private string __project_name;
        /// <summary>
        /// modify_date and modify_id are only stored; nothing in this class fills them in when
        /// another property changes.
        /// </summary>
        private DateTime? __modify_date;
        private string __modify_id;
        private string __memo;

        public decimal flow_id     //id      
        {
            get { return __flow_id; }
            set { __flow_id = value; }
        }
        public string plan_type     //计划类型1 销售计划2 进货计划      
        {
            get { return __plan_type; }
            set { __plan_type = value; }
        }
        public string branch_no     //单位编号      
        {
            get { return __branch_no; }
            set { __branch_no = value; }
        }
        public string branch_name     //单位      
        {
            get { return __branch_name; }
            set { __branch_name = value; }
        }
        public string time_type     //日期类型（季、月、周）      
        {
            get { return __time_type; }
            set { __time_type = value; }
        }
        public string plan_time     //计划日期1-4      
        {
            get { return __plan_time; }
            set { __plan_time = value; }
        }
        public decimal? total_money     //目标值      
        {
            get { return __total_money; }
            set { __total_money = value; }
        }
        public decimal? total_profit     //毛利额目标值      
        {
            get { return __total_profit; }
            set { __total_profit = value; }
        }
        public string sale_id     //商品采购      
        {
            get { return __sale_id; }
            set { __sale_id = value; }
        }
        public string sale_name
        {
            get { return __sale_name; }
            set { __sale_name = value; }
        }
        public string project_no     //项目名称      
        {
            get { return __project_no; }
            set { __project_no = value; }
        }
        public string project_name
        {
            get { return __project_name; }
            set { __project_name = value; }
        }
        public DateTime? modify_date     //修改时间      
        {
            get { return __modify_date; }
            set { __modify_date = value; }
        }
        public string modify_id     //修改用户      
        {
            get { return __modify_id; }
            set { __modify_id = value; }
        }
        public string memo
        {
            get { return __memo; }
            set { __memo = value; }
        }        
    }
}
