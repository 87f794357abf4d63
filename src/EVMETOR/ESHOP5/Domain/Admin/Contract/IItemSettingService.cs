namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// The item properties pro_code1 ... pro_code9: property N is in use when its base-code type
    /// (t_bd_basecode_type "SN") is enabled (use_flag "1"); text receives the type's name, the
    /// title of its grid column.
    /// </summary>
    public interface IItemSettingService
    {
        bool UseProp1(ref string text);

        bool UseProp2(ref string text);

        bool UseProp3(ref string text);

        bool UseProp4(ref string text);

        bool UseProp5(ref string text);

        bool UseProp6(ref string text);

        bool UseProp7(ref string text);

        bool UseProp8(ref string text);

        /// <summary>
        /// Property 9, for the grid gridFlag; every grid reads the same setting.
        /// </summary>
        bool UseProp9(string gridFlag, ref string text);
    }
}
