namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// The order-for-branch switches the YD sheet reads (the DY settings) and the real-time
    /// in/out switch of delivery.
    /// </summary>
    public interface IYDSetting
    {
        bool AllowBranchDeliveryHeaderSBuying();

        bool ChangeSheetPrice();

        bool CurStockDisplay();

        bool TargetStockDisplay();

        bool DYqty();

        bool OnlyShowAreaBranch();

        int QueryDayRange();

        bool GarritixInOut();
    }
}
