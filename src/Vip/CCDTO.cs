using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Detail line of a conversion sheet, serialized to JSON; dates are written in year-month-day
    /// form by the attribute converter.
    /// </summary>
    public class CCDetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        ///     商品代码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        ///     商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        ///  零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        ///     库存数量
        /// </summary>
        public decimal? old_qty { get; set; }

        /// <summary>
        ///     转换数量
        /// </summary>
        public decimal? num2 { get; set; }
        /// <summary>
        ///     实配数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        ///     积分
        /// </summary>
        public decimal? old_amt { get; set; }
        /// <summary>
        ///     积分抵换使用
        /// </summary>
        public decimal? num1 { get; set; }

        /// <summary>
        ///     备注
        /// </summary>
        public string comments { get; set; }
        /// <summary>
        /// 优惠起始日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? begin_date { get; set; }
        /// <summary>
        /// 优惠结束日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }
        /// <summary>
        /// Every new line starts valid; code that rejects a line has to clear isValid explicitly.
        /// </summary>
        public CCDetailDTO()
        {
            this.isValid = true;
        }
        public bool isValid { get; set; }
    }


    /// <summary>
    /// Header of a conversion sheet; approval fields are set in DealApproveReturnMasterDTO, and
    /// work_date keeps its time part through EvmetorDateTimeConverter.
    /// </summary>
    public class CCMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// 客户类型
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// Sits next to card_id, the member card number, and has no summary of its own.
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        ///     门店代码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        ///     营业员代码
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        ///     营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        ///     门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        ///     审批经办人代码
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        ///     审批人名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        ///     发生日期(扣货款日期、)
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        //审核状态
        public bool isApproved { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 付款方式描述
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 指定兑换商品
        /// </summary>
        public string ori_item_no { get; set; }
        /// <summary>
        /// 兑换商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 兑换商品数量
        /// </summary>
        public decimal? ori_qty { get; set; }
        /// <summary>
        /// 兑换商品其金额
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 商品合计应收金额
        /// </summary>
        public decimal? sheet_amt { get; set; }
    }

    /// <summary>
    /// Row of the sheet list view; sheet_amt and oper_date are written through the custom JSON
    /// converters, so their text form depends on those classes.
    /// </summary>
    public class CCOrderDTO
    {
        /// <summary>
        ///     单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        ///     审核状态
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        ///     门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        ///     单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }

        /// <summary>
        ///     操作员代码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        ///     操作员名称
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        ///     操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        ///     经办人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        ///     备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        ///     对于调总部的情况，会带出供应商的名称
        /// </summary>
        public string sup_name { get; set; }

    }
}
