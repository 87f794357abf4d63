/*
 * Carries one row of a report on a VIP card's reserved item plan: card, holder, item, prices,
 * quantities, dates and plan state, plus whatever BaseReportDTO adds.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptReserveMilkDTO : BaseReportDTO
    {
        public int Id { get; set; }
        public string VipCardId { get; set; }
        public string VipCardNo { get; set; }
        public string VipName { get; set; }
        public string ItemNo { get; set; }
        public string ItemName { get; set; }
        /// <summary>
        /// Unit price may be null, while the total price and the three quantities are value types
        /// that default to zero.
        /// </summary>
        public decimal? UnitPrice { get; set; }
        public decimal TotalPrice { get; set; }
        public int ItemQuantity { get; set; }
        public int UsedQuantity { get; set; }
        public int LeftQuantity { get; set; }
        public DateTime? BeginDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string PlanState { get; set; }
    }
}
