/*
 * A plan as edited. It holds the head fields that VBAppService's list reads from
 * t_vip_birthday_plan_master, the plan's branches as BranchInfo pairs, and its detail rows. Most
 * values are nullable, so an unset date or amount stays null here.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VBMasterDTO
    {
        public DateTime? BeginDate { get; set; }
        public List<BranchInfo> BranchNoList { get; set; }
        public DateTime? ConfirmDate { get; set; }
        public string ConfirmMan { get; set; }
        public string ConfirmManName { get; set; }
        public string DayType { get; set; }
        public List<VBDetailDTO> details { get; set; }
        /// <summary>
        /// The list turns a null DiscountValue or MaxNum into 0.
        /// </summary>
        public decimal? DiscountValue { get; set; }
        public DateTime? EndDate { get; set; }
        public decimal? MaxNum { get; set; }
        public DateTime? OperDate { get; set; }
        public string OperMan { get; set; }
        public string OperManName { get; set; }
        public string PlanMemo { get; set; }
        public string PlanName { get; set; }
        public string PlanNo { get; set; }
        /// <summary>
        /// Not nullable. The list shows Class as 类别, ItemNo as 货号, and any other value as 商品.
        /// </summary>
        public PlanType PlanType { get; set; }
        public DateTime? StopDate { get; set; }
        public string StopMan { get; set; }
        public string StopManName { get; set; }
        public string VipType { get; set; }
        public string Weeks { get; set; }

        /// <summary>A branch of the plan: its number and name.</summary>
        public class BranchInfo
        {
            public string BranchNo { get; set; }
            public string BranchName { get; set; }
        }
    }
}
