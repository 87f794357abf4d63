namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>trans_no values of the business sheets a sheet can be imported from.</summary>
    public static class BussinessSheetType
    {
        /// <summary>采购验收</summary>
        public const string AP = "AP";

        /// <summary>采购合同</summary>
        public const string PI = "PI";
    }
}
