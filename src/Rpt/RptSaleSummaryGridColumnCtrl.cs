/*
 * Adds money, cost and price columns to a sales summary report's grid column list, based on the
 * operator's price rights returned by the grant service. It runs after the base class has handled
 * the list. The list is changed in place. The report flag, read from the first column, decides
 * which report-specific columns are added. A system setting turns on two extra columns for the
 * branch report. The private helpers add a column only when no column with that field is already
 * in the list, so calling them more than once adds nothing new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryGridColumnCtrl : BaseGridColumnCtrl
    {
        
        //权限  
        IOperGrantService _operGrantSrv = null;

        /// <summary>
        /// Reads the system setting that controls the rounding-off and actual-amount columns on the
        /// branch report.
        /// </summary>
        ISysSettingService _sysSetSrv = null;

        public RptSaleSummaryGridColumnCtrl()
        {
            // Both services are created directly here rather than passed in, so every instance of
            // this control builds its own pair.
            _operGrantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
        }

        //根据操作员权限进行列属性处理
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // A null or empty operator or column list returns before the base class runs, so the
            // list is left exactly as it was passed in.
            if (string.IsNullOrEmpty(operId)) return;
            if (cols == null || cols.Count == 0) return;

            // The base processing runs first; everything below only appends to whatever list the
            // base leaves behind.
            base.DealColumnsWithOperRights(operId, cols);

            // The report is identified by the flag of the first column, which assumes every column
            // in the list belongs to the same report. An empty flag stops processing after the
            // base step.
            string flag = cols[0].flag;
            if (string.IsNullOrEmpty(flag)) return;
            // Trimmed so the exact string comparisons below still match when the stored flag has
            // surrounding spaces.
            flag = flag.Trim();


            //定义列
            t_sys_grid_column_setting one = new t_sys_grid_column_setting { flag = flag, field = "so_amt", title = "销售金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 3, operId = "" };
            t_sys_grid_column_setting sec = new t_sys_grid_column_setting { flag = flag, field = "avg_cost_amt", title = "销售成本", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "" };
            t_sys_grid_column_setting thi = new t_sys_grid_column_setting { flag = flag, field = "avg_profit_amt", title = "毛利", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", editable = "1", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 8, operId = "" };
            t_sys_grid_column_setting fou = new t_sys_grid_column_setting { flag = flag, field = "avg_rate", title = "毛利率", width = 86, align = "right", halign = "center", formatter = "percent", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9 ,operId = ""};
            t_sys_grid_column_setting fiv = new t_sys_grid_column_setting { flag = flag, field = "not_tax_amt", title = "不含税销售金额", width = 200, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11 ,operId = ""};
            t_sys_grid_column_setting six = new t_sys_grid_column_setting { flag = flag, field = "not_tax_cost_amt", title = "不含税销售成本", width = 200, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12 ,operId = ""};
            t_sys_grid_column_setting sev = new t_sys_grid_column_setting { flag = flag, field = "kb_sale_amt", title = "销售扣补金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 10 ,operId = ""};
            t_sys_grid_column_setting eig = new t_sys_grid_column_setting { flag = flag, field = "sale_price", title = "参考零售价", width = 65, align = "left", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, editable = "" ,operId = ""};
            // The rights list is checked several times below. Each right is tested independently,
            // so an operator holding several rights gets the union of their columns.
            List<PriceGrantType> priceRightsList = _operGrantSrv.GetPriceRights(operId); //调用接口返回权限类型数组
            // The branch report's extra columns depend only on the system switch, not on price
            // rights, so they are added before any rights check.
            if (flag == "RptSaleSummaryBranch") //前提为当前是分店销售汇总表显示
            {
                // Only the value "1" enables the rounding-off amount and actual sale amount
                // columns (orderIndex 15 and 16); any other returned value leaves them out.
                if (_sysSetSrv.GetSystemValByVarId("on_chg_amt", "0", true) == "1")//抹零金额和实际销售金额显示开关
                {
                    t_sys_grid_column_setting chgAmt = new t_sys_grid_column_setting { flag = flag, field = "chg_amount", title = "抹零金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 15, operId = "" };
                    t_sys_grid_column_setting actAmt = new t_sys_grid_column_setting { flag = flag, field = "actual_saleAmt", title = "实际销售金额", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 16, operId = "" };
                    cols.Add(chgAmt);
                    cols.Add(actAmt); 
                }
            }
            // ShowALL takes priority: when it is present, the else branch is skipped, so
            // ShowPrice, ShowMbrPrice and ShowCost are not consulted at all.
            if (priceRightsList.Contains(PriceGrantType.ShowALL)) //显示下列相关所有列
            {
                cols.Add(one);
                cols.Add(sec);
                cols.Add(thi);
                cols.Add(fou);
                cols.Add(fiv);
                cols.Add(six);
                cols.Add(sev);
                if (flag == "RptSaleSummaryBrand")
                {                       
                    RptSaleSummaryBrand(cols); //判断是否存在销售占比列                    
                }
                if (flag == "RptSaleSummaryBigClass")
                {                            
                    RptSaleSummaryBigClass(cols); //判断是否存在销售占比列                              
                }
                if (flag == "RptSaleSummaryDateProfit")
                {           
                    RptSaleSummaryDateProfit(cols);//判断字段是否存在POS销售金额 
                }
                if (flag == "RptSaleSummarySup")
                {                    
                    RptSaleSummarySup(cols);//判断字段是否存在档案进价       
                }
                // The reference retail price column is only added for the item report, and only
                // when sale amounts are visible.
                if (flag == "RptSaleSummaryItem")
                {
                    cols.Add(eig);
                    RptSaleSummaryItem(cols);//判断字段是否存在参考零售价
                } 
            }
            else
            {
                // On its own, ShowPrice affects only the supplier report. There it triggers the
                // helper that adds purchase price, file sale price and purchase amount.
                if (priceRightsList.Contains(PriceGrantType.ShowPrice))//显示会员价和档案售价
                {

                    if (flag == "RptSaleSummarySup")//判断字段是否存在档案售价
                    {
                        RptSaleSummarySup(cols);
                    }
                }
                // ShowMbrPrice exposes the sales amount and the tax-exclusive sales amount, plus
                // each report's own extra columns.
                if (priceRightsList.Contains(PriceGrantType.ShowMbrPrice))//显示批发价和销售均价
                {
                    cols.Add(one);
                    cols.Add(fiv);                    
                    if (flag == "RptSaleSummaryBrand")//判断品牌是否存在销售占比列
                    {
                        RptSaleSummaryBrand(cols);
                    }
                    if (flag == "RptSaleSummaryBigClass")//判断部类是否存在销售占比列
                    {
                        RptSaleSummaryBigClass(cols);
                    }
                    // The branch-by-class sale share column is reachable only through this right;
                    // the ShowALL branch has no matching check.
                    if (flag == "RptSaleSummaryBranchBigClass")//判断分店部类是否存在销售占比列
                    {
                        RptSaleSummaryBranchBigClass(cols);
                    }
                    if (flag == "RptSaleSummaryDateProfit")//判断字段是否存在批发销售金额
                    {
                        RptSaleSummaryDateProfit(cols);
                    }
                    // If ShowPrice already ran the supplier helper, this second call finds all
                    // three fields present and adds nothing.
                    if (flag == "RptSaleSummarySup")//判断字段是否存在档案售价
                    {
                        RptSaleSummarySup(cols);
                    }
                    if (flag == "RptSaleSummaryItem")//判断字段是否存在参考零售价
                    {
                        cols.Add(eig);
                        RptSaleSummaryItem(cols);
                    }
                }
                // ShowCost adds cost, gross profit, margin, tax-exclusive cost and the sales
                // deduction amount. For example, an operator with ShowMbrPrice and ShowCost on the
                // branch report gets so_amt and not_tax_amt from the block above and the five cost
                // columns here, with no duplicates.
                if (priceRightsList.Contains(PriceGrantType.ShowCost))//显示成本和毛利
                {
                    cols.Add(sec);
                    cols.Add(thi);
                    cols.Add(fou);
                    cols.Add(six);
                    cols.Add(sev);
                    if (flag == "RptSaleSummaryBranch") //判断字段是否存净利
                    {
                        // The net profit column for the branch report is added only when cost
                        // rights are present.
                        RptSaleSummaryBranch(cols);
                    }
                    if (flag == "RptSaleSummarySup")//判断字段是否存在档案进价
                    {
                        RptSaleSummarySup(cols);
                    }
                }
            }
        }

        //判断品牌是否存在销售占比列
        private void RptSaleSummaryBrand(List<t_sys_grid_column_setting> cols)
        {
            // The sale share column is added hidden, unsortable and excluded from printing, unlike
            // the visible columns built in the main method.
            t_sys_grid_column_setting rate = new t_sys_grid_column_setting
            { flag = "RptSaleSummaryBrand", field = "sale_rate", title = "销售占比", width = 86, align = "right", halign = "center", formatter = "formatSaleRate", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 81, operId = "" };
            // The match is on the field name only, so any existing sale_rate column blocks this
            // one, whatever its flag.
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "sale_rate");
            if (listCols1.Count() == 0)
                cols.Add(rate);
        }

        //判断参考零售价是否存在
        private void RptSaleSummaryItem(List<t_sys_grid_column_setting> cols)
        {
            // This column uses the same field as the item column eig in the main method but has
            // different width, sortable, hidden and print settings.
            t_sys_grid_column_setting refPrice = new t_sys_grid_column_setting
            { flag = "RptSaleSummaryItem", field = "sale_price", title = "参考零售价", width = 86, align = "left", halign = "center", formatter = "price", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 4, operId = "" };
            // Whichever sale_price column is already in the list wins, and this one is then
            // skipped.
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "sale_price");
            if (listCols1.Count() == 0)
                cols.Add(refPrice);
        }

        //判断部类是否存在销售占比列
        private void RptSaleSummaryBigClass(List<t_sys_grid_column_setting> cols)
        {
            // This has the same shape as the brand helper; only the flag stamped on the new column
            // differs.
            t_sys_grid_column_setting rate = new t_sys_grid_column_setting
            { flag = "RptSaleSummaryBigClass", field = "sale_rate", title = "销售占比", width = 86, align = "right", halign = "center", formatter = "formatSaleRate", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 81, operId = "" };
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "sale_rate");
            if (listCols1.Count() == 0)
                cols.Add(rate);
        }

        //判断分店部类是否存在销售占比列
        private void RptSaleSummaryBranchBigClass(List<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting rate = new t_sys_grid_column_setting
            { flag = "RptSaleSummaryBranchBigClass", field = "sale_rate", title = "销售占比", width = 86, align = "right", halign = "center", formatter = "formatSaleRate", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 81, operId = "" };
            // The duplicate check keeps a second call from adding a second sale_rate column.
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "sale_rate");
            if (listCols1.Count() == 0)
                cols.Add(rate);
        }

        //判断字段是否存在净利
        private void RptSaleSummaryBranch(List<t_sys_grid_column_setting> cols)
        {
            // The net profit column has orderIndex 11, the same value used by the tax-exclusive
            // sales amount column.
            t_sys_grid_column_setting profitAmt = new t_sys_grid_column_setting { flag = "RptSaleSummaryBranch", field = "profitamt", title = "净利", width = 80, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11, operId = "" };
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "profitamt");
            if (listCols1.Count() == 0)
                cols.Add(profitAmt);
        }

        //判断字段是否存在POS销售金额
        private void RptSaleSummaryDateProfit(List<t_sys_grid_column_setting> cols)
        {
            // Both the POS and wholesale amount columns are added together, whichever right led to
            // this call.
            t_sys_grid_column_setting posAmt = new t_sys_grid_column_setting { flag = "RptSaleSummaryDateProfit", field = "pos_amt", title = "POS销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5 ,operId = ""};
            t_sys_grid_column_setting pfAmt = new t_sys_grid_column_setting { flag = "RptSaleSummaryDateProfit", field = "pf_amt", title = "批发销售金额", width = 120, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6 ,operId = ""};

            // Each field is checked separately, so a list that already has pos_amt can still
            // receive pf_amt.
            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "pos_amt");
            if (listCols1.Count() == 0)
                cols.Add(posAmt);

            List<t_sys_grid_column_setting> listCols2 = cols.FindAll(c => c.field == "pf_amt");
            if (listCols2.Count() == 0)
                cols.Add(pfAmt);
        }


        //判断字段是否存在档案进价,档案售价，采购金额
        private void RptSaleSummarySup(List<t_sys_grid_column_setting> cols)
        {
            // The supplier helper supplies three columns, purchase price, file sale price and
            // purchase amount, and each is guarded by its own field check below.
            t_sys_grid_column_setting supPrice = new t_sys_grid_column_setting { flag = "RptSaleSummarySup", field = "price", title = "档案进价", width = 60, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 11 ,operId = ""};
            t_sys_grid_column_setting supSalePrice = new t_sys_grid_column_setting { flag = "RptSaleSummarySup", field = "sale_price", title = "档案售价", width = 60, align = "right", halign = "center", formatter = "price", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 12 ,operId = ""};
            t_sys_grid_column_setting pdtPamt = new t_sys_grid_column_setting { flag = "RptSaleSummarySup", field = "pi_amt", title = "采购金额", width = 79, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 21 ,operId = ""};

            List<t_sys_grid_column_setting> listCols1 = cols.FindAll(c => c.field == "price");
            if (listCols1.Count() == 0)
                cols.Add(supPrice);
            // An existing sale_price column, for example one added for another report, stops the
            // file sale price column from being added.
            List<t_sys_grid_column_setting> listCols2 = cols.FindAll(c => c.field == "sale_price");
            if (listCols2.Count() == 0)
                cols.Add(supSalePrice);
            // The purchase amount column (orderIndex 21) is checked last and independently of the
            // two price columns.
            List<t_sys_grid_column_setting> listCols3 = cols.FindAll(c => c.field == "pi_amt");
            if (listCols3.Count() == 0)
                cols.Add(pdtPamt);
        }
    }
}
