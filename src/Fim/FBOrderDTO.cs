using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Row shape for listing supplier payment sheets. Amounts and dates go through the Evmetor
    /// converters, so their JSON format follows those converters and not the Newtonsoft defaults.
    /// </summary>
    public class FSOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { set; get; }

        /// <summary>
        /// 是否审核
        /// </summary>
        public bool approved { set; get; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { set; get; }

        /// <summary>
        /// Operator shown by name only, with no code beside it.
        /// </summary>
        public string oper_name { set; get; }

        /// <summary>
        /// Nullable, so a sheet with no operation date still serializes.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }

        public string confirm_manName { set; get; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { set; get; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { set; get; }
    }
    /// <summary>
    /// One line of a supplier payment sheet. The fields are the same as in FBDetailDTO.
    /// </summary>
    public class FSDetailDTO:BaseSheetDetailDTO
    {

        /// <summary>
        /// 销售交班单号
        /// </summary>
        public string flow_no { set; get; }

        /// <summary>
        /// 券号
        /// </summary>
        public string giftcert_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal preferential_amt { get; set; }

        /// <summary>
        /// 分成类型
        /// </summary>
        public string share_type { get; set; }

        /// <summary>
        /// 分成比例
        /// </summary>
        public decimal share_rate { get; set; }

        /// <summary>
        /// 分成金额
        /// </summary>
        public decimal share_amt { get; set; }

        /// <summary>
        /// CHR选定标志
        /// </summary>
        public string chr_selected { get; set; }
    }
}
