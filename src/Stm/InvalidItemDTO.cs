using EVMETOR.ESHOP5.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 导入时无效的商品: an item code that an import rejected, the line of the file it came from
    /// and why; the importers write the list to an Excel file for the user.
    /// </summary>
    public class InvalidItemDTO
    {
        public InvalidItemDTO(string itemNo, int lineNo, string reason)
        {
            item_no = itemNo;
            line_no = lineNo;
            reason_msg = reason;
        }

        /// <summary>
        /// 商品编码
        /// </summary>
        [DesCnAttribute("商品编码")]
        public string item_no { get; set; }

        /// <summary>
        /// 行号
        /// </summary>
        [DesCnAttribute("行号")]
        public int line_no { get; set; }

        /// <summary>
        /// 原因
        /// </summary>
        [DesCnAttribute("原因")]
        public string reason_msg { get; set; }
    }
}
