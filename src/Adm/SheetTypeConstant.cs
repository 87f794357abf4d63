namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// The sheet types (trans_no codes) the screens hand in with a grid flag; a constant holds its
    /// own name. ROPI and RODI are the purchase return taking its lines from a receipt (PI) or a
    /// distribution receipt (DI), SONew the new wholesale sheet.
    /// </summary>
    public static class SheetTypeConstant
    {
        public const string PI = "PI";
        public const string PO = "PO";
        public const string RO = "RO";
        public const string ROPI = "ROPI";
        public const string RODI = "RODI";
        public const string DY = "DY";
        public const string DO = "DO";
        public const string DI = "DI";
        public const string MD = "MD";
        public const string ZO = "ZO";
        public const string SO = "SO";
        public const string SONew = "SONew";
        public const string RI = "RI";
        public const string WO = "WO";
        public const string CR = "CR";
        public const string CS = "CS";
        public const string MI = "MI";
        public const string MC = "MC";
        public const string TO = "TO";
        public const string TI = "TI";
        public const string TN = "TN";
        public const string YD = "YD";
        public const string JK = "JK";
        public const string CP = "CP";
        public const string DX = "DX";
        public const string FG = "FG";
        public const string LY = "LY";
        public const string FC = "FC";
        public const string RP = "RP";
    }
}
