using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.AutoMess
{
    /// <summary>
    /// A named text fragment for automatic messages, identified by Code, with a name and
    /// description.
    /// </summary>
    public class PhraseParamDTO : BaseReportDTO
    {
        /// <summary>
        /// 串标记
        /// </summary>
        public String Code { get; set; }

        /// <summary>
        /// 串名称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 串 描述
        /// </summary>
        public String Describe { get; set; }
    }
}
