/*
 * Holds one row of gift certificate statistics per member card: card id, card number, member name,
 * and counts of certificates sent, used and usable. Its property names match the per-plan
 * statistics query's output without plan_no and plan_name, so no plan identifies the row.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipBSPlanWithoutPlanStatisticsDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        private string _card_id;
        private string _card_no;
        private string _vip_name;
        /// <summary>
        /// The counts are ints that default to 0, so a row never filled shows zero certificates
        /// rather than a missing value.
        /// </summary>
        private int _sent_cert_count;
        private int _used_cert_count;
        private int _usable_cert_count;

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
        /// 卡号
        /// </summary>
        /// <returns></returns>
        public string card_no
        {
            get { return _card_no; }
            set { _card_no = value; }
        }

        /// <summary>
        /// 会员名称
        /// </summary>
        /// <returns></returns>
        public string vip_name
        {
            get { return _vip_name; }
            set { _vip_name = value; }
        }

        /// <summary>
        /// 发券数量
        /// </summary>
        /// <returns></returns>
        public int sent_cert_count
        {
            get { return _sent_cert_count; }
            set { _sent_cert_count = value; }
        }

        /// <summary>
        /// 使用数量
        /// </summary>
        /// <returns></returns>
        public int used_cert_count
        {
            get { return _used_cert_count; }
            set { _used_cert_count = value; }
        }

        /// <summary>
        /// 可用数量
        /// </summary>
        /// <returns></returns>
        public int usable_cert_count
        {
            get { return _usable_cert_count; }
            set { _usable_cert_count = value; }
        }


    }
}
