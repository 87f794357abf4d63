using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// Head of a sheet as the client sees it. The sheet services read sheet_no to tell a new sheet
    /// (empty) from a stored one, and pass time_stamp back so that an edit of a sheet changed by
    /// someone else fails the concurrency check.
    /// </summary>
    [Serializable]
    public class BaseSheetMasterDTO : BaseEntityDTO
    {
        /// <summary>单据号</summary>
        public string sheet_no { get; set; }

        /// <summary>行版本，修改时原样传回</summary>
        public byte[] time_stamp { get; set; }

        /// <summary>制单人</summary>
        public string oper_id { get; set; }

        /// <summary>制单人名称</summary>
        public string oper_name { get; set; }

        /// <summary>制单日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>备注</summary>
        public string memo { get; set; }

        /// <summary>打印次数</summary>
        public int? print_num { get; set; }

        /// <summary>单据金额</summary>
        public decimal? sheet_amt { get; set; }

        /// <summary>单据所属机构</summary>
        public string branch_flag { get; set; }

        /// <summary>最后修改人</summary>
        public string modify_id { get; set; }

        /// <summary>最后修改人名称</summary>
        public string modify_name { get; set; }

        /// <summary>最后修改日期</summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? modify_date { get; set; }
    }
}
