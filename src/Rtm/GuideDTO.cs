using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;
using System.Data.Entity;
using System.Diagnostics.Contracts;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Full guide record passed between layers and serialized to JSON; inherits shared members from
    /// BaseEntityDTO. Codes such as guide_cls_no, branch_no, pay_way and agency_no travel together
    /// with their display names, so both must be filled together or the name will not match its
    /// code. Only oper_date uses EvmetorDateTimeConverter, so its JSON date format can differ from
    /// other DateTime values; a null oper_date stays null. sale_discount is nullable, so null means
    /// no discount was given, which is not the same as zero.
    /// </summary>
    public class GuideDTO : BaseEntityDTO
    {
        /// <summary>
        /// 导游编号
        /// </summary>
        public string guide_no { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string guide_name { get; set; }
        /// <summary>
        /// 导游类型编号
        /// </summary>
        public string guide_cls_no { get; set; }
        /// <summary>
        /// 导游类型名称
        /// </summary>
        public string guide_cls_name { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string sex { get; set; }
        /// <summary>
        /// 所在门市
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 所在门市名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 付款方式编号
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 代理商编号
        /// </summary>
        public string agency_no { get; set; }
        /// <summary>
        /// 代理商名称
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 是否本地
        /// </summary>
        public string is_locate { get; set; }
        /// <summary>
        /// 开户行名称
        /// </summary>
        public string bank_name { get; set; }
        /// <summary>
        /// 开户行地址
        /// </summary>
        public string bank_address { get; set; }
        /// <summary>
        /// 银行账号
        /// </summary>
        public string bank_cardno { get; set; }
        /// <summary>
        /// 销售优惠
        /// </summary>
        public decimal? sale_discount { get; set; }

    }
}
