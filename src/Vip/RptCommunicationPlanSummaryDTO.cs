/*
 * Holds one row of the plan summary: a plan, its date range, one sales person and that person's
 * task counts. The first eight properties come from the summary select by alias. task_done_percent
 * is not in the select and is filled afterwards by the service's Query.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptCommunicationPlanSummaryDTO : BaseReportDTO
    {
        private string plan_no_;
        /// <summary>
        /// 沟通计划单号
        /// </summary>
        public string plan_no
        {
            get { return plan_no_; }
            set { plan_no_ = value; }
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

        /// <summary>
        /// Count of non-null member card ids in the group.
        /// </summary>
        private int target_task_count_;
        /// <summary>
        /// 目标任务数
        /// </summary>
        public int target_task_count
        {
            get { return target_task_count_; }
            set { target_task_count_ = value; }
        }

        /// <summary>
        /// Rows with status 2. Together with task_todo_count it covers every joined row of the
        /// group.
        /// </summary>
        private int task_done_count_;
        /// <summary>
        /// 已完成任务数
        /// </summary>
        public int task_done_count
        {
            get { return task_done_count_; }
            set { task_done_count_ = value; }
        }

        private int task_todo_count_;
        /// <summary>
        /// 未完成任务数
        /// </summary>
        public int task_todo_count
        {
            get { return task_todo_count_; }
            set { task_todo_count_ = value; }
        }

        /// <summary>
        /// A ratio rounded to four places, not multiplied by 100, so 0.3333 means one third done.
        /// It stays 0 when the target is 0.
        /// </summary>
        private decimal task_done_percent_;
        /// <summary>
        /// 完成百分比
        /// </summary>
        public decimal task_done_percent
        {
            get { return task_done_percent_; }
            set { task_done_percent_ = value; }
        }
    }
}
