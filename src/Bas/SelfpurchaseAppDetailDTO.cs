using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One item line, tied to its header by sp_no. sup_rate is a percentage, not a fraction: a cost
    /// of 150 with sup_rate 20 keeps 150*20/100 = 30.
    /// </summary>
    public class SelfpurchaseAppDetailDTO : BaseEntityDTO
    {


        /// <summary>
        /// 單號
        /// </summary>
        public string sp_no { get; set; }

        /// <summary>
        /// 序號
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 自購保留百分比(成本*保留百分比/100)
        /// </summary>
        public decimal? sup_rate { get; set; }

        /// <summary>
        /// 商品編號
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 單位代號
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 尺寸
        /// </summary>
        public string item_size { get; set; }


    }
}
