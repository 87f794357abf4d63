/*
 * Holds enums for POS bill submission and client payment, plus an interface for sending a device's
 * login state to the backend. BillCommitStatus tells the backend whether a bill is a first
 * submission or a resend after a timeout, an error or offline work. BillCommitReturnStatus lets
 * the backend answer that the bill was already received.
 */
namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 向eShop后台提交小票的状态
    /// </summary>
    public enum BillCommitStatus : byte
    {
        Normal = 0,
        TimeOutResubmit = 1,
        ErrorResubmit = 2,
        OfflineResubmit = 3
    }

    /// <summary>
    /// 防止漏单，后台返回数据给pos小票的状态
    /// </summary>
    public enum BillCommitReturnStatus : byte
    {
        Normal = 0,
        BillRepeated = 1
    }

    /// <summary>
    /// pos客户端支付方式
    /// </summary>
    public enum ClientPayType : byte
    {
        None = 0,
        Cash = 1,
        Alipay = 2,
        Weixin = 3,
        PublicAccount = 4,
        ChinaumsQmf = 5
    }








    #region [软加密]
    /// <summary>
    /// Login, Online and Logout share one signature: each returns success as a bool, passes a
    /// message back through ref retMsg and defaults timeout to 100000.
    /// </summary>
    public interface ISoftKey
    {
        /// <summary>
        /// 登录时 手机端提交加密数据给后台
        /// </summary>
        /// <returns></returns>
        bool Login(string url, string macAddr, string branchNo, string operId, ref string retMsg, int timeout = 100000);
        /// <summary>
        /// 定时 手机端提交加密数据给后台
        /// </summary>
        /// <returns></returns>
        bool Online(string url, string macAddr, string branchNo, string operId, ref string retMsg, int timeout = 100000);
        /// <summary>
        /// 退出 手机端提交加密数据给后台
        /// </summary>
        /// <returns></returns>
        bool Logout(string url, string macAddr, string branchNo, string operId, ref string retMsg, int timeout = 100000);
    }
    #endregion
}
