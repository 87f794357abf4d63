/*
 * Reads the order-for-branch switches and day counts from the system settings, and looks up a
 * branch's credit line in the trading-partner table. The switches use ShowSysVarId. The two day
 * counts go through ReadInt, which turns any value that is not an integer into 0.
 */
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 代要货参数, read from the system settings on every call.
    /// </summary>
    public class DYSetting : IDYSetting
    {
        /// <summary>
        /// Protected, so YDSetting reads garritix_in_out through this same service.
        /// </summary>
        protected readonly ISysSettingService SysSetting = new SysSettingService();

        public bool AllowBranchDeliveryHeaderSBuying() { return SysSetting.ShowSysVarId("allow_branch_delivery_header_s_buying"); }

        public bool AllowBranchHeaderSBuying() { return SysSetting.ShowSysVarId("allow_branch_header_s_buying"); }

        public decimal? BranchCreditAmt(string branchNo)
        {
            // A null or blank number returns null without opening a repository.
            if (string.IsNullOrWhiteSpace(branchNo))
                return null;
            // Trimmed before the lookup, so " B01 " is looked up as "B01".
            string key = branchNo.Trim();
            // A new repository is opened for each call and disposed once the query has run.
            using (var repository = new EvmetorRepository())
            {
                // Only the first matching row's credit_amt is taken, so if several rows carry the
                // number, only one of them counts.
                return repository.t_bd_supcust_info.Where(e => e.supcust_no == key)
                    .Select(e => e.credit_amt).FirstOrDefault();
            }
        }

        public bool ChangeSheetPrice() { return SysSetting.ShowSysVarId("dy_change_sheet_price"); }

        public bool CurStockDisplay() { return SysSetting.ShowSysVarId("cur_stock_display"); }

        public bool TargetStockDisplay() { return SysSetting.ShowSysVarId("target_stock_display"); }

        public bool DYOnlyHead() { return SysSetting.ShowSysVarId("dy_only_head"); }

        public int DYValidDay() { return ReadInt("dy_valid_day"); }

        public bool DYqty() { return SysSetting.ShowSysVarId("dy_qty"); }

        public bool NeedGoodOpenBranch() { return SysSetting.ShowSysVarId("need_good_open_branch"); }

        public bool OnlyShowAreaBranch() { return SysSetting.ShowSysVarId("only_show_area_branch"); }

        public int QueryDayRange() { return ReadInt("dy_query_day_range"); }

        protected int ReadInt(string varId)
        {
            int value;
            // Any value that doesn't parse as an int falls back to 0: " 7 " gives 7, while "2.5",
            // "abc" or a number too big for an int gives 0.
            return int.TryParse(SysSetting.GetSystemValByVarId(varId, "0").Trim(), out value) ? value : 0;
        }
    }
}
