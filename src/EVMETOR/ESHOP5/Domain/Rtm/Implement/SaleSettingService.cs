/*
 * Reads the retail settings as integers. Each public method passes its setting id to ReadInt.
 * Nothing is cached, so every call goes back to the system settings.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// 零售参数, read from the system settings on every call.
    /// </summary>
    public class SaleSettingService : ISaleSettingService
    {
        private readonly ISysSettingService _sysSetting = new SysSettingService();

        public int RptSalemanProfit() { return ReadInt("rpt_saleman_profit"); }

        public int JKUpAlert() { return ReadInt("jk_up_alert"); }

        public int JKDownAlert() { return ReadInt("jk_down_alert"); }

        public int JKDownAmt() { return ReadInt("jk_down_amt"); }

        public int JKUpAmt() { return ReadInt("jk_up_amt"); }

        public int JKAmtFs() { return ReadInt("jk_amt_fs"); }

        private int ReadInt(string varId)
        {
            int value;
            // The default "0" covers a missing setting. Trim lets a padded value such as " 1 "
            // read as 1. A value that does not parse, such as "abc", also reads as 0.
            return int.TryParse(_sysSetting.GetSystemValByVarId(varId, "0").Trim(), out value) ? value : 0;
        }
    }
}
