/*
 * Holds one row of a member policy support report split by sex: member count, receipt count, total
 * sales and gross profit, each a public lower-case property over a private backing field, with
 * further members inherited from BaseReportDTO.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 列定义：IDC202006021613会员政策支持报表-(性别维度)
    /// </summary>
    public class RptVipPolicySupportSexProfitDTO : BaseReportDTO
    {
        #region JSON属性
        #region 性别分割线
        private string _sex;
        public string sex
        {
            get { return _sex; }
            set { _sex = value; }
        }

        #endregion

        #region 会员数
        private int _num;
        public int num
        {
            get { return _num; }
            set { _num = value; }
        }
        #endregion

        #region 小票数
        private int _count;
        public int count
        {
            get { return _count; }
            set { _count = value; }
        }
        #endregion


        #region 销售总额
        /// <summary>
        /// Nullable, so a row can carry no sales total instead of zero, while num and count are
        /// plain ints that default to 0.
        /// </summary>
        private decimal? _sale_money;
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        #endregion

        #region 毛利额
        private decimal? _prof_amt;
        public decimal? prof_amt
        {
            get { return _prof_amt; }
            set { _prof_amt = value; }
        }
        #endregion

        #endregion
    }
}
