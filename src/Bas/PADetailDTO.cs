using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// POS价格调整单调整明细表 DTO
    /// </summary>
    public class PADetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 调整对象(1,商品; 2,商品分类; 3,商品品牌; 4,商品厂商)
        /// </summary>
        public string oper_type { get; set; }

        /// <summary>
        /// 调整对象编码 
        /// </summary>
        public string oper_code { get; set; }

        /// <summary>
        /// 名称 
        /// </summary>
        public string code_name { get; set; }

        /// <summary>
        /// 调价依据
        /// </summary>
        public string price_type { get; set; }

        /// <summary>
        /// 价格基础
        /// </summary>
        public string baseprice_type { get; set; }

        /// <summary>
        /// 计算作业
        /// </summary>
        public string compute_sign { get; set; }

        /// <summary>
        /// 计算值 
        /// </summary>
        public decimal compute_val { get; set; }

        /// <summary>
        /// 价格尾数规则
        /// </summary>
        public string lastnum_type { get; set; }

        /// <summary>
        /// 小数位数 
        /// </summary>
        public string dec_num { get; set; }

        /// <summary>
        /// 备注 
        /// </summary>
        public string memo { get; set; }
    }
}
