namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The operations centre's logo (system settings oper_cen_logo and oper_cen_name).
    /// </summary>
    public class DCLogoDTO
    {
        public string LogoPath { get; set; }
        public string LogoName { get; set; }
    }
}
