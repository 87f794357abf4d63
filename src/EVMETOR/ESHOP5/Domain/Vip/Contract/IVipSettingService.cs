namespace EVMETOR.ESHOP5.Domain.Vip.Contract
{
    /// <summary>
    /// Member settings.
    /// </summary>
    public interface IVipSettingService
    {
        /// <summary>
        /// When members are managed by area (setting vip_manage_by_area "1"), the member card types
        /// the login may see, as a list of quoted type ids for an SQL IN list ("'01','02'"): the
        /// types bound to the login's area (the area code at an area login, else the first two
        /// characters of the branch's class), or the types bound to "ALL" when the area has none.
        /// Empty when the setting is off or no type qualifies.
        /// </summary>
        string IsVipManageByAreaActive(string operId, string branchNo, bool isArea, string areaNo);

        /// <summary>
        /// Whether member property index (1 to 10, column annex_property{index}) is in use, that
        /// is whether its base-code type (V1 ... V9, V0 for the tenth) is enabled; text receives
        /// the type's name.
        /// </summary>
        bool UseProp(int index, ref string text);
    }
}
