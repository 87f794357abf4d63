using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Row of the category commission report. Property names equal the column aliases of the query
    /// in RptSaleCommissionsClsAppService.
    /// </summary>
    public class RptSaleCommissionsClsDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务员编码
        /// </summary>
        private string _order_man;

        /// <summary>
        /// 业务员名称
        /// </summary>
        private string _oper_name;

        /// <summary>
        /// 类别编码
        /// </summary>
        private string _item_clsno;

        /// <summary>
        /// 类别名称
        /// </summary>
        private string _item_clsname;

        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? _sum_money;

        /// <summary>
        /// 提成金额
        /// </summary>
        private decimal? _dpfm_amt;

        /// <summary>
        /// 毛利额
        /// </summary>
        private decimal? _profit_amt;

        /// <summary>
        /// 业务员编码
        /// </summary>
        public string order_man
        {
            get { return _order_man; }
            set { _order_man = value; }
        }

        /// <summary>
        /// 业务员名称
        /// </summary>
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }

        /// <summary>
        /// 类别编码
        /// </summary>
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string item_clsname
        {
            // When t_bd_item_cls has no record for the code, this holds the code itself.
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sum_money
        {
            // This is a net amount: rows whose db_no is not '-' subtract, so it can be negative.
            get { return _sum_money; }
            set { _sum_money = value; }
        }

        /// <summary>
        /// 提成金额
        /// </summary>
        public decimal? dpfm_amt
        {
            // Equals each signed amount times cls_rate, with a null rate counted as 0. Example: 70
            // at 0.1 gives 7.
            get { return _dpfm_amt; }
            set { _dpfm_amt = value; }
        }

        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt
        {
            get { return _profit_amt; }
            set { _profit_amt = value; }
        }


    }
}
