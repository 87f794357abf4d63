using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// These are the columns shared by the item, category and brand target reports. Each subclass
    /// adds the procedure's project_no and project_name under its own names. Those names must match
    /// the aliases and default sorts in the matching services.
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisDTO:BaseReportDTO
    {
        /// <summary>
        /// 时间类型d-天,w-周,m-月
        /// </summary>
        public string time_type { get; set; }
        /// <summary>
        /// 计划日期
        /// </summary>
        public string plan_time { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 销售员号
        /// </summary>
        public string sale_id { get; set; }
        /// <summary>
        /// 销售员姓名
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 计划类型(I=品项;B=品牌;C-品类)
        /// </summary>
        public string plan_type { get; set; }

        /// <summary>
        /// 目标金额
        /// </summary>
        public decimal total_money { get; set; }
        /// <summary>
        /// 目标毛利
        /// </summary>
        public decimal total_profit { get; set; }
        /// <summary>
        /// 完成金额
        /// </summary>
        public decimal complete_money { get; set; }
        /// <summary>
        /// 完成率（金额）
        /// </summary>
        public decimal complete_money_rate { get; set; }
        /// <summary>
        /// 完成毛利
        /// </summary>
        public decimal complete_profit { get; set; }
        /// <summary>
        /// 完成率（毛利）
        /// </summary>
        public decimal complete_profit_rate { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 销售员计划分析报表(品项)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisItemDTO : RptVipSaleManSalePlanAnalysisDTO
    {
        /// <summary>
        /// 品项
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 品项名称
        /// </summary>
        public string item_name { get; set; }
    }

    /// <summary>
    /// 销售员计划分析报表(品类)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisClassDTO : RptVipSaleManSalePlanAnalysisDTO
    {
        /// <summary>
        /// 品类
        /// </summary>
        public string class_no { get; set; }
        /// <summary>
        /// 品类名称
        /// </summary>
        public string class_name { get; set; }
    }

    /// <summary>
    /// 销售员计划分析报表(品牌)
    /// </summary>
    public class RptVipSaleManSalePlanAnalysisBrandDTO : RptVipSaleManSalePlanAnalysisDTO
    {
        /// <summary>
        /// 品牌
        /// </summary>
        public string brand_no { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brand_name { get; set; }
    }
}
