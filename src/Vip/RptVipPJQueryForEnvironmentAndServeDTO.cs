/*
 * Holds one row of the member evaluation report. Property names match the column aliases the
 * evaluation query selects, including sale_man and sale_man_name for the salesperson's id and
 * name. The two scores are strings because the query returns them as star labels, not numbers. The
 * two timestamps carry a JSON converter attribute that controls how they are written out.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPJQueryForEnvironmentAndServeDTO:BaseReportDTO
    {        
        /// <summary>
        /// Member fields come through left joins, so card_id and vip_name can be null when no
        /// member matches the evaluation's openid.
        /// </summary>
        private string _card_id;
        private string _vip_name;
        /// <summary>
        /// Filled from the salesperson table through the member's sale_id; null when either join
        /// finds nothing.
        /// </summary>
        private string _sale_man;
        private string _sale_man_name;
        private string _orderno;
        /// <summary>
        /// Non-nullable, unlike the overview detail dates. Both order_date and oper_date are
        /// serialized through EvmetorDateTimeConverter.
        /// </summary>
        private DateTime _order_date;        
        /// <summary>
        /// branch_no is the evaluation's full branch number, while branch_name stays null when no
        /// branch row matches.
        /// </summary>
        private string _branch_no;
        private string _branch_name;        
        /// <summary>
        /// Holds label text, such as the positive label with four stars, or an empty string for a
        /// stored score outside 1 to 5.
        /// </summary>
        private string _score_sve;        
        private string _score_env;              
        private string _adultscontent;        
        /// <summary>
        /// The evaluation's own oper_date, the column that the date filters and the default sort
        /// use.
        /// </summary>
        private DateTime _oper_date;        
        private string _oper_man;        
        private string _opertel;

        /// <summary>
        /// 会员编号
        /// </summary>
        /// <returns></returns>
        public string card_id
        {
            get { return _card_id; }
            set { _card_id = value; }
        }

        /// <summary>
        /// 会员姓名
        /// </summary>
        /// <returns></returns>
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }

        /// <summary>
        /// 专属导购
        /// </summary>
        /// <returns></returns>
        public string sale_man
        {
            get { return _sale_man; }
            set { _sale_man = value; }
        }

        /// <summary>
        /// 专属导购名称
        /// </summary>
        /// <returns></returns>
        public string sale_man_name
        {
            get { return _sale_man_name; }
            set { _sale_man_name = value; }
        }

        /// <summary>
        /// 交易单号
        /// </summary>
        /// <returns></returns>
        public string orderno
        {
            get { return _orderno; }
            set { _orderno = value; }
        }
        
        /// <summary>
        /// 交易时间
        /// </summary>
        /// <returns></returns>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime order_date
        {
            get { return _order_date; }
            set { _order_date = value; }
        }

        /// <summary>
        /// 专柜编号
        /// </summary>
        /// <returns></returns>
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 专柜名称
        /// </summary>
        /// <returns></returns>
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// 服务评分
        /// </summary>
        /// <returns></returns>
        public string score_sve
        {
            get { return _score_sve; }
            set { _score_sve = value; }
        }

        /// <summary>
        /// 环境评分
        /// </summary>
        /// <returns></returns>
        public string score_env
        {
            get { return _score_env; }
            set { _score_env = value; }
        }

        /// <summary>
        /// 评价内容
        /// </summary>
        /// <returns></returns>
        public string adultscontent
        {
            get { return _adultscontent; }
            set { _adultscontent = value; }
        }

        /// <summary>
        /// 操作时间
        /// </summary>
        /// <returns></returns>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        ///  操作人工号
        /// </summary>
        /// <returns></returns>
        public string oper_man
        {
            get { return _oper_man; }
            set { _oper_man = value; }
        }

        /// <summary>
        /// 操作人手机
        /// </summary>
        /// <returns></returns>
        public string opertel
        {
            get { return _opertel; }
            set { _opertel = value; }
        }

        /// <summary>
        /// Sets nothing, leaving strings null and both dates at DateTime.MinValue.
        /// </summary>
        public RptVipPJQueryForEnvironmentAndServeDTO()
        {

        }
    }
}
