/*
 * Data shapes passed between the VIP sheet services and their callers: FullGiftDTO for consumption
 * gift registration, and ZSDetailDTO, the detail row of the ZS points-exchange sheet.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    #region FOR 消费赠券登记
    public class FullGiftDTO
    {
        public string sheet_no { get; set; }
        public string sheet_memo { get; set; }
        /// <summary>
        /// Only oper_date goes through EvmetorDateTimeConverter; begin_date and end_date use
        /// Newtonsoft's default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_manName { get; set; }
        public decimal? buy_qty { get; set; }
        public decimal? gift_qty { get; set; }
        public DateTime? begin_date { get; set; }
        public DateTime? end_date { get; set; }
    }
    #endregion


    #region FOR 积分兑换赠品登记ZS
    public class ZSDetailDTO : BaseSheetDetailDTO
    {

        public string card_id { get; set; }

        public string plan_no { get; set; }

        public string vip_name { get; set; }

        /// <summary>
        /// Nullable. The footer sum counts a null as zero, and GetQtyNum totals it per card_id,
        /// where a zero or negative total is checked against acc_qty.
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// memo
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// acc_qty
        /// </summary>
        public decimal? acc_qty { get; set; }

        public decimal? dec_qty { get; set; }

        public decimal? gaway_qty { get; set; }

        public DateTime? oper_date { get; set; }
    }
    public class ZSItemDTO
    {

    }
    #endregion
}
