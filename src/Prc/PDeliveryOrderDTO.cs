using System;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// Order summary row. Its stop state is named stop_flag here, whereas the master DTO calls it
    /// isStop.
    /// </summary>
    public class PDeliveryOrderDTO
    {
        /// <summary>
        /// 企划单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 生成时是否已修改
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 是否终止
        /// </summary>
        public bool stop_flag { get; set; }

        /// <summary>
        /// 分店id集合
        /// </summary>
        public string branch_list { get; set; }

        /// <summary>
        /// 营业点编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 营业点名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public Nullable<DateTime> oper_date { get; set; }

        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 确认人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

    }
}
