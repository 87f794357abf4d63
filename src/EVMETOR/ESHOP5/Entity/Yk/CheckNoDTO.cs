namespace EVMETOR.ESHOP5.Entity.Yk
{
    /// <summary>
    /// A stock-check sheet number with its branch, for sheet pickers.
    /// </summary>
    public class CheckNoDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sheet_no { get; set; }

        public string oper_range { get; set; }

        public string check_cls { get; set; }
    }
}
