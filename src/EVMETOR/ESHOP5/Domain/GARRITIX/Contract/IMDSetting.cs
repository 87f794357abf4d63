namespace EVMETOR.ESHOP5.Domain.GARRITIX.Contract
{
    /// <summary>
    /// The delivery switches the MD sheet reads (the same settings as DO).
    /// </summary>
    public interface IMDSetting
    {
        bool TransApprHQ();

        bool TransApprArea();

        bool GarritixInOut();

        /// <summary>True when a price-less line is warned about or refused (no_price_warning not "0").</summary>
        bool NoPriceWarning();

        /// <summary>The raw 允许快速入库 value (garritix_fast_in, default "0"); isCache reads it through the web cache.</summary>
        string GetFastInFlag(bool isCache);
    }
}
