using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Supplier or customer record for phone clients, with plain properties and no validation.
    /// backup_amt and po_cycle are nullable and may be absent. discount, credit_amt, check_out_date
    /// and check_out_day are value types, so they read as 0 when never set and cannot signal
    /// "missing". pay_flag, order_flag, supcust_flag, trans_flag and similar codes are kept as
    /// strings, and nothing here checks which codes are valid.
    /// </summary>
    public class SupcustDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supcust_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string sup_man { get; set; }
        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 固定电话
        /// </summary>
        public string sup_tel { get; set; }
        /// <summary>
        /// 进货方式
        /// </summary>
        public string sale_way { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal discount { get; set; }
        /// <summary>
        /// 期初余额
        /// </summary>
        public decimal? backup_amt { get; set; }
        /// <summary>
        /// 结帐方式
        /// </summary>
        public string check_out_flag { get; set; }
        /// <summary>
        /// 扣位
        /// </summary>
        public string acc_level { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 供应商分类
        /// </summary>
        public string supcust_clsno { get; set; }
        /// <summary>
        /// 叫货周期
        /// </summary>
        public int? po_cycle { get; set; }
        /// <summary>
        /// 银行户名
        /// </summary>
        public string sup_acct_back { get; set; }
        /// <summary>
        /// 银行账号
        /// </summary>
        public string sup_acct_no { get; set; }
        /// <summary>
        /// 业态行业
        /// </summary>
        public string shopcard { get; set; }
        /// <summary>
        /// 供应商类型
        /// </summary>
        public string sup_type { get; set; }
        /// <summary>
        /// 税号
        /// </summary>
        public string sup_tax_no { get; set; }
        /// <summary>
        /// 账户名
        /// </summary>
        public string sup_acct_name { get; set; }
        /// <summary>
        /// 付款
        /// </summary>
        public string pay_flag { get; set; }
        /// <summary>
        /// 下单
        /// </summary>
        public string order_flag { get; set; }
        /// <summary>
        /// 结账日
        /// </summary>
        public int check_out_date { get; set; }
        /// <summary>
        /// 结账天数
        /// </summary>
        public int check_out_day { get; set; }
        /// <summary>
        /// 限制业务部门
        /// </summary>
        public string branch_grant { get; set; }
        /// <summary>
        /// 客户供应商标志
        /// </summary>
        public string supcust_flag { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public string trans_flag { get; set; }
        /// <summary>
        /// 发单分部
        /// </summary>
        public string sub_no { get; set; }
        /// <summary>
        /// 信用额度
        /// </summary>
        public decimal credit_amt { get; set; }
    }
}
