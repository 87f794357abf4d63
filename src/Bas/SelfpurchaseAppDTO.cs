using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Bas
{

    /// <summary>
    /// Header of one self-purchase document; its item lines carry the same sp_no. approve_flag is a
    /// string, so its codes compare as text ("3", not 3). Both dates may be null and are written
    /// through EvmetorDateTimeConverter rather than the default JSON date format.
    /// </summary>
    public class SelfpurchaseAppDTO : BaseEntityDTO
    {

        /// <summary>
        /// 單號
        /// </summary>
        public string sp_no { get; set; }

        /// <summary>
        /// 備忘錄
        /// </summary>
        public string sp_memo { get; set; }

        /// <summary>
        /// 供應商代號
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 供應商名稱
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 審核碼  0 刪除 1 未送審 3 審核  5 作廢
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 門市代號
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 門市名稱
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_id { get; set; }


        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 審核人
        /// </summary>
        public string confirm_id { get; set; }

        /// <summary>
        /// 審核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? confirm_date { get; set; }



    }
}
