/*
 * Carries a flattened summary of one sheet as plain properties, with no base class and no logic in
 * any accessor. Two members carry custom JSON converters: sheet_amt through
 * EvmetorDecimalConverter and oper_date through EvmetorDateTimeConverter. Their serialized form
 * therefore depends on those converters, while the other members use default handling.
 */
using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 订单数据传输类，与数据库无关
    /// </summary>
    public class TEOrderDTO
    { 
            /// <summary>
            /// 单据编号
            /// </summary>
            private string _sheet_no;
            /// <summary>
            /// 是否审核
            /// </summary>
            private bool _approved;
            /// <summary>
            /// 跊团社名称
            /// </summary>
            private string _agency_name;
            /// <summary>
            /// 明细平库存数量
            /// </summary>
            private decimal? _sheet_amt;
            /// <summary>
            /// 记录人
            /// </summary>
            private string _oper_name;
            /// <summary>
            /// 操作日期
            /// </summary>
            private DateTime? _oper_date;
            /// <summary>
            /// 确认人姓名
            /// </summary>
            private string _confirm_manName;
            /// <summary>
            /// 备注
            /// </summary>
            private string _memo;
            /// <summary>
            /// 单据编号
            /// </summary>
            public string sheet_no
            {
                get { return _sheet_no; }
                set { _sheet_no = value; }
            }
            /// <summary>
            /// 是否审核
            /// </summary>
            public bool approved
            {
                // approved is a plain bool, so a summary built without setting it reads as not
                // approved. There is no separate state for "unknown".
                get { return _approved; }
                set { _approved = value; }
            }
            /// <summary>
            /// 跊团社名称
            /// </summary>
            public string agency_name
            {
                get { return _agency_name; }
                set { _agency_name = value; }
            }
            /// <summary>
            /// 明细平库存数量
            /// </summary>
            [JsonConverter(typeof(EvmetorDecimalConverter))]
            public decimal? sheet_amt
            {
                // Because sheet_amt is nullable, a summary can carry no amount at all, and null
                // and 0 stay distinct when the value reaches EvmetorDecimalConverter.
                get { return _sheet_amt; }
                set { _sheet_amt = value; }
            }
            /// <summary>
            /// 记录人
            /// </summary>
            public string oper_name
            {
                get { return _oper_name; }
                set { _oper_name = value; }
            }
            /// <summary>
            /// 操作日期
            /// </summary>
            [JsonConverter(typeof(EvmetorDateTimeConverter))]
            public DateTime? oper_date
            {
                get { return _oper_date; }
                set { _oper_date = value; }
            }
            /// <summary>
            /// 确认人姓名
            /// </summary>
            public string confirm_manName
            {
                // This shares its name with the TEMasterDTO member, but no code here copies it
                // across. It holds only what the caller assigns.
                get { return _confirm_manName; }
                set { _confirm_manName = value; }
            }
            /// <summary>
            /// 备注
            /// </summary>
            public string memo
            {
                get { return _memo; }
                set { _memo = value; }
            }
    }
}
