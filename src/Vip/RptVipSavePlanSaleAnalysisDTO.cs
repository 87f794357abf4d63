/*
 * Defines one row of a stored-value plan sale analysis report. It holds a recharge count, a new
 * card count, and three further counts, each paired with a text *_per value.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSavePlanSaleAnalysisDTO : BaseReportDTO
    {
        private int? _recharge_cnt;
        private int? _newcard_cnt;
        /// <summary>
        /// cnt1, cnt2 and cnt3 are nullable ints, so a NULL column stays null. Each paired *_per
        /// field is a string and is not derived from its count here.
        /// </summary>
        private int? _cnt1;
        private string _cnt1_per;
        private int? _cnt2;
        private string _cnt2_per;
        private int? _cnt3;
        private string _cnt3_per;
        public int? recharge_cnt
        {
            get { return _recharge_cnt; }
            set { _recharge_cnt = value; }
        }
        public int? newcard_cnt
        {
            get { return _newcard_cnt; }
            set { _newcard_cnt = value; }
        }
        public int? cnt1
        {
            get { return _cnt1; }
            set { _cnt1 = value; }
        }
        public string cnt1_per
        {
            get { return _cnt1_per; }
            set { _cnt1_per = value; }
        }
        public int? cnt2
        {
            get { return _cnt2; }
            set { _cnt2 = value; }
        }
        public string cnt2_per
        {
            get { return _cnt2_per; }
            set { _cnt2_per = value; }
        }
        public int? cnt3
        {
            get { return _cnt3; }
            set { _cnt3 = value; }
        }
        public string cnt3_per
        {
            get { return _cnt3_per; }
            set { _cnt3_per = value; }
        }
    }
}
