namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 连锁商品档案维护 商品验证DTO
    /// </summary>
    public class DMValidateItemDTO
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
        /// 原编号
        /// </summary>
        public string comb_item_no { get; set; }

        /// <summary>
		/// 原名称
		/// </summary>
        public string comb_item_name { get; set; }
    }
}
