namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// POS价格调整单商品货品组合验证的商品 DTO
    /// </summary>
    public class PAValidateItemDTO
    {
        /// <summary>
        /// 单一货品编号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 单一货品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 组合货品编号
        /// </summary>
        public string comb_item_no { get; set; }

        /// <summary>
        /// 组合货品名称
        /// </summary>
        public string comb_item_name { get; set; }
    }
}
