using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;

namespace EVMETOR.ESHOP5.Domain.GARRITIX.Implement
{
    /// <summary>
    /// 调拨入库参数: the DO settings and the transfer-in switches.
    /// </summary>
    public class DISetting : DOSetting, IDISetting
    {
        public bool DiAutoPrice() { return SysSetting.ShowSysVarId("di_auto_price"); }

        public bool DiDifference() { return SysSetting.ShowSysVarId("di_difference"); }
    }
}
