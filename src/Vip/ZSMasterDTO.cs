/*
 * Carries the header of a promotion plan: its plan number, a buy quantity, a gift quantity and a
 * begin and end date, added to the fields inherited from BaseBusinessMasterDTO.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// The quantities and dates are nullable, so an unset value stays null rather than becoming
    /// zero or DateTime.MinValue.
    /// </summary>
    public class ZSMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 促销方案号
        /// </summary>
        public string plan_no { get; set; }

        /// <summary>
        /// 购买数量
        /// </summary>
        public decimal? buy_qty { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? gift_qty { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? begin_date { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>

        public DateTime? end_date { get; set; }
    }
}
