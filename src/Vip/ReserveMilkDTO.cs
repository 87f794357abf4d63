/*
 * Carries one reservation plan for a member card: the branch, item, quantities and prices, the
 * begin–end period, the delivery settings (type, days, interval, times, weekdays left out), the
 * salesman id, the state and a memo.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class ReserveMilkDTO
    {
        public DateTime? BeginDate { get; set; }
        public string BranchNo { get; set; }
        public string CardId { get; set; }
        public int? ContinuityDeliveryDays { get; set; }
        public int? DeliveryDays { get; set; }
        public decimal? DeliveryOnceQuantity { get; set; }
        /// <summary>
        /// Neither list is initialized here, so both DeliveryTime and NotDeliveryWeek are null
        /// unless a caller sets them.
        /// </summary>
        public List<DateTime> DeliveryTime { get; set; }
        public string DeliveryType { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Id is a plain int, unlike the nullable fields around it, so a missing value reads as 0
        /// rather than null.
        /// </summary>
        public int Id { get; set; }
        public int? IntervalDays { get; set; }
        public string ItemNo { get; set; }
        public int? ItemQuantity { get; set; }
        public string Memo { get; set; }
        public List<string> NotDeliveryWeek { get; set; }
        public string PlanState { get; set; }
        public string SaleId { get; set; }
        public decimal? TotalPrice { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
