/*
 * Holds one row of the member overview analysis per member level: the level's id and name, plus
 * counts of all members, repeat buyers and sleeping members.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipOverviewAnalysisDTO:BaseReportDTO
    {        
        /// <summary>
        /// cond_id and cond_name are set independently; this class does not derive the name from
        /// the id.
        /// </summary>
        private string _cond_id;
        private string _cond_name;
        /// <summary>
        /// The counts are plain ints defaulting to 0, and nothing here keeps rebuy_num or sleep_num
        /// at or below vip_num.
        /// </summary>
        private int _vip_num;
        private int _rebuy_num;
        private int _sleep_num;

  
        /// <summary>
        /// 会员等级
        /// </summary>
        /// <returns></returns>
        public string cond_id
        {
            get { return _cond_id; }
            set { _cond_id = value; }
        }

        /// <summary>
        /// 会员等级名称
        /// </summary>
        /// <returns></returns>
        public string cond_name
        {
            get { return _cond_name; }
            set { _cond_name = value; }
        }

        /// <summary>
        /// 总会员
        /// </summary>
        /// <returns></returns>
        public int vip_num
        {
            get { return _vip_num; }
            set { _vip_num = value; }
        }

        /// <summary>
        ///  重复购买会员
        /// </summary>
        /// <returns></returns>
        public int rebuy_num
        {
            get { return _rebuy_num; }
            set { _rebuy_num = value; }
        }

        /// <summary>
        /// 沉睡会员
        /// </summary>
        /// <returns></returns>
        public int sleep_num
        {
            get { return _sleep_num; }
            set { _sleep_num = value; }
        }
    }
}
