using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// A small-receipt (POS) print job: the caller sets the layout values, the sheet service
    /// writes the HTML of the receipt into content.
    /// </summary>
    [Serializable]
    public class PosPrintDTO
    {
        /// <summary>标题</summary>
        public string title { get; set; }

        /// <summary>表格宽度（CSS 值，例如 "248px"）</summary>
        public string tbWidth { get; set; }

        /// <summary>字体大小（CSS 值）</summary>
        public string fontSize { get; set; }

        /// <summary>标题行高（CSS 值）</summary>
        public string titleHeight { get; set; }

        /// <summary>打印内容（HTML）</summary>
        public string content { get; set; }

        /// <summary>当前操作员，用于价格权限</summary>
        public string CurrentOperId { get; set; }
    }
}
