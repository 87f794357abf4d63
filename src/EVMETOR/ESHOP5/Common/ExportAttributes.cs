using System;

namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Header text of a property in a list exported with ExcelHelper.GenerateExcel(rows, path).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExportEntityAttribute : Attribute
    {
        public string Header { get; set; }
    }

    /// <summary>
    /// Export settings of a property: a hidden property is left out of the exported sheet.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExportExcelConfigAttribute : Attribute
    {
        public bool Hide { get; set; }
    }
}
