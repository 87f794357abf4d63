using System;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using System.Data.Common;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Sales-guide category record. parent_cls_no points to another category's guide_cls_no,
    /// forming a tree.
    /// </summary>
    public class GuideClsDTO
    {
        /// <summary>
        ///导购分类编码
        /// </summary>
        public string guide_cls_no { get; set; }
        /// <summary>
        ///导购分类名称
        /// </summary>
        public string guide_cls_name { get; set; }
        /// <summary>
        ///父导购分类
        /// </summary>
        public string parent_cls_no { get; set; }
        /// <summary>
        ///返点率
        /// </summary>
        public decimal? return_rate { get; set; }
        /// <summary>
        ///备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        ///操作工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        ///操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
    }
    /// <summary>
    /// Agency category record, laid out the same as the sales-guide category. parent_cls_no refers
    /// to another agency_cls_no.
    /// </summary>
    public class AgencyClsDTO
    {
        /// <summary>
        ///代理商分类编码
        /// </summary>
        public string agency_cls_no { get; set; }
        /// <summary>
        ///代理商分类名称
        /// </summary>
        public string agency_cls_name { get; set; }
        /// <summary>
        ///父代理商分类
        /// </summary>
        public string parent_cls_no { get; set; }
        /// <summary>
        ///返点率
        /// </summary>
        public decimal? return_rate { get; set; }
        /// <summary>
        ///备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        ///操作工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        ///操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
    }
}

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Agency record. agency_cls_no links it to an agency category, and parent_agency names a
    /// superior unit.
    /// </summary>
    public class AgencyDTO
    {
        /// <summary>
        /// 代理商编码
        /// </summary>
        public string agency_no { get; set; }
        /// <summary>
        /// 代理商名称
        /// </summary>
        public string agency_name { get; set; }
        /// <summary>
        /// 代理商分类
        /// </summary>
        public string agency_cls_no { get; set; }
        /// <summary>
        /// 省市
        /// </summary>
        public string province_no { get; set; }
        /// <summary>
        /// 详细地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact_person { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 操作工号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 上级单位
        /// </summary>
        public string parent_agency { get; set; }
    }
}
