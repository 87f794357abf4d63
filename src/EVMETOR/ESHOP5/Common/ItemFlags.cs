namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Code values of the item status columns (t_bd_item_info and the item DTOs). The sheet
    /// services mostly compare these codes as literals; these names say what each code means.
    /// </summary>
    public static class ItemFlags
    {
        /// <summary>status "1" (item may be traded) and item_stock "1" (stock is managed).</summary>
        public const string ENABLE = "1";

        /// <summary>sale_flag "2": the item is retired (淘汰).</summary>
        public const string ELIMINATED = "2";

        /// <summary>sale_flag "3": purchasing of the item is stopped (停购).</summary>
        public const string TAKING_OUT_OF_SERVICE = "3";

        /// <summary>combine_sta "1": a bundle (捆绑商品), sold as its component items.</summary>
        public const string IS_BUNDLING = "1";

        /// <summary>combine_sta "P": an auto-processed combination (自动加工商品).</summary>
        public const string IS_COMBINE = "P";
    }
}
