using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Row of the expired-order report. Every value is nullable, so a column the query leaves null
    /// stays null here instead of becoming zero or a minimum date.
    /// </summary>
    public class RptExpiredOrderQueryDTO: BaseReportDTO
    {
        /// <summary>
        /// 单号
        /// </summary>
        private string _sheet_no;

        /// <summary>
        /// 供应商编号
        /// </summary>
        private string _supcust_no;

        /// <summary>
        /// 供应商名称
        /// </summary>
        private string _SUP_NAME;

        /// <summary>
        /// 店组编码
        /// </summary>
        private string _branch_no;

        /// <summary>
        /// 店组名称
        /// </summary>
        private string _branch_name;

        /// <summary>
        /// 失效日期
        /// </summary>
        private DateTime? _valid_date;

        /// <summary>
        /// 隔天数
        /// </summary>
        private int? _DATE_NUM;

        /// <summary>
        /// 下单人
        /// </summary>
        private string _ORDER_MAN;

        /// <summary>
        /// 操作人编码
        /// </summary>
        private string _OPER_ID;

        /// <summary>
        /// 操作时间
        /// </summary>
        private DateTime? _OPER_DATE;

        /// <summary>
        /// 订单状态  单据状态旧编号：（0下单，1已审核，2已上传，9已作废）
        /// </summary>
        private string _ORDER_STATUS;

        /// <summary>
        /// 单据金额
        /// </summary>
        private decimal? _sheet_amt;

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no
        {
            get { return _sheet_no; }
            set { _sheet_no = value; }
        }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no
        {
            // This is the field the sheet-no grid shows under the customer title, in place of the
            // order status.
            get { return _supcust_no; }
            set { _supcust_no = value; }
        }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string SUP_NAME
        {
            get { return _SUP_NAME; }
            set { _SUP_NAME = value; }
        }

        /// <summary>
        /// 店组编码
        /// </summary>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 店组名称
        /// </summary>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// 失效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date
        {
            // Both date properties go through EvmetorDateTimeConverter when serialized. The other
            // properties use the default Newtonsoft handling.
            get { return _valid_date; }
            set { _valid_date = value; }
        }

        /// <summary>
        /// 隔天数
        /// </summary>
        public int? DATE_NUM
        {
            get { return _DATE_NUM; }
            set { _DATE_NUM = value; }
        }

        /// <summary>
        /// 下单人
        /// </summary>
        public string ORDER_MAN
        {
            get { return _ORDER_MAN; }
            set { _ORDER_MAN = value; }
        }

        /// <summary>
        /// 操作人编码
        /// </summary>
        public string OPER_ID
        {
            get { return _OPER_ID; }
            set { _OPER_ID = value; }
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? OPER_DATE
        {
            get { return _OPER_DATE; }
            set { _OPER_DATE = value; }
        }

        /// <summary>
        /// 订单状态  单据状态旧编号：（0下单，1已审核，2已上传，9已作废）
        /// </summary>
        public string ORDER_STATUS
        {
            // Kept as a string, so status codes compare as text ("9", not 9).
            // RptExpiredOrderQuerySelectSheetNoGridColumnCtrl turns the order_status column into
            // supcust_no, so that grid never shows this value.
            get { return _ORDER_STATUS; }
            set { _ORDER_STATUS = value; }
        }

        /// <summary>
        /// 单据金额
        /// </summary>
        public decimal? sheet_amt
        {
            get { return _sheet_amt; }
            set { _sheet_amt = value; }
        }


    }
}
