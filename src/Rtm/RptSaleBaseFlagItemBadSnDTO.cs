using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商品串码异常 报表（同一串码重复销售）
    /// </summary>
    public class RptSaleBaseFlagItemBadSnDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品串码
        /// </summary>
        public string item_sn { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public string oper_type { get; set; }

        /// <summary>
        /// 异常说明
        /// </summary>
        public string exceptionID { get; set; }

        /// <summary>
        /// 商品属性1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 商品属性2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 商品属性3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 商品属性4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 商品属性5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 商品属性6
        /// </summary>
        public string pro_code6 { get; set; }
    }
}
