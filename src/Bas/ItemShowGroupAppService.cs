using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Data shape for one product display group: its item number, name, picture link and note.
    /// </summary>
    public class ItemShowGroupDTO : BaseEntityDTO
    {
        /// <summary>
        /// 商品组别项次
        /// </summary>
        public decimal group_id { get; set; }
        /// <summary>
        /// 组别名稱
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// 組別圖示連結
        /// </summary>
        public string group_picture { get; set; }
        /// <summary>
        /// 註解
        /// </summary>
        public string memo { get; set; }

    }


    /// <summary>
    /// Carries the same four group fields as ItemShowGroupDTO; the two shapes must be kept in step
    /// by hand.
    /// </summary>
    public class ItemShowGroupYDTO : BaseEntityDTO
    {
        /// <summary>
        /// 商品组别项次
        /// </summary>
        public decimal group_id { get; set; }
        /// <summary>
        /// 组别名稱
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// 組別圖示連結
        /// </summary>
        public string group_picture { get; set; }
        /// <summary>
        /// 註解
        /// </summary>
        public string memo { get; set; }

    }
}
