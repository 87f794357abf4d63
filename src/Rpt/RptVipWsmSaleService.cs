/*
 * Supplies report-specific pieces for a member sales statistics report whose query logic lives in
 * a base class. The service part returns a SQL aggregate fragment and a default sort, and the DTO
 * part holds one result row. Each public snake_case property reads and writes one private backing
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    //门店会员销售统计
    public partial class RptVipWsmSaleAppService
    {
        private IVipSettingService _sysVipSet;

        #region 业务扩展

        /// <summary>
        /// Both aggregate aliases reuse the DTO property names sale_money and sale_count, so a
        /// summed row uses the same column names as a detail row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money,SUM(sale_count) AS sale_count";
        }


        /// <summary>
        /// The sort column is the summed alias above, so rows with the largest sales total come
        /// first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }

        #endregion
    }

    public partial class RptVipWsmSaleDTO
    {
        /// <summary>
        /// Each property below wraps exactly one of these fields, and the field names do not always
        /// match the property names.
        /// </summary>
        private string fchIcno;
        private string fchCard;
        private string fchName;
        private string fchClstypename;
        private decimal? fmnInamt;
        private DateTime? fdtBirth;
        private string fchTel1;
        private string fchTel2;
        private string fchPager;
        private string fchQm;
        private string fch_SaleMan;
        private string fch_BranchName;
        private int? fin_SaleTimes;
        private int? fin_NotConsum;

        public string card_id
        {
            get => fchIcno;
            set => fchIcno = value;
        }
        //会员卡号
        public string card_no
        {
            get => fchCard;
            set => fchCard = value;
        }
        //会员姓名
        public string vip_name
        {
            get => fchName;
            set => fchName = value;
        }
        public string type_name
        {
            get => fchClstypename;
            set => fchClstypename = value;
        }
        public decimal? sale_money
        {
            get => fmnInamt;
            set => fmnInamt = value;
        }
        /// <summary>
        /// Birthday goes through EvmetorDateTimeConverter instead of Json.NET's default date
        /// handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday
        {
            get => fdtBirth;
            set => fdtBirth = value;
        }
        /// <summary>
        /// vip_add is backed by fchQm and oper_name by fchPager, so follow the property mapping,
        /// not the field name, when changing either.
        /// </summary>
        public string vip_add
        {
            get => fchQm;
            set => fchQm = value;
        }
        public string vip_tel
        {
            get => fchTel1;
            set => fchTel1 = value;
        }
        public string mobile
        {
            get => fchTel2;
            set => fchTel2 = value;
        }
        public string oper_name
        {
            get => fchPager;
            set => fchPager = value;
        }
        public string sale_name
        {
            get => fch_SaleMan;
            set => fch_SaleMan = value;
        }
        public string branch_name
        {
            get => fch_BranchName;
            set => fch_BranchName = value;
        }
        public int? sale_count
        {
            get => fin_SaleTimes;
            set => fin_SaleTimes = value;
        }
        /// <summary>
        /// Both counters are nullable, so a row can carry no value instead of zero.
        /// </summary>
        public int? day_notconsume
        {
            get => fin_NotConsum;
            set => fin_NotConsum = value;
        }
    }
}
