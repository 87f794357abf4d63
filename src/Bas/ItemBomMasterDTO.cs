using System;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 组合商品BOM基础档案
    /// </summary>
    public class ItemBomMasterDTO
    {
        /// <summary>
        /// 组合服务品号
        /// </summary>
        public string comb_item_no { get; set; }

        /// <summary>
        /// BOM编号
        /// </summary>
        public string bom_no { get; set; }

        /// <summary>
        /// BOM名称
        /// </summary>
        public string bom_name { get; set; }

        /// <summary>
        /// 创建人员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 修改人员
        /// </summary>
        public string modi_id { get; set; }

        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime? modi_date { get; set; }

        /// <summary>
        /// 是否默认
        /// </summary>
        public string is_default { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 成本单价*
        /// </summary>
        public decimal cost_price { get; set; }

        /// <summary>
        /// 预估耗损率
        /// </summary>
        public decimal loserate { get; set; }

        /// <summary>
        /// 资料复核否
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 批量产制（ID批号）
        /// </summary>
        public string Batch_output { get; set; }

        /// <summary>
        /// C_BOM说明记录（制程技术记录）
        /// </summary>
        public string Bom_explain { get; set; }
    }
}
