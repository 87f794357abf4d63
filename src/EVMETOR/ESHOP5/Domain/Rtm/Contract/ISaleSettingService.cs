namespace EVMETOR.ESHOP5.Domain.Rtm.Contract
{
    /// <summary>
    /// 零售参数: the system settings of the sales staff reports and the cash pay-in sheet. A
    /// missing setting reads as 0.
    /// </summary>
    public interface ISaleSettingService
    {
        /// <summary>营业员提成计算方式, 1 by gross profit (rpt_saleman_profit)</summary>
        int RptSalemanProfit();

        /// <summary>交款最高限额提示 (jk_up_alert)</summary>
        int JKUpAlert();

        /// <summary>交款最低限额提示 (jk_down_alert)</summary>
        int JKDownAlert();

        /// <summary>交款最低参考值 (jk_down_amt)</summary>
        int JKDownAmt();

        /// <summary>交款最高参考值 (jk_up_amt)</summary>
        int JKUpAmt();

        /// <summary>交款金额方式 (jk_amt_fs)</summary>
        int JKAmtFs();
    }
}
