/*
 * Defines the transfer shape for a subscription setting, with numeric and flag fields plus four
 * lists of time slots and services. Time and Service are plain records held by those lists.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class SubscribeSettingDTO : BaseEntityDTO
    {
        /// <summary>
        /// Creates all four lists empty so callers can add to them without null checks, though the
        /// public setters still allow null to be assigned over them.
        /// </summary>
        public SubscribeSettingDTO()
        {
            times = new List<EVMETOR.ESHOP5.Application.Bas.Time>();
            services = new List<EVMETOR.ESHOP5.Application.Bas.Service>();
            addServices = new List<EVMETOR.ESHOP5.Application.Bas.Service>();
            delServices = new List<EVMETOR.ESHOP5.Application.Bas.Service>();
        }
        /// <summary>
        /// 流程编号
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 每天预约数
        /// </summary>
        public int app_qty { get; set; }
        /// <summary>
        /// 预约间隔
        /// </summary>
        public int app_interval { get; set; }
        /// <summary>
        /// 预约到店时间
        /// </summary>
        public int app_arrive { get; set; }
        /// <summary>
        /// 自动确认
        /// </summary>
        public string auto_confirm { get; set; }

        public string branch_no { get; set; }

        public List<EVMETOR.ESHOP5.Application.Bas.Time> times { get; set; }
        public List<EVMETOR.ESHOP5.Application.Bas.Service> services { get; set; }
        public List<EVMETOR.ESHOP5.Application.Bas.Service> addServices { get; set; }
        public List<EVMETOR.ESHOP5.Application.Bas.Service> delServices { get; set; }
    }

    /// <summary>
    /// One time slot: begin and end times are kept as strings, and the week is given both as a
    /// number and as a string value.
    /// </summary>
    public class Time
    {
        public decimal time_no { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public decimal week_no { get; set; }
        public string week_val { get; set; }
    }
    /// <summary>
    /// One service entry, whose flow_id has the same name and type as the setting's flow_id.
    /// </summary>
    public class Service
    {
        public decimal flow_no { get; set; }
        public decimal flow_id { get; set; }
        public string service_id { get; set; }
        public string service_name { get; set; }

    }
}
