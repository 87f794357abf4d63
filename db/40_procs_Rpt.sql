-- Procedures of the sales analytics reports (src/Rpt), as SQL Server holds them. Each does what its callers,
-- its name, its parameters and the tables the reports then read say.

-- sp_RptABCSaleSummary: the ABC ranking of the items sold in a period, written to RptABCSaleSummary for the operator
-- and the report type (@RtpTyle '1' ranks by sales amount, '2' by profit; Rpt/RptABCSaleSummary{Amt,Profit}AppService.cs
-- read the rows back by oper_id and rpttype). The operator's earlier rows of that type are replaced. Sales are POS,
-- given and wholesale sales less returns of t_da_jxc_daysum between the two days; the filters are LIKE patterns ('%'
-- for all); @DataGrantBranch, when not empty, is the quoted list of the store numbers the operator may read.
-- amt_rate is the item's share of the total, all_amt_rate the running share down the ranking (largest first), and
-- abc_type is 'A' while the share before the item is under 70%, 'B' under 90%, else 'C'.
CREATE PROCEDURE dbo.sp_RptABCSaleSummary
    @branch_no varchar(40), @beginDate varchar(30), @endDate varchar(30), @item_clsno varchar(40), @item_brand varchar(40),
    @sup_no varchar(40), @branch_area varchar(40), @DataGrantBranch varchar(max), @RtpTyle varchar(10), @oper_id varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @total numeric(18,4);
    DELETE FROM RptABCSaleSummary WHERE oper_id = @oper_id AND rpttype = @RtpTyle;
    INSERT INTO RptABCSaleSummary (oper_id, rpttype, item_no, item_name, unit_no, item_size, item_clsno, item_brand, sale_qty, sale_amt, profit_amt)
    SELECT @oper_id, @RtpTyle, b.item_no, b.item_name, b.unit_no, b.item_size, b.item_clsno, b.item_brand,
           SUM(ISNULL(a.pos_qty,0) - ISNULL(a.pos_ret_qty,0) + ISNULL(a.pos_send_qty,0) + ISNULL(a.so_qty,0)),
           SUM(ISNULL(a.pos_amt,0) - ISNULL(a.pos_ret_amt,0) + ISNULL(a.so_amt,0)),
           SUM(ISNULL(a.avg_profit_amt,0))
    FROM t_da_jxc_daysum a
         INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
         LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no, 4)
    WHERE CONVERT(varchar(10), a.oper_date, 120) BETWEEN LEFT(@beginDate, 10) AND LEFT(@endDate, 10)
      AND a.branch_no LIKE @branch_no AND ISNULL(b.item_clsno, '') LIKE @item_clsno AND ISNULL(b.item_brand, '') LIKE @item_brand
      AND ISNULL(ISNULL(a.main_sup, b.main_supcust), '') LIKE @sup_no AND ISNULL(c.branch_clsno, '') LIKE @branch_area
      AND (ISNULL(@DataGrantBranch, '') = '' OR CHARINDEX('''' + LEFT(a.branch_no, 4) + '''', @DataGrantBranch) > 0)
    GROUP BY b.item_no, b.item_name, b.unit_no, b.item_size, b.item_clsno, b.item_brand;

    SELECT @total = SUM(CASE @RtpTyle WHEN '2' THEN profit_amt ELSE sale_amt END)
    FROM RptABCSaleSummary WHERE oper_id = @oper_id AND rpttype = @RtpTyle;

    UPDATE RptABCSaleSummary
    SET amt_rate = CASE WHEN ISNULL(@total, 0) = 0 THEN 0 ELSE (CASE @RtpTyle WHEN '2' THEN profit_amt ELSE sale_amt END) / @total END,
        all_amt_rate = CASE WHEN ISNULL(@total, 0) = 0 THEN 0 ELSE
            (SELECT SUM(CASE @RtpTyle WHEN '2' THEN r.profit_amt ELSE r.sale_amt END) FROM RptABCSaleSummary r
             WHERE r.oper_id = @oper_id AND r.rpttype = @RtpTyle
               AND ((CASE @RtpTyle WHEN '2' THEN r.profit_amt ELSE r.sale_amt END) > (CASE @RtpTyle WHEN '2' THEN RptABCSaleSummary.profit_amt ELSE RptABCSaleSummary.sale_amt END)
                    OR ((CASE @RtpTyle WHEN '2' THEN r.profit_amt ELSE r.sale_amt END) = (CASE @RtpTyle WHEN '2' THEN RptABCSaleSummary.profit_amt ELSE RptABCSaleSummary.sale_amt END)
                        AND r.item_no <= RptABCSaleSummary.item_no))) / @total END
    WHERE oper_id = @oper_id AND rpttype = @RtpTyle;

    UPDATE RptABCSaleSummary
    SET abc_type = CASE WHEN all_amt_rate - amt_rate < 0.7 THEN 'A' WHEN all_amt_rate - amt_rate < 0.9 THEN 'B' ELSE 'C' END
    WHERE oper_id = @oper_id AND rpttype = @RtpTyle;
END
GO

-- sp_RptSalesDayAnalysis: the daily sales of a month (@create_month 'yyyy-MM') per branch and item, written to
-- RptSalesDayAnalysis (oper_month, then qty_N, amt_N, prof_N for day N), which the RptSalesDayAnalysis* reports read.
-- The month's rows are rebuilt from t_da_jxc_daysum: quantity and amount of POS, given and wholesale sales less
-- returns, and the profit.
CREATE PROCEDURE dbo.sp_RptSalesDayAnalysis
    @create_month varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM RptSalesDayAnalysis WHERE REPLACE(oper_month, '/', '-') = @create_month;
    INSERT INTO RptSalesDayAnalysis (oper_month, branch_no, item_no,
           qty_1, qty_2, qty_3, qty_4, qty_5, qty_6, qty_7, qty_8, qty_9, qty_10, qty_11, qty_12, qty_13, qty_14, qty_15, qty_16, qty_17, qty_18, qty_19, qty_20, qty_21, qty_22, qty_23, qty_24, qty_25, qty_26, qty_27, qty_28, qty_29, qty_30, qty_31,
           amt_1, amt_2, amt_3, amt_4, amt_5, amt_6, amt_7, amt_8, amt_9, amt_10, amt_11, amt_12, amt_13, amt_14, amt_15, amt_16, amt_17, amt_18, amt_19, amt_20, amt_21, amt_22, amt_23, amt_24, amt_25, amt_26, amt_27, amt_28, amt_29, amt_30, amt_31,
           prof_1, prof_2, prof_3, prof_4, prof_5, prof_6, prof_7, prof_8, prof_9, prof_10, prof_11, prof_12, prof_13, prof_14, prof_15, prof_16, prof_17, prof_18, prof_19, prof_20, prof_21, prof_22, prof_23, prof_24, prof_25, prof_26, prof_27, prof_28, prof_29, prof_30, prof_31)
    SELECT @create_month, branch_no, item_no,
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 13 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 14 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 15 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 16 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 17 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 18 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 19 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 20 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 21 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 22 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 23 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 24 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 25 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 26 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 27 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 28 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 29 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 30 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 31 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 13 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 14 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 15 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 16 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 17 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 18 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 19 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 20 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 21 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 22 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 23 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 24 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 25 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 26 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 27 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 28 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 29 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 30 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 31 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 13 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 14 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 15 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 16 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 17 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 18 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 19 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 20 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 21 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 22 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 23 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 24 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 25 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 26 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 27 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 28 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 29 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 30 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN DAY(CONVERT(datetime, oper_date)) = 31 THEN ISNULL(avg_profit_amt,0) ELSE 0 END)
    FROM t_da_jxc_daysum
    WHERE LEFT(CONVERT(varchar(10), oper_date, 120), 7) = @create_month
    GROUP BY branch_no, item_no;
END
GO

-- sp_RptSalesMonthAnalysis: the monthly sales of a year per branch and item, written to RptSalesMonthAnalysis
-- (oper_year as given, then qty_N, amt_N, prof_N for month N), which the RptSalesMonthAnalysis* reports read. The year
-- is the first four characters of @create_year (the report may pass 'yyyy-MM'); its rows are rebuilt from
-- t_da_jxc_daysum as in sp_RptSalesDayAnalysis.
CREATE PROCEDURE dbo.sp_RptSalesMonthAnalysis
    @create_year varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM RptSalesMonthAnalysis WHERE oper_year = @create_year;
    INSERT INTO RptSalesMonthAnalysis (oper_year, branch_no, item_no,
           qty_1, qty_2, qty_3, qty_4, qty_5, qty_6, qty_7, qty_8, qty_9, qty_10, qty_11, qty_12,
           amt_1, amt_2, amt_3, amt_4, amt_5, amt_6, amt_7, amt_8, amt_9, amt_10, amt_11, amt_12,
           prof_1, prof_2, prof_3, prof_4, prof_5, prof_6, prof_7, prof_8, prof_9, prof_10, prof_11, prof_12)
    SELECT @create_year, branch_no, item_no,
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(pos_qty,0) - ISNULL(pos_ret_qty,0) + ISNULL(pos_send_qty,0) + ISNULL(so_qty,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(pos_amt,0) - ISNULL(pos_ret_amt,0) + ISNULL(so_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 1 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 2 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 3 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 4 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 5 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 6 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 7 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 8 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 9 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 10 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 11 THEN ISNULL(avg_profit_amt,0) ELSE 0 END),
           SUM(CASE WHEN MONTH(CONVERT(datetime, oper_date)) = 12 THEN ISNULL(avg_profit_amt,0) ELSE 0 END)
    FROM t_da_jxc_daysum
    WHERE LEFT(CONVERT(varchar(10), oper_date, 120), 4) = LEFT(@create_year, 4)
    GROUP BY branch_no, item_no;
END
GO
