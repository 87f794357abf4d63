using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 推广指引单DTO 专用于从前端取数据
    /// </summary>
    public class PromotionGuideFEMasterDTO:BaseEntityDTO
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
        /// 计划备注
        /// </summary>
        public string PlanMemo { get; set; }
        /// <summary>
        /// 周有效
        /// </summary>
        public string Week { get; set; }
        /// <summary>
        /// 方案启用日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// 方案失效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// 启用时间
        /// </summary>
        public string TimeStart { get; set; }
        /// <summary>
        /// 失效时间
        /// </summary>
        public string TimeEnd { get; set; }
        /// <summary>
        /// 会员属性
        /// </summary>
        public string VipType { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime OperDate { get; set; }
        /// <summary>
        /// 操作员工
        /// </summary>
        public string OperMan { get; set; }
        /// <summary>
        /// 操作机构
        /// </summary>
        public string OperBranch { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? ConfirmDate { get; set; }
        /// <summary>
        /// 审核员工
        /// </summary>
        public string ConfirmMan { get; set; }
        /// <summary>
        /// 中止日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? StopDate { get; set; }
        /// <summary>
        /// 中止员工
        /// </summary>
        public string StopMan { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public bool ApproveFlag { get; set; }
        /// <summary>
        /// 单店则允许录入门店
        /// </summary>
        public List<BranchInfo> BranchNoList { get; set; }
        /// <summary>
        /// 生效门店范围
        /// Y 全部门店，N 单店，L 一类门店，M 二类门店
        /// </summary>
        public string range_type { get; set; }
        /// <summary>
        /// 方案类型
        /// 1 满减，2 满送，3 搭售，4 折扣
        /// </summary>
        public string rule_type { get; set; }
        /// <summary>
        /// FE方案商品明细
        /// </summary>
        public List<FEPromotionItemDTO> Item_details { get; set; }
        /// <summary>
        /// FE方案规则明细
        /// </summary>
        public List<FEPromotionRuleDTO> rule_details { get; set; }
        /// <summary>
        /// FE方案赠品明细
        /// </summary>
        public List<FEPromotionSendDTO> send_details { get; set; }
        /// <summary>
        /// 操作员姓名
        /// </summary>
        public string OperManName { get; set; }
        /// <summary>
        /// 审核员姓名
        /// </summary>
        public string ConfirmManName { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string VipTypeName { get; set; }
        /// <summary>
        /// 中止员工
        /// </summary>
        public string StopManName { get; set; }
        #endregion
    }
    /// <summary>
    /// FE专用-机构编号和机构名称
    /// </summary>
    public class BranchInfo
    {
        /// <summary>
        /// 机构编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string BranchName { get; set; }
    }
    /// <summary>
    /// FE方案赠品明细
    /// </summary>
    public class FEPromotionSendDTO
    {
        /// <summary>
        /// 赠送条件
        /// </summary>
        public string rule_para { get; set; }
        /// <summary>
        /// 商品
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }
    }
    /// <summary>
    /// FE方案规则明细
    /// </summary>
    public class FEPromotionRuleDTO
    {
        /// <summary>
        /// 满赠条件:购买满足此数量
        /// </summary>
        public decimal? full_qty { get; set; }
        /// <summary>
        /// 限定数量:每次订单限定
        /// </summary>
        public decimal? limit_qty { get; set; }
        /// <summary>
        /// 限定金额:每次订单限定
        /// </summary>
        public decimal? limit_amt { get; set; }
    }
    /// <summary>
    /// FE方案商品明细
    /// </summary>
    public class FEPromotionItemDTO
    {
        /// <summary>
        /// 商品
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 会员价1
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 会员价2
        /// </summary>
        public decimal? vip_price { get; set; }
    }
    /// <summary>
    /// 通过方案日期类型查询需要的数据
    /// </summary>
    public class FEItemDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 会员价1
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 会员价2
        /// </summary>
        public decimal? vip_price { get; set; }

        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }
    }
}
