using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 分店收支单（AO）主表
    /// </summary>
    public class AOMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 经手人
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 经手人名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 收支方式：1 应收款，-1 应付款
        /// </summary>
        public int? inout_flag { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 审核人名称
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 是否已审核
        /// </summary>
        public bool isApproved { get; set; }
    }

    /// <summary>
    /// 分店收支单（AO）明细
    /// </summary>
    public class AODetailDTO : BaseSheetDetailDTO
    {
        /// <summary>
        /// 费用编码
        /// </summary>
        public string fee_code { get; set; }

        /// <summary>
        /// 费用名称
        /// </summary>
        public string dfgdfg { get; set; }

        /// <summary>
        /// 费用金额
        /// </summary>
        public decimal? fee_amount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 分店收支单（AO）列表行
    /// </summary>
    public class AOOrderDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 收支方式
        /// </summary>
        public int? inout_flag { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        public decimal? sheet_amount { get; set; }

        /// <summary>
        /// 审核标志
        /// </summary>
        public string approve_flag { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// 收支单明细按行号（flow_id）去重：明细与费用编码关联时，一行只留一次
    /// </summary>
    public class AODetailsDTOComparer : IEqualityComparer<AODetailDTO>
    {
        public bool Equals(AODetailDTO x, AODetailDTO y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(AODetailDTO obj)
        {
            return obj == null ? 0 : obj.flow_id.GetHashCode();
        }
    }
}
