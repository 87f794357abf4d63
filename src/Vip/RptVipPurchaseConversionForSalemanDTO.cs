using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员下单转化统计表 数据传送对象
    /// </summary>
    public class RptVipPurchaseConversionForSalemanDTO : BaseReportDTO
    {
        /// <summary>
        /// 调用名称：门店编号
        /// 数据库名称：branch_no
        /// 数据类型：String
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 调用名称：门店名称
        /// 数据库名称：branch_name
        /// 数据类型：String
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 调用名称：营业员Oper_Id
        /// 数据库名称：sale_id
        /// 数据类型：String
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 调用名称：营业员姓名
        /// 数据库名称：sale_name
        /// 数据类型：String
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 调用名称：建档数
        /// 数据库名称：n_vip_num
        /// 数据类型：decimal
        /// </summary>
        public decimal n_vip_num { get; set; }

        /// <summary>
        /// 调用名称：消费场次次数等于1次的会员
        /// 数据库名称：saledate_one_num
        /// 数据类型：decimal
        /// </summary>
        public decimal saledate_one_num { get; set; }

        /// <summary>
        /// 消费场次次数等于1次的会员占比=第一次/累计建档量
        /// </summary>
        public decimal saledate_one_num_percent { get; set; }

        /// <summary>
        /// 第一次的转化率=第一次/累计建档量
        /// </summary>
        public decimal saledate_one_num_conversion { get; set; }

        /// <summary>
        /// 调用名称：消费场次次数等于2次的会员
        /// 数据库名称：saledate_two_num
        /// 数据类型：decimal
        /// </summary>
        public decimal saledate_two_num { get; set; }

        /// <summary>
        /// 消费场次次数等于2次的会员占比=第二次/累计建档量
        /// </summary>
        public decimal saledate_two_num_percent { get; set; }

        /// <summary>
        /// 第二次的转化率=第二次/第一次
        /// </summary>
        public decimal saledate_two_num_conversion { get; set; }

        /// <summary>
        /// 调用名称：消费场次次数等于3次的会员
        /// 数据库名称：saledate_three_num
        /// 数据类型：decimal
        /// </summary>
        public decimal saledate_three_num { get; set; }

        /// <summary>
        /// 消费场次次数等于3次的会员占比=第三次/累计建档量
        /// </summary>
        public decimal saledate_three_num_percent { get; set; }

        /// <summary>
        /// 第三次的转化率=第三次/第二次
        /// </summary>
        public decimal saledate_three_num_conversion { get; set; }

        /// <summary>
        /// 调用名称：消费场次次数等于4次的会员
        /// 数据库名称：saledate_for_num
        /// 数据类型：decimal
        /// </summary>
        public decimal saledate_for_num { get; set; }

        /// <summary>
        /// 消费场次次数等于4次的会员占比=第四次/累计建档量
        /// </summary>
        public decimal saledate_for_num_percent { get; set; }
        /// <summary>
        /// 第四次的转化率=第四次/第三次
        /// </summary>
        public decimal saledate_for_num_conversion { get; set; }

        /// <summary>
        /// 调用名称：消费场次大于等于5次的会员
        /// 数据库名称：saledate_mfor_num
        /// 数据类型：decimal
        /// </summary>
        public decimal saledate_mfor_num { get; set; }

        /// <summary>
        /// 消费场次大于等于5次的会员占比=第5次及以上/累计建档量
        /// </summary>
        public decimal saledate_mfor_num_percent { get; set; }

        /// <summary>
        /// 第5次及以上的转化率=第5次及以上/第四次
        /// </summary>
        public decimal saledate_mfor_num_conversion { get; set; }

        /// <summary>
        /// 调用名称：已交易会员合计 
        /// 数据库名称：openid_sum
        /// 数据类型：decimal
        /// </summary>
        public decimal openid_sum { get; set; }

        /// <summary>
        /// 已交易会员占比=已交易会员/累计建档量
        /// </summary>
        public decimal openid_sum_percent { get; set; }
    }
}
