using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// One menu hint with its message count. msgNum is text, and isShowNum says whether that count
    /// is shown.
    /// </summary>
    public class TipModDTO
    {
        /// <summary>
        /// 菜单ID
        /// </summary>
        public string menuID { get; set; }
        /// <summary>
        /// 菜单名称
        /// </summary>
        public string menuName { get; set; }
        /// <summary>
        /// 菜单URL
        /// <summary>
        public string menuUrl { get; set; }
        /// <summary>
        /// 是否显示数量
        /// <summary>
        public Boolean isShowNum { get; set; }
        /// <summary>
        /// 数量
        /// <summary>
        public string msgNum { get; set; }
        /// <summary>
        /// 参数
        /// <summary>
        public string param { get; set; }
    }
}
