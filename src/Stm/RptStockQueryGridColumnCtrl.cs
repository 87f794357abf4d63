/*
 * Decides which price, amount and in-transit quantity columns a stock query report grid receives
 * for a given operator, and adds them to a list the caller supplies. The grid flag given to the
 * constructor chooses two things: the orderIndex position of each optional column and the rule set
 * used to pick columns. The single method first builds every candidate column. It then drops the
 * sup_name column when the operator lacks the supplier grant. Finally it appends candidates
 * according to the operator's price rights and three system settings, changing the caller's list
 * in place without returning anything.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Stm
{
  /// <summary>
  /// Holds no state besides the grid flag. Every call rebuilds its candidate columns from scratch,
  /// so one instance can serve repeated calls for the same grid.
  /// </summary>
  public class RptStockQueryGridColumnCtrl : IGridColumnCtrl
  {
    /// <summary>
    /// Grid identifier: it is matched against the report names in both switches and copied into the
    /// flag of every column built. It stays null after the parameterless constructor; then neither
    /// switch matches, positions keep their defaults and no column is added.
    /// </summary>
    private string gridFlag;

    /// <summary>
    /// Leaves gridFlag null, so DealColumnsWithOperRights can still remove the sup_name column but
    /// adds nothing.
    /// </summary>
    public RptStockQueryGridColumnCtrl()
    {
    }

    /// <summary>
    /// Sets the grid whose column rules DealColumnsWithOperRights applies; the string switches
    /// compare it case-sensitively with the report names.
    /// </summary>
    public RptStockQueryGridColumnCtrl(string gridFlag)
    {
      this.gridFlag = gridFlag;
    }

    /// <summary>
    /// Mutates cols in place for operator operId: it may remove one sup_name entry and then appends
    /// optional columns, leaving all other existing entries untouched. cols must not be null, since
    /// it is iterated and appended to. Columns are appended without checking whether an entry with
    /// the same field is already present.
    /// </summary>
    public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
    {
      // Default orderIndex positions, used for any grid flag the next switch does not list, such
      // as RptStockQueryWStock and RptStockQueryPlace. Several defaults are 18, so columns relying
      // on them share that position.
      int costPriceIndex = 11;
      int stockAmtIndex = 12;
      int salePriceIndex = 14;
      int stockSaleIndex = 15;
      int basePriceIndex = 16;
      int stockBaseIndex = 17;
      int jcStockAmtIndex = 13;
      int onTheWayQtyIndex = 19;
      int sumStockQtyIndex = 20;
      int vipPriceIndex = 18;
      int stockVipIndex = 18;
      int notTaxAmtIndex = 40;
      int refPriceIndex = 18;
      int schemePriceIndex = 17;
      int stockSchemeIndex = 18;
      int averagePriceIndex = 27;
      int stockPurchasePriceIndex = 28;
      // Optional columns are sortable unless the grid is RptStockQueryWS, the only case that sets
      // this to "0".
      string sortable = "1";
      // Shifts positions per report layout, and flags not listed keep every default. Example: for
      // RptStockQueryClass, stock_amt gets 5, jcstock_amt 6, on_the_way_qty 7 and sum_stock_qty 8,
      // while cost_price stays at 11.
      switch (this.gridFlag)
      {
        // Moves the full price block to positions 13 to 26 and turns sorting off.
        // averagePriceIndex and notTaxAmtIndex keep their defaults of 27 and 40.
        case "RptStockQueryWS":
          sortable = "0";
          costPriceIndex = 13;
          stockAmtIndex = 14;
          jcStockAmtIndex = 15;
          salePriceIndex = 16;
          stockSaleIndex = 17;
          schemePriceIndex = 18;
          stockSchemeIndex = 19;
          basePriceIndex = 20;
          stockBaseIndex = 21;
          vipPriceIndex = 22;
          stockVipIndex = 23;
          stockPurchasePriceIndex = 24;
          onTheWayQtyIndex = 25;
          sumStockQtyIndex = 26;
          break;
        // Same sequence as RptStockQueryWS shifted down by one (cost_price at 12 instead of 13).
        // Sorting stays on and stockPurchasePriceIndex is not overridden, so it keeps 28.
        case "RptStockQueryWSNoneSubSum":
          costPriceIndex = 12;
          stockAmtIndex = 13;
          jcStockAmtIndex = 14;
          salePriceIndex = 15;
          stockSaleIndex = 16;
          schemePriceIndex = 17;
          stockSchemeIndex = 18;
          basePriceIndex = 19;
          stockBaseIndex = 20;
          vipPriceIndex = 21;
          stockVipIndex = 22;
          onTheWayQtyIndex = 23;
          sumStockQtyIndex = 24;
          break;
        // Places the quantity and amount columns at 10 to 13 and the sale, reference and average
        // prices at 42 to 44. refPriceIndex 43 is used by both refPriceCol and refBasePriceCol.
        case "RptStockQueryItem":
          stockAmtIndex = 10;
          jcStockAmtIndex = 11;
          onTheWayQtyIndex = 12;
          sumStockQtyIndex = 13;
          salePriceIndex = 42;
          refPriceIndex = 43;
          averagePriceIndex = 44;
          break;
        // The five summary reports only move the four amount and quantity columns, to positions 5
        // to 8.
        case "RptStockQuerySupply":
        case "RptStockQueryClass":
        case "RptStockQueryBigClass":
        case "RptStockQueryBrand":
        case "RptStockQueryBranch":
          stockAmtIndex = 5;
          jcStockAmtIndex = 6;
          onTheWayQtyIndex = 7;
          sumStockQtyIndex = 8;
          break;
      }
      // Candidate columns follow. Each is a new setting bound to the current grid flag, with an
      // empty operId, right alignment and the shared sortable value; they differ in field, title,
      // width, formatter and position. The formatter is price for unit prices, amount for totals
      // and qty for quantities.
      t_sys_grid_column_setting costPriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "cost_price",
        title = "成本价",
        width = new int?(90),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(costPriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting stockAmtCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stock_amt",
        title = "库存金额",
        width = new int?(90),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(stockAmtIndex),
        operId = ""
      };
      t_sys_grid_column_setting jcStockAmtCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "jcstock_amt",
        title = "寄存库存金额",
        width = new int?(90),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(jcStockAmtIndex),
        operId = ""
      };
      t_sys_grid_column_setting salePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "sale_price",
        title = "售价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(salePriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting stockSaleCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stock_sale",
        title = "售价金额",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(stockSaleIndex),
        operId = ""
      };
      t_sys_grid_column_setting basePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "base_price",
        title = "批发价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(basePriceIndex),
        operId = ""
      };
      // Uses the same field as basePriceCol but a different title and the refPriceIndex position.
      // In RptStockQueryItem it therefore shares orderIndex 43 with refPriceCol.
      t_sys_grid_column_setting refBasePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "base_price",
        title = "参考批发价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(refPriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting stockBaseCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stock_base",
        title = "批发金额",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(stockBaseIndex),
        operId = ""
      };
      // Unlike most candidates, the two member price columns are created hidden and excluded from
      // printing.
      t_sys_grid_column_setting vipPriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "vip_price",
        title = "参考会员价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "1",
        checkbox = "0",
        isPrint = "0",
        styler = "",
        orderIndex = new int?(vipPriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting stockVipCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stock_vip",
        title = "参考会员价金额",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "1",
        checkbox = "0",
        isPrint = "0",
        styler = "",
        orderIndex = new int?(stockVipIndex),
        operId = ""
      };
      // Visible but not printed; further down it is added only to RptStockQueryWS.
      t_sys_grid_column_setting stockPurchasePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stockpurchase_price",
        title = "进货价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "0",
        styler = "",
        orderIndex = new int?(stockPurchasePriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting onTheWayQtyCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "on_the_way_qty",
        title = "机构在途库存",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "qty",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(onTheWayQtyIndex),
        operId = ""
      };
      t_sys_grid_column_setting sumStockQtyCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "sum_stock_qty",
        title = "合计库存",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "qty",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(sumStockQtyIndex),
        operId = ""
      };
      t_sys_grid_column_setting notTaxAmtCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "nottax_amt",
        title = "不含税库存金额",
        width = new int?(100),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(notTaxAmtIndex),
        operId = ""
      };
      // Its position is fixed at 22 for every grid rather than taken from the index table above.
      t_sys_grid_column_setting stposAmtCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stpos_amt",
        title = "库存售价金额",
        width = new int?(100),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(22),
        operId = ""
      };
      t_sys_grid_column_setting refPriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "price",
        title = "参考进价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(refPriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting schemePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "scheme_price",
        title = "配送价",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(schemePriceIndex),
        operId = ""
      };
      t_sys_grid_column_setting stockSchemeCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "stock_scheme",
        title = "配送价金额",
        width = new int?(80),
        align = "right",
        halign = "center",
        formatter = "amount",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(stockSchemeIndex),
        operId = ""
      };
      t_sys_grid_column_setting averagePriceCol = new t_sys_grid_column_setting()
      {
        flag = this.gridFlag,
        field = "average_price",
        title = "平均成本价",
        width = new int?(90),
        align = "right",
        halign = "center",
        formatter = "price",
        editor = "",
        sortable = sortable,
        hidden = "0",
        checkbox = "0",
        isPrint = "1",
        styler = "",
        orderIndex = new int?(averagePriceIndex),
        operId = ""
      };

      // Supplier-grant check: an operator without it loses the sup_name column the caller
      // supplied.
      OperGrantService operGrantService = new OperGrantService();
      if (!operGrantService.SupGrantFlag(operId))
      {
        // Starts as a new setting that was never part of cols, so when no sup_name column exists,
        // Remove receives an object that did not come from the list.
        t_sys_grid_column_setting supNameItem = new t_sys_grid_column_setting();
        // Scans the whole list without stopping, so if several entries have field sup_name, the
        // last one seen is the one passed to Remove.
        foreach (t_sys_grid_column_setting col in cols)
        {
          if (col.field == "sup_name")
          {
            supNameItem = col;
          }
        }
        cols.Remove(supNameItem);
      }
      // The operator's price rights drive every column choice below; All is tested separately from
      // each specific right.
      List<PriceGrantType> priceRights = operGrantService.GetPriceRights(operId);

      ISysSettingService sysSettingService = new SysSettingService();
      // add_onthewaystock gates the in-transit and total quantity columns. add_salebaseprice is
      // checked before several of the sale, wholesale, distribution and stpos_amt additions.
      bool onthewayStockFlag = sysSettingService.ShowSysVarId("add_onthewaystock");
      bool baseSalePriceFlag = sysSettingService.ShowSysVarId("add_salebaseprice");
      // Only the string "1" for item_stock_bprice enables the purchase price column; any other
      // value keeps it out.
      bool stockBpricePuraseRightFlag = sysSettingService.GetSystemValByVarId("item_stock_bprice", "0", true) == "1";
      // Each case adds candidates in a fixed order. A break inside an if ends the case at once, so
      // checks written after it are skipped for operators who reach that break.
      switch (this.gridFlag)
      {
        case "RptStockQueryWS":
        // RptStockQueryWStock keeps all default positions because the first switch does not list
        // it.
        case "RptStockQueryWStock":
        case "RptStockQueryWSNoneSubSum":
          if (onthewayStockFlag)
          {
            cols.Add(onTheWayQtyCol);
            cols.Add(sumStockQtyCol);
          }
          // Purchase price needs three conditions at once: the grid is RptStockQueryWS,
          // item_stock_bprice is "1", and the operator holds PurchasePrice or All. For example, on
          // RptStockQueryWSNoneSubSum it is never added, whatever the rights.
          if (this.gridFlag.Equals("RptStockQueryWS") && stockBpricePuraseRightFlag && (priceRights.Contains(PriceGrantType.PurchasePrice) || priceRights.Contains(PriceGrantType.All)))
            cols.Add(stockPurchasePriceCol);
          // All grants the complete set, and the break at its end skips the per-right checks
          // below. An operator with All therefore gets each of these columns once.
          if (priceRights.Contains(PriceGrantType.All))
          {
            cols.Add(costPriceCol);
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            if (this.gridFlag.Equals("RptStockQueryWS") || this.gridFlag.Equals("RptStockQueryWSNoneSubSum"))
            {
              cols.Add(vipPriceCol);
              cols.Add(stockVipCol);
            }
            if (baseSalePriceFlag)
            {
              cols.Add(salePriceCol);
              cols.Add(stockSaleCol);
              cols.Add(basePriceCol);
              cols.Add(stockBaseCol);
              cols.Add(schemePriceCol);
              cols.Add(stockSchemeCol);
            }
            cols.Add(notTaxAmtCol);
            break;
          }
          // Without All, each specific right adds its own columns independently, so an operator
          // holding both SalePrice and CostPrice gets both groups.
          if (priceRights.Contains(PriceGrantType.SalePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(salePriceCol);
              cols.Add(stockSaleCol);
            }
          }
          // CostPrice brings cost_price with the stock_amt, jcstock_amt and nottax_amt totals, and
          // does not depend on add_salebaseprice.
          if (priceRights.Contains(PriceGrantType.CostPrice))
          {
            cols.Add(costPriceCol);
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
          }
          if (priceRights.Contains(PriceGrantType.BasePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(basePriceCol);
              cols.Add(stockBaseCol);
            }
          }
          if (priceRights.Contains(PriceGrantType.VipPrice))
          {
            // Member price columns are limited to the two RptStockQueryWS variants, so
            // RptStockQueryWStock never gets them.
            if (this.gridFlag.Equals("RptStockQueryWS") || this.gridFlag.Equals("RptStockQueryWSNoneSubSum"))
            {
              cols.Add(vipPriceCol);
              cols.Add(stockVipCol);
            }
          }
          // SchemePrice is the last check, so its inner breaks do nothing beyond ending the case.
          if (priceRights.Contains(PriceGrantType.SchemePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(schemePriceCol);
              cols.Add(stockSchemeCol);
              break;
            }
            break;
          }
          break;
        case "RptStockQueryItem":
          if (onthewayStockFlag)
          {
            cols.Add(onTheWayQtyCol);
            cols.Add(sumStockQtyCol);
          }
          // On the item grid, All adds the member price, amount, sale, reference and average price
          // columns without consulting add_salebaseprice, then stops.
          if (priceRights.Contains(PriceGrantType.All))
          {
            cols.Add(vipPriceCol);
            cols.Add(stockVipCol);
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
            cols.Add(salePriceCol);
            cols.Add(refPriceCol);
            cols.Add(refBasePriceCol);
            cols.Add(averagePriceCol);
            break;
          }
          // CostPrice adds the amounts and the average cost price, and the following checks still
          // run.
          if (priceRights.Contains(PriceGrantType.CostPrice))
          {
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
            cols.Add(averagePriceCol);
          }
          // PurchasePrice ends the case after adding the reference purchase price. An operator who
          // reaches it gets no sale or member price columns from the later checks, even when
          // holding those rights.
          if (priceRights.Contains(PriceGrantType.PurchasePrice))
          {
            cols.Add(refPriceCol);
            break;
          }
          // Sale price also needs add_salebaseprice, and adding it ends the case before the
          // VipPrice check. When the setting is off, control continues to the VipPrice check.
          if (priceRights.Contains(PriceGrantType.SalePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(salePriceCol);
              break;
            }
          }
          // Reached only when neither the PurchasePrice break nor the SalePrice break fired.
          if (priceRights.Contains(PriceGrantType.VipPrice))
          {
            cols.Add(vipPriceCol);
            cols.Add(stockVipCol);
          }
          break;
        // Supplier and class summaries show only totals; no unit price columns are added here.
        case "RptStockQuerySupply":
        case "RptStockQueryClass":
        case "RptStockQueryBigClass":
          if (onthewayStockFlag)
          {
            cols.Add(onTheWayQtyCol);
            cols.Add(sumStockQtyCol);
          }
          // All adds the three cost-based totals and, when add_salebaseprice is set, stpos_amt at
          // its fixed position 22. The case ends either way.
          if (priceRights.Contains(PriceGrantType.All))
          {
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
            if (baseSalePriceFlag)
            {
              cols.Add(stposAmtCol);
              break;
            }
            break;
          }
          // CostPrice and SalePrice are checked independently. SalePrice is the last check, so its
          // breaks only end the case.
          if (priceRights.Contains(PriceGrantType.CostPrice))
          {
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
          }
          if (priceRights.Contains(PriceGrantType.SalePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(stposAmtCol);
              break;
            }
            break;
          }
          break;
        // Same rules as the supplier and class summaries, kept as a separate case.
        case "RptStockQueryBrand":
        case "RptStockQueryBranch":
          if (onthewayStockFlag)
          {
            cols.Add(onTheWayQtyCol);
            cols.Add(sumStockQtyCol);
          }
          if (priceRights.Contains(PriceGrantType.All))
          {
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
            if (baseSalePriceFlag)
            {
              cols.Add(stposAmtCol);
              break;
            }
            break;
          }
          if (priceRights.Contains(PriceGrantType.CostPrice))
          {
            cols.Add(stockAmtCol);
            cols.Add(jcStockAmtCol);
            cols.Add(notTaxAmtCol);
          }
          if (priceRights.Contains(PriceGrantType.SalePrice))
          {
            if (baseSalePriceFlag)
            {
              cols.Add(stposAmtCol);
              break;
            }
            break;
          }
          break;
        // The place grid gets only the member price columns, at default position 18, and no
        // in-transit quantities. The VipPrice check below runs whether or not All matched.
        case "RptStockQueryPlace":
          if (priceRights.Contains(PriceGrantType.All))
          {
            cols.Add(vipPriceCol);
            cols.Add(stockVipCol);
          }
          if (priceRights.Contains(PriceGrantType.VipPrice))
          {
            cols.Add(vipPriceCol);
            cols.Add(stockVipCol);
            break;
          }
          break;
      }
    }
  }
}
