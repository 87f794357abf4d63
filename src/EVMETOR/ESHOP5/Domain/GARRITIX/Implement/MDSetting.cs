using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// The DO settings as the MD sheet reads them.
    /// </summary>
    public class MDSetting : DOSetting, IMDSetting
    {
        bool IMDSetting.NoPriceWarning()
        {
            return NoPriceWarning() != "0";
        }

        public string GetFastInFlag(bool isCache)
        {
            return SysSetting.GetSystemValByVarId("garritix_fast_in", "0", isCache);
        }
    }
}
