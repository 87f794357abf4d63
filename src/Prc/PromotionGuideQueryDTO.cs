using System;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 推广指引单查询DTO
    /// </summary>
    public class PromotionGuideQueryDTO
    {
        #region 属性
        /// <summary>
        /// 计划单号
        /// </summary>
        public string PlanNo { get; set; }
        /// <summary>
        /// 计划名称
        /// </summary>
        public string PlanName { get; set; }
        /// <summary>
        /// 方案启用日期
        /// </summary>        
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// 方案失效日期
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// 会员属性
        /// </summary>
        public string VipType { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>        
        public DateTime OperDate { get; set; }
        /// <summary>
        /// 操作员工
        /// </summary>
        public string OperMan { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>        
        public DateTime? ConfirmDate { get; set; }
        /// <summary>
        /// 审核员工
        /// </summary>
        public string ConfirmMan { get; set; }
        /// <summary>
        /// 中止日期
        /// </summary>       
        public DateTime? StopDate { get; set; }
        /// <summary>
        /// 中止员工
        /// </summary>
        public string StopMan { get; set; }
        /// <summary>
        /// 有效星期
        /// </summary>
        public string DayTypeName { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public bool IsApproved { get; set; }
        /// <summary>
        /// 中止状态
        /// </summary>
        public bool IsStopped { get; set; }
        #endregion
    }
}
