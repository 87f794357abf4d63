/*
 * A special-price sheet as edited. It holds the head fields that VSAppService's list reads from
 * t_rm_vip_speprice_master, the branches as BranchInfo pairs, the detail rows, model_type,
 * VipTypeName, and day_limit_qty, vip_limit_qty and total_limit_qty.
 */
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VSMasterDTO
    {
        public DateTime? BeginDate { get; set; }
        public List<BranchInfo> BranchNoList { get; set; }
        public DateTime? ConfirmDate { get; set; }
        /// <summary>
        /// The list counts a sheet as approved when ConfirmMan is non-empty and as stopped when
        /// StopDate has a value, whatever the other fields hold.
        /// </summary>
        public string ConfirmMan { get; set; }
        public string ConfirmManName { get; set; }
        public decimal? day_limit_qty { get; set; }
        public List<VSDetailDTO> details { get; set; }
        public DateTime? EndDate { get; set; }
        public string model_type { get; set; }
        public DateTime? OperDate { get; set; }
        public string OperMan { get; set; }
        public string OperManName { get; set; }
        public string SheetMemo { get; set; }
        public string SheetNo { get; set; }
        public DateTime? StopDate { get; set; }
        public string StopMan { get; set; }
        public string StopManName { get; set; }
        public decimal? total_limit_qty { get; set; }
        public decimal? vip_limit_qty { get; set; }
        public string VipType { get; set; }
        public string VipTypeName { get; set; }

        /// <summary>A branch of the plan: its number and name.</summary>
        public class BranchInfo
        {
            public string BranchNo { get; set; }
            public string BranchName { get; set; }
        }
    }
}
