namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>Alignment of a grid column (t_sys_grid_column_setting.align).</summary>
    public enum AlignType
    {
        Right
    }

    /// <summary>Formatter of a grid column (t_sys_grid_column_setting.formatter).</summary>
    public enum GridColFormatterType
    {
        Amount,
        Percent
    }

    public static class GridColumnTypeExtensions
    {
        /// <summary>The align value the grids use: "right".</summary>
        public static string ToAlignString(this AlignType align)
        {
            return align.ToString().ToLowerInvariant();
        }

        /// <summary>The formatter name the grids use: "amount", "percent".</summary>
        public static string ToFormatterString(this GridColFormatterType formatter)
        {
            return formatter.ToString().ToLowerInvariant();
        }
    }
}
