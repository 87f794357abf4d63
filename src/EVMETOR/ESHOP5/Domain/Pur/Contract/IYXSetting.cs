namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// The purchase settings the YX sheet reads (the same settings as IPOSetting).
    /// </summary>
    public interface IYXSetting
    {
        bool AutoCalcPrice();

        bool IgnoreItemBatch();

        int POValidDay();

        string PosPluFreshNo();

        bool PromptInPriceLargerCost();

        bool PromptInPriceLargerInfoIn();

        bool UseMainSupply();
    }
}
