using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 公共查询接口向来源端返回的数据类型 
    /// 值不可改变 ！！！！
    /// </summary>
    public enum GeneralViewDataType : byte
    {
        #region 销售交易相关
        /// <summary>
        /// 发生数据：销售金额
        /// </summary>
        SaleAmount = 0,
        /// <summary>
        /// 发生数据：销售笔数
        /// </summary>
        SaleCount = 1,
        /// <summary>
        /// 发生数据：销售数量
        /// </summary>
        SaleQty = 2,
        /// <summary>
        /// 发生数据：退货金额
        /// </summary>
        ReturnAmount = 4,
        /// <summary>
        /// 发生数据：退货笔数
        /// </summary>
        ReturnCount = 5,
        /// <summary>
        /// 发生数据：充退储金额
        /// </summary>
        SavingAmount = 10,
        /// <summary>
        /// 发生数据：充退储笔数
        /// </summary>
        SavingCount = 11,
        /// <summary>
        /// 发生数据：销售金额 + 退货金额 + 充退储金额
        /// </summary>
        TurnoverAmount = 20,
        /// <summary>
        /// 发生数据：销售笔数 + 退货笔数 + 充退储笔数
        /// </summary>
        TurnoverCount = 21,
        #endregion

        #region 会员相关
        /// <summary>
        /// 发生数据：会员总数
        /// </summary>
        TotalMemberCount = 30,
        /// <summary>
        /// 发生数据：新增会员
        /// </summary>
        AddMemberCount = 31,
        #endregion

        #region 库存相关
        /// <summary>
        /// 发生数据：库存总成本
        /// </summary>
        StockCostAmount = 40,
        /// <summary>
        /// 发生数据：库存总售价
        /// </summary>
        StockSaleAmount = 41,
        /// <summary>
        /// 发生数据：库存数量
        /// </summary>
        StockQty = 42,
        #endregion

        #region 采购相关
        /// <summary>
        /// 发生数据：采购金额
        /// </summary>
        PurchaseAmount = 50,
        /// <summary>
        /// 发生数据：采购数量
        /// </summary>
        PurchaseQty = 51,
        #endregion

        #region 促销相关
        /// <summary>
        /// 发生数据：促销销售金额
        /// </summary>
        PromotionSaleAmount = 60,
        /// <summary>
        /// 发生数据：促销销售数量
        /// </summary>
        PromotionSaleQty = 61,
        #endregion

        #region 毛利相关
        /// <summary>
        /// 发生数据：毛利额
        /// </summary>
        GrossProfit = 70,
        /// <summary>
        /// 发生数据：毛利率
        /// </summary>
        GrossProfitPercent = 71,
        #endregion

        #region 导购推销相关
        /// <summary>
        /// 发生数据：导购推销金额
        /// </summary>
        SalemanDeductAmount = 80,
        /// <summary>
        /// 发生数据：导购推销排名
        /// </summary>
        SalemanTopDeduct = 81
        #endregion
    }
}
