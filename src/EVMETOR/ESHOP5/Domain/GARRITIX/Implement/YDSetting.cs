using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// The DY settings and the real-time in/out switch of delivery, as the YD sheet reads them.
    /// </summary>
    public class YDSetting : DYSetting, IYDSetting
    {
        public bool GarritixInOut() { return SysSetting.ShowSysVarId("garritix_in_out"); }
    }
}
