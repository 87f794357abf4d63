namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// RemainQty and CostPrice are nullable, so a missing figure stays distinct from zero. ItemId
    /// is not nullable and reads 0 when unset. Each row names its branch by both number and name.
    /// </summary>
    public class StockRemainProp
    {
        /// <summary>
        /// 商品内部系统编号，后台商品数据导入标识
        /// </summary>
        public long ItemId { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? RemainQty { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? CostPrice { get; set; }
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 商品吊牌货号（如:同款不同色，吊牌货号是一样的）
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 库存所属门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 库存所属门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 商品分类大类编号，实际对应为：t_item的CLS_NO
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
    }
}
