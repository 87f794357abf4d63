namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// 要货申请参数: the delivery switches the request sheet reads (the same settings as DO).
    /// </summary>
    public interface IAPSetting
    {
        bool TransferInChainStores();

        bool TransApprHQ();

        bool TransApprArea();

        bool OnlyShowAreaBranch();
    }
}
