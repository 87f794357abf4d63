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

-- pr_rpt_item_prcspt_analyse: the price-point analysis (Rpt/RptSalePrice{Item,Class,Brand}AppService.cs). The items'
-- sales of the period (t_da_jxc_daysum between the two days, the filters LIKE patterns or NULL for all) are put in price
-- bands of @split_saleprice (10 when not given) by the item's sale price, and written to ##RptSalePriceAnalysis, one row
-- per band ('rpt_item'), or per top-level class ('rpt_itemcls') or brand ('rpt_itembrand') and band, in code and band
-- order (flow_id): quantity, amount, profit, card rebate, the number of items, each figure's share of the total and the
-- profit rate. The reports read the table with their paging (@sumFlag, @beginPosition, @endPosition).
CREATE PROCEDURE dbo.pr_rpt_item_prcspt_analyse
    @rpt_type varchar(20), @branch_area varchar(40), @branch_no varchar(40), @oper_id varchar(40), @dt_begin varchar(10),
    @dt_end varchar(10), @split_saleprice numeric(16,4), @item_clsno varchar(40), @item_brand varchar(40), @item_no varchar(40),
    @sumFlag int, @beginPosition int, @endPosition int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @split numeric(16,4), @amt numeric(18,4), @qty numeric(18,4), @profit numeric(18,4);
    SET @split = CASE WHEN ISNULL(@split_saleprice, 0) <= 0 THEN 10 ELSE @split_saleprice END;
    IF OBJECT_ID('tempdb..##RptSalePriceAnalysis') IS NOT NULL DROP TABLE ##RptSalePriceAnalysis;

    SELECT CASE @rpt_type WHEN 'rpt_itemcls' THEN LEFT(b.item_clsno, 2) WHEN 'rpt_itembrand' THEN ISNULL(b.item_brand, '') ELSE '' END AS grp,
           FLOOR(ISNULL(b.sale_price, 0) / @split) AS band, a.item_no,
           SUM(ISNULL(a.pos_amt, 0) - ISNULL(a.pos_ret_amt, 0) + ISNULL(a.so_amt, 0)) AS sale_amt,
           SUM(ISNULL(a.pos_qty, 0) - ISNULL(a.pos_ret_qty, 0) + ISNULL(a.pos_send_qty, 0) + ISNULL(a.so_qty, 0)) AS sale_qty,
           SUM(ISNULL(a.avg_profit_amt, 0)) AS avg_profit_amt, SUM(ISNULL(a.kb_amt2, 0)) AS kb_sale_amt
    INTO #prcspt
    FROM t_da_jxc_daysum a
         INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
         LEFT JOIN t_bd_branch_info c ON c.branch_no = LEFT(a.branch_no, 4)
    WHERE CONVERT(varchar(10), a.oper_date, 120) BETWEEN @dt_begin AND @dt_end
      AND (@branch_no IS NULL OR a.branch_no LIKE @branch_no) AND (@branch_area IS NULL OR ISNULL(c.branch_clsno, '') LIKE @branch_area)
      AND (@item_clsno IS NULL OR b.item_clsno LIKE @item_clsno) AND (@item_brand IS NULL OR ISNULL(b.item_brand, '') LIKE @item_brand)
      AND (@item_no IS NULL OR a.item_no LIKE @item_no)
    GROUP BY CASE @rpt_type WHEN 'rpt_itemcls' THEN LEFT(b.item_clsno, 2) WHEN 'rpt_itembrand' THEN ISNULL(b.item_brand, '') ELSE '' END,
             FLOOR(ISNULL(b.sale_price, 0) / @split), a.item_no;

    SELECT @amt = SUM(sale_amt), @qty = SUM(sale_qty), @profit = SUM(avg_profit_amt) FROM #prcspt;

    SELECT p.grp AS item_clsno,
           CASE @rpt_type WHEN 'rpt_itemcls' THEN (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE item_clsno = p.grp)
                          WHEN 'rpt_itembrand' THEN (SELECT TOP 1 item_brandname FROM t_bd_item_brand WHERE item_brand = p.grp)
                          ELSE '' END AS item_clsname,
           CONVERT(varchar(20), CAST(p.band * @split AS decimal(16,2))) + '-' + CONVERT(varchar(20), CAST((p.band + 1) * @split AS decimal(16,2))) AS col_split,
           SUM(p.sale_amt) AS sale_amt, SUM(p.sale_qty) AS sale_qty, SUM(p.avg_profit_amt) AS avg_profit_amt, SUM(p.kb_sale_amt) AS kb_sale_amt,
           CAST(COUNT(DISTINCT p.item_no) AS numeric(16,4)) AS item_count,
           CAST(CASE WHEN ISNULL(@amt, 0) = 0 THEN 0 ELSE SUM(p.sale_amt) / @amt END AS numeric(16,4)) AS sale_amt_rate,
           CAST(CASE WHEN ISNULL(@qty, 0) = 0 THEN 0 ELSE SUM(p.sale_qty) / @qty END AS numeric(16,4)) AS sale_qty_rate,
           CAST(CASE WHEN ISNULL(@profit, 0) = 0 THEN 0 ELSE SUM(p.avg_profit_amt) / @profit END AS numeric(16,4)) AS avg_profit_amt_rate,
           CAST(CASE WHEN SUM(p.sale_amt) = 0 THEN 0 ELSE SUM(p.avg_profit_amt) / SUM(p.sale_amt) END AS numeric(16,4)) AS profit_rate,
           ROW_NUMBER() OVER (ORDER BY p.grp, p.band) AS flow_id
    INTO ##RptSalePriceAnalysis
    FROM #prcspt p
    GROUP BY p.grp, p.band;

    DROP TABLE #prcspt;
END
GO

-- pr_rpt_mixeditem_analysis: the paged item analysis (Rpt/RptMixedItemAnalysisAppService.cs): the items of the class,
-- supplier, brand or item code given ('' for all), with their sales between the two days, over the last 30 days, what is
-- still on order (approved purchase orders not finished or stopped), and the stock of the stores, of the distribution
-- warehouses (trade_type '2') and in all. Two result sets: the page (page_index, page_size, page_count, total; the page
-- kept within the pages there are), then the page's rows ordered by @orderby (a column of the rows, else the item code).
CREATE PROCEDURE dbo.pr_rpt_mixeditem_analysis
    @oper_id varchar(40), @begin_date varchar(10), @end_date varchar(10), @item_clsno varchar(40), @supcust_no varchar(40),
    @item_brand varchar(40), @item_no varchar(40), @pageSize int, @pageIndex int, @orderby varchar(30)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @total int, @pageCount int, @size int, @index int, @monthBegin varchar(10);
    SET @monthBegin = CONVERT(varchar(10), DATEADD(day, -30, GETDATE()), 120);

    SELECT b.item_no, b.item_name, b.item_picture, b.build_date AS item_date,
           ISNULL((SELECT SUM(ISNULL(d.pos_qty, 0) - ISNULL(d.pos_ret_qty, 0) + ISNULL(d.so_qty, 0)) FROM t_da_jxc_daysum d
                   WHERE d.item_no = b.item_no AND CONVERT(varchar(10), d.oper_date, 120) BETWEEN @begin_date AND @end_date), 0) AS sale_qty_sum,
           ISNULL((SELECT SUM(ISNULL(d.pos_qty, 0) - ISNULL(d.pos_ret_qty, 0) + ISNULL(d.so_qty, 0)) FROM t_da_jxc_daysum d
                   WHERE d.item_no = b.item_no AND CONVERT(varchar(10), d.oper_date, 120) >= @monthBegin), 0) AS sale_qty_month,
           ISNULL((SELECT SUM(ISNULL(sd.real_qty, 0)) FROM t_pm_sheet_detail sd INNER JOIN t_pm_sheet_master sm ON sm.sheet_no = sd.sheet_no
                   WHERE sd.item_no = b.item_no AND sm.trans_no = 'PO' AND sm.approve_flag = '1' AND ISNULL(sm.order_status, '') NOT IN ('2', '5')), 0) AS order_qty,
           ISNULL((SELECT SUM(ISNULL(s.stock_qty, 0)) FROM t_im_branch_stock s INNER JOIN t_bd_branch_info br ON br.branch_no = LEFT(s.branch_no, 4)
                   WHERE s.item_no = b.item_no AND ISNULL(br.trade_type, '') <> '2'), 0) AS stock_qty_branch,
           ISNULL((SELECT SUM(ISNULL(s.stock_qty, 0)) FROM t_im_branch_stock s INNER JOIN t_bd_branch_info br ON br.branch_no = LEFT(s.branch_no, 4)
                   WHERE s.item_no = b.item_no AND br.trade_type = '2'), 0) AS stock_qty_garritix
    INTO #mixed
    FROM t_bd_item_info b
    WHERE (ISNULL(@item_clsno, '') = '' OR b.item_clsno LIKE @item_clsno + '%')
      AND (ISNULL(@supcust_no, '') = '' OR b.main_supcust = @supcust_no)
      AND (ISNULL(@item_brand, '') = '' OR b.item_brand LIKE @item_brand + '%')
      AND (ISNULL(@item_no, '') = '' OR b.item_no LIKE @item_no + '%');

    SELECT @total = COUNT(1) FROM #mixed;
    SET @size = CASE WHEN ISNULL(@pageSize, 0) <= 0 THEN 20 ELSE @pageSize END;
    SET @pageCount = CASE WHEN @total = 0 THEN 0 ELSE (@total + @size - 1) / @size END;
    SET @index = CASE WHEN ISNULL(@pageIndex, 0) < 1 THEN 1 WHEN @pageCount > 0 AND @pageIndex > @pageCount THEN @pageCount ELSE @pageIndex END;

    SELECT @index AS page_index, @size AS page_size, @pageCount AS page_count, @total AS total;

    SELECT * FROM (
        SELECT CAST(ROW_NUMBER() OVER (ORDER BY
                   CASE @orderby WHEN 'sale_qty_sum' THEN sale_qty_sum WHEN 'sale_qty_month' THEN sale_qty_month WHEN 'order_qty' THEN order_qty
                                 WHEN 'stock_qty_branch' THEN stock_qty_branch WHEN 'stock_qty_garritix' THEN stock_qty_garritix
                                 WHEN 'stock_qty_sum' THEN stock_qty_branch + stock_qty_garritix END DESC, item_no) AS numeric(18,0)) AS row_id,
               item_no, item_name, item_picture, sale_qty_sum, sale_qty_month, order_qty, stock_qty_branch, stock_qty_garritix,
               stock_qty_branch + stock_qty_garritix AS stock_qty_sum, item_date
        FROM #mixed) r
    WHERE r.row_id > (@index - 1) * @size AND r.row_id <= @index * @size
    ORDER BY r.row_id;

    DROP TABLE #mixed;
END
GO

-- pr_phone_sale_monitor: today's sales at a glance on the phone (Rpt/MSaleMonitorAppservice.Query): the stores of
-- @branch_no (a LIKE pattern, NULL for all) within the operator's own store when the operator belongs to one (not 0000).
-- One row: takings, profit and its rate, member profit, receipts and member receipts with their share, items per
-- receipt, and the change of the takings against yesterday (ring_radio) and the same day a month ago (prev_month_radio).
CREATE PROCEDURE dbo.pr_phone_sale_monitor
    @oper_id varchar(40), @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @today datetime;
    SET @today = CONVERT(datetime, CONVERT(varchar(10), GETDATE(), 120));
    EXEC dbo.pr_phone_sale_figures @oper_id, @branch_no, @today, 1, 0;
END
GO

-- pr_phone_sale_porfitmonitor: the same figures for the month so far (Rpt/MSaleMonitorAppservice.QueryProfitRatio),
-- compared with the month before (ring_radio) and the same month a year ago (prev_month_radio).
CREATE PROCEDURE dbo.pr_phone_sale_porfitmonitor
    @oper_id varchar(40), @branch_no varchar(40)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @first datetime;
    SET @first = CONVERT(datetime, CONVERT(varchar(8), GETDATE(), 120) + '01');
    EXEC dbo.pr_phone_sale_figures @oper_id, @branch_no, @first, 0, 1;
END
GO

-- pr_phone_sale_figures: the figures of the two phone monitors over [@begin, @begin + 1 day) when @days is 1, else over
-- [@begin, @begin + @months months); the sale lines of t_rm_saleflow (sell_way B is a return and counts negative).
CREATE PROCEDURE dbo.pr_phone_sale_figures
    @oper_id varchar(40), @branch_no varchar(40), @begin datetime, @days int, @months int
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @end datetime, @prevBegin datetime, @prevEnd datetime, @lastBegin datetime, @lastEnd datetime, @operBranch varchar(40);
    DECLARE @amt numeric(18,4), @prevAmt numeric(18,4), @lastAmt numeric(18,4), @profit numeric(18,4), @vipProfit numeric(18,4),
            @qty numeric(18,4), @sheets numeric(18,4), @vipSheets numeric(18,4);
    IF @days = 1
    BEGIN
        SET @end = DATEADD(day, 1, @begin);
        SET @prevBegin = DATEADD(day, -1, @begin); SET @prevEnd = @begin;
        SET @lastBegin = DATEADD(month, -1, @begin); SET @lastEnd = DATEADD(day, 1, @lastBegin);
    END
    ELSE
    BEGIN
        SET @end = DATEADD(month, @months, @begin);
        SET @prevBegin = DATEADD(month, -@months, @begin); SET @prevEnd = @begin;
        SET @lastBegin = DATEADD(year, -1, @begin); SET @lastEnd = DATEADD(year, -1, @end);
    END
    SELECT @operBranch = LEFT(branch_no, 4) FROM t_sys_operator WHERE oper_id = @oper_id;
    IF @operBranch = '0000' OR @oper_id = '1001' SET @operBranch = NULL;

    SELECT f.flow_no, f.card_id, f.oper_date,
           CASE f.sell_way WHEN 'B' THEN -ISNULL(f.sale_money, 0) ELSE ISNULL(f.sale_money, 0) END AS amt,
           CASE f.sell_way WHEN 'B' THEN -ISNULL(f.sale_qnty, 0) ELSE ISNULL(f.sale_qnty, 0) END AS qty,
           CASE f.sell_way WHEN 'B' THEN -1 ELSE 1 END * (ISNULL(f.sale_money, 0) - ISNULL(f.cost_price, 0) * ISNULL(f.sale_qnty, 0)) AS profit
    INTO #lines
    FROM t_rm_saleflow f
    WHERE f.oper_date >= @lastBegin AND f.oper_date < @end AND f.sell_way IN ('A', 'B', 'C')
      AND (@branch_no IS NULL OR f.branch_no LIKE @branch_no) AND (@operBranch IS NULL OR LEFT(f.branch_no, 4) = @operBranch);

    SELECT @amt = SUM(amt), @profit = SUM(profit), @qty = SUM(qty),
           @vipProfit = SUM(CASE WHEN ISNULL(card_id, '') <> '' THEN profit ELSE 0 END),
           @sheets = COUNT(DISTINCT flow_no), @vipSheets = COUNT(DISTINCT CASE WHEN ISNULL(card_id, '') <> '' THEN flow_no END)
    FROM #lines WHERE oper_date >= @begin AND oper_date < @end;
    SELECT @prevAmt = SUM(amt) FROM #lines WHERE oper_date >= @prevBegin AND oper_date < @prevEnd;
    SELECT @lastAmt = SUM(amt) FROM #lines WHERE oper_date >= @lastBegin AND oper_date < @lastEnd;

    SELECT ISNULL(@amt, 0) AS pay_amount,
           CAST(CASE WHEN ISNULL(@prevAmt, 0) = 0 THEN 0 ELSE (ISNULL(@amt, 0) - @prevAmt) / @prevAmt END AS numeric(18,4)) AS ring_radio,
           CAST(CASE WHEN ISNULL(@lastAmt, 0) = 0 THEN 0 ELSE (ISNULL(@amt, 0) - @lastAmt) / @lastAmt END AS numeric(18,4)) AS prev_month_radio,
           ISNULL(@profit, 0) AS profit_amt,
           CAST(CASE WHEN ISNULL(@amt, 0) = 0 THEN 0 ELSE ISNULL(@profit, 0) / @amt END AS numeric(18,4)) AS profit_rate,
           ISNULL(@vipProfit, 0) AS vip_profit_amt,
           ISNULL(@sheets, 0) AS all_sheet_cnt, ISNULL(@vipSheets, 0) AS vip_sheet_cnt,
           CAST(CASE WHEN ISNULL(@sheets, 0) = 0 THEN 0 ELSE ISNULL(@vipSheets, 0) / @sheets END AS numeric(18,4)) AS vip_sheet_rate,
           CAST(CASE WHEN ISNULL(@sheets, 0) = 0 THEN 0 ELSE ISNULL(@qty, 0) / @sheets END AS numeric(18,4)) AS avg_sheet_cnt;
    DROP TABLE #lines;
END
GO

-- pr_phone_vip_analysis: the members at a glance on the phone (Rpt/MVipAnalysisAppservice.cs) for the stores of
-- @branch_no (their code or its beginning, '' or NULL for all) over today (@dateType 'day' or '0'), this week ('week', '1'),
-- this month ('month', '2') or this year ('year', '3'): the members who joined (vip_date), the members' purchases and
-- those of the new members (sale lines with a card, returns negative), the top-ups (t_rm_vip_savelist db_flag 1) and the
-- card payments (db_flag -1), and those of the new members.
CREATE PROCEDURE dbo.pr_phone_vip_analysis
    @oper_id varchar(40), @branch_no varchar(40), @dateType varchar(10)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @begin datetime, @end datetime, @branch varchar(41);
    SET @end = DATEADD(day, 1, CONVERT(datetime, CONVERT(varchar(10), GETDATE(), 120)));
    SET @begin = CASE
        WHEN @dateType IN ('week', '1') THEN DATEADD(day, -(DATEDIFF(day, '19000101', DATEADD(day, -1, @end)) % 7), DATEADD(day, -1, @end))
        WHEN @dateType IN ('month', '2') THEN CONVERT(datetime, CONVERT(varchar(8), GETDATE(), 120) + '01')
        WHEN @dateType IN ('year', '3') THEN CONVERT(datetime, CONVERT(varchar(4), GETDATE(), 120) + '-01-01')
        ELSE DATEADD(day, -1, @end) END;
    SET @branch = ISNULL(@branch_no, '') + '%';

    SELECT card_id INTO #newvip FROM t_rm_vip_info WHERE vip_date >= @begin AND vip_date < @end AND ISNULL(branch_no, '') LIKE @branch;

    SELECT CAST((SELECT COUNT(1) FROM #newvip) AS numeric(18,4)) AS new_vip,
           ISNULL((SELECT SUM(CASE f.sell_way WHEN 'B' THEN -ISNULL(f.sale_money, 0) ELSE ISNULL(f.sale_money, 0) END) FROM t_rm_saleflow f
                   WHERE ISNULL(f.card_id, '') <> '' AND f.oper_date >= @begin AND f.oper_date < @end AND f.branch_no LIKE @branch), 0) AS vip_pay,
           ISNULL((SELECT SUM(CASE f.sell_way WHEN 'B' THEN -ISNULL(f.sale_money, 0) ELSE ISNULL(f.sale_money, 0) END) FROM t_rm_saleflow f
                   WHERE f.card_id IN (SELECT card_id FROM #newvip) AND f.oper_date >= @begin AND f.oper_date < @end AND f.branch_no LIKE @branch), 0) AS newvip_pay,
           ISNULL((SELECT SUM(ISNULL(s.consum_amt, 0)) FROM t_rm_vip_savelist s
                   WHERE s.db_flag = 1 AND s.ope_date >= @begin AND s.ope_date < @end AND ISNULL(s.branch_no, '') LIKE @branch), 0) AS recharge_amt,
           ISNULL((SELECT SUM(ISNULL(s.consum_amt, 0)) FROM t_rm_vip_savelist s
                   WHERE s.db_flag = -1 AND s.ope_date >= @begin AND s.ope_date < @end AND ISNULL(s.branch_no, '') LIKE @branch), 0) AS consume_amt,
           ISNULL((SELECT SUM(ISNULL(s.consum_amt, 0)) FROM t_rm_vip_savelist s
                   WHERE s.db_flag = -1 AND s.card_id IN (SELECT card_id FROM #newvip) AND s.ope_date >= @begin AND s.ope_date < @end
                     AND ISNULL(s.branch_no, '') LIKE @branch), 0) AS newconsume_amt;
    DROP TABLE #newvip;
END
GO

-- pr_rm_guide_extract: the tour guides' commission (Rpt/RptGuideExtract{Summary,Reception,Class}AppService.cs). The sales
-- of each reception (t_rm_record_sheet received between @begin_date and @end_date, its sales the sale lines paid under the
-- record, returns negative, items with travel_flag '0' left out) go to every guide of the reception. The commission rate is
-- the agency's rate for the item's class at the branch (then its 'ALL' rate, else 0) with @type '0', the return rate of
-- the guide's class with '1', else @extract_rate. The guide, reception and agency are matched exactly, the record number
-- and the class as LIKE patterns ('' and '%' for all). @report_type '0' writes ##RptGuideExtractSummary (per guide),
-- '1' ##RptGuideExtractReception (per guide and reception), '2' ##RptGuideExtractClass (per guide and top-level class);
-- the head-count commission is the reception's head count times @person_price.
CREATE PROCEDURE dbo.pr_rm_guide_extract
    @guide_no varchar(40), @reception_no varchar(40), @record_no varchar(40), @agency_no varchar(40), @item_clsno varchar(40),
    @type varchar(10), @extract_rate numeric(16,4), @person_price numeric(16,4), @report_type varchar(10), @begin_date datetime, @end_date datetime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT g.guide_no, tg.guide_name, tg.phone, s.record_no, s.reception_no, s.agency_no, a.agency_name, a.contact_person,
           CAST(ISNULL(s.person_num, 0) AS int) AS person_num, ISNULL(g.other_fee, 0) AS other_fee,
           LEFT(i.item_clsno, 2) AS item_clsno,
           CASE sf.sell_way WHEN 'B' THEN -ISNULL(sf.sale_money, 0) ELSE ISNULL(sf.sale_money, 0) END AS sale_amt,
           CASE ISNULL(@type, '')
               WHEN '0' THEN ISNULL(ISNULL(d.cls_rate, (SELECT TOP 1 d1.cls_rate FROM t_rm_travelagency_deductset d1
                                                           WHERE d1.agency_no = s.agency_no AND d1.branch_no = s.branch_no AND d1.item_clsno = 'ALL')), 0)
               WHEN '1' THEN ISNULL(gc.return_rate, 0)
               ELSE ISNULL(@extract_rate, 0) END AS extract_rate
    INTO #guide_sales
    FROM t_rm_record_sheet s
         INNER JOIN t_rm_record_sheet_guide g ON g.record_no = s.record_no
         LEFT JOIN t_bd_travel_guide tg ON tg.guide_no = g.guide_no
         LEFT JOIN t_bd_travel_guide_cls gc ON gc.guide_cls_no = tg.guide_cls_no
         LEFT JOIN t_bd_travel_agency a ON a.agency_no = s.agency_no
         INNER JOIN (SELECT DISTINCT record_no, flow_no FROM t_rm_payflow) p ON p.record_no = s.record_no
         INNER JOIN t_rm_saleflow sf ON sf.flow_no = p.flow_no
         INNER JOIN t_bd_item_info i ON i.item_no = sf.item_no
         LEFT JOIN t_rm_travelagency_deductset d ON d.agency_no = s.agency_no AND d.branch_no = s.branch_no AND d.item_clsno = LEFT(i.item_clsno, 2)
    WHERE s.recept_date BETWEEN @begin_date AND @end_date AND ISNULL(i.travel_flag, '') <> '0'
      AND (ISNULL(@guide_no, '') = '' OR g.guide_no = @guide_no)
      AND (ISNULL(@reception_no, '') = '' OR s.reception_no = @reception_no)
      AND (ISNULL(@agency_no, '') = '' OR s.agency_no = @agency_no)
      AND s.record_no LIKE ISNULL(@record_no, '%') AND ISNULL(i.item_clsno, '') LIKE ISNULL(@item_clsno, '%');

    -- one row per guide and reception, with its sales and commission
    SELECT guide_no, MAX(guide_name) AS guide_name, MAX(phone) AS phone, record_no, MAX(reception_no) AS reception_no, MAX(agency_no) AS agency_no,
           MAX(agency_name) AS agency_name, MAX(contact_person) AS contact_person, MAX(person_num) AS person_num, MAX(other_fee) AS other_fee,
           SUM(sale_amt) AS sale_amt, SUM(sale_amt * extract_rate) AS sale_extract_amt
    INTO #guide_receptions
    FROM #guide_sales GROUP BY guide_no, record_no;

    IF @report_type = '2'
    BEGIN
        IF OBJECT_ID('tempdb..##RptGuideExtractClass') IS NOT NULL DROP TABLE ##RptGuideExtractClass;
        SELECT guide_no, MAX(guide_name) AS guide_name, item_clsno,
               (SELECT TOP 1 item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = gs.item_clsno) AS item_clsname,
               SUM(sale_amt) AS sale_amt, SUM(sale_amt * extract_rate) AS sale_extract_amt,
               CAST(CASE WHEN SUM(sale_amt) = 0 THEN 0 ELSE SUM(sale_amt * extract_rate) / SUM(sale_amt) END AS numeric(16,4)) AS extract_rate
        INTO ##RptGuideExtractClass
        FROM #guide_sales gs GROUP BY guide_no, item_clsno;
    END
    ELSE IF @report_type = '1'
    BEGIN
        IF OBJECT_ID('tempdb..##RptGuideExtractReception') IS NOT NULL DROP TABLE ##RptGuideExtractReception;
        SELECT guide_no, guide_name, agency_no, agency_name, record_no, reception_no, sale_amt, sale_extract_amt, person_num,
               ISNULL(@person_price, 0) AS person_price, person_num * ISNULL(@person_price, 0) AS person_extract_amt,
               sale_extract_amt + person_num * ISNULL(@person_price, 0) AS all_extract_amt, contact_person, phone, other_fee
        INTO ##RptGuideExtractReception
        FROM #guide_receptions;
    END
    ELSE
    BEGIN
        IF OBJECT_ID('tempdb..##RptGuideExtractSummary') IS NOT NULL DROP TABLE ##RptGuideExtractSummary;
        SELECT guide_no, MAX(guide_name) AS guide_name, MAX(agency_name) AS agency_name, SUM(sale_amt) AS sale_amt,
               SUM(sale_extract_amt) AS sale_extract_amt, SUM(person_num) AS person_num, ISNULL(@person_price, 0) AS person_price,
               SUM(person_num) * ISNULL(@person_price, 0) AS person_extract_amt,
               SUM(sale_extract_amt) + SUM(person_num) * ISNULL(@person_price, 0) AS all_extract_amt,
               MAX(contact_person) AS contact_person, MAX(phone) AS phone, SUM(other_fee) AS other_fee
        INTO ##RptGuideExtractSummary
        FROM #guide_receptions GROUP BY guide_no;
    END
    DROP TABLE #guide_sales;
    DROP TABLE #guide_receptions;
END
GO

-- pr_sale_man_plan_compute_one: the commission results of a salesman for a month (@year, @month '01'..'12'), which the
-- phone's salesman plan analysis reads from t_vip_saleman_deduct_result by month_date 'yyyy-MM' (Rpt/
-- MRptSaleManPlanAnalysisAppservice.cs). The salesman's (all salesmen's when @sale_id is not given) sales of the month
-- (t_da_saleman_daysum: POS less returns) are set against each step of their commission plans (t_vip_saleman_deduct_set,
-- of the kind @flag when given, and its steps t_vip_saleman_deduct_detail): deduct_num is the part of the sales within
-- the step (from start_goal to end_goal), deduct_amt that part times the step's rate. The month's earlier results of
-- these salesmen are replaced; @oper_id is who computed them.
CREATE PROCEDURE dbo.pr_sale_man_plan_compute_one
    @sale_id varchar(40) = NULL, @year int, @month varchar(2), @flag varchar(10), @oper_id varchar(40) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @monthDate varchar(7);
    SET @monthDate = CAST(@year AS varchar(4)) + '-' + RIGHT('0' + @month, 2);

    SELECT sale_id, SUM(ISNULL(pos_amt, 0) - ISNULL(pos_ret_amt, 0)) AS current_sum
    INTO #sales
    FROM t_da_saleman_daysum
    WHERE LEFT(oper_date, 7) = @monthDate AND (ISNULL(@sale_id, '') = '' OR sale_id = @sale_id)
    GROUP BY sale_id;

    DELETE FROM t_vip_saleman_deduct_result
    WHERE month_date = @monthDate AND (ISNULL(@sale_id, '') = '' OR sale_id = @sale_id);

    INSERT INTO t_vip_saleman_deduct_result (sale_id, month_date, deduct_no, saleplan_id, saleplan_flag, ladder_flag,
                                             start_goal, end_goal, deduct_rate, current_sum, deduct_num, deduct_amt)
    SELECT st.sale_id, @monthDate, st.deduct_no, st.saleplan_id, st.saleplan_flag, st.ladder_flag,
           CAST(ISNULL(dt.start_goal, '0') AS numeric(16,4)), CAST(ISNULL(dt.end_goal, '0') AS numeric(16,4)), dt.deduct_rate,
           ISNULL(sa.current_sum, 0),
           CASE WHEN ISNULL(sa.current_sum, 0) <= CAST(ISNULL(dt.start_goal, '0') AS numeric(16,4)) THEN 0
                WHEN ISNULL(sa.current_sum, 0) >= CAST(ISNULL(dt.end_goal, '0') AS numeric(16,4))
                    THEN CAST(ISNULL(dt.end_goal, '0') AS numeric(16,4)) - CAST(ISNULL(dt.start_goal, '0') AS numeric(16,4))
                ELSE ISNULL(sa.current_sum, 0) - CAST(ISNULL(dt.start_goal, '0') AS numeric(16,4)) END,
           0
    FROM t_vip_saleman_deduct_set st
         INNER JOIN t_vip_saleman_deduct_detail dt ON dt.deduct_no = st.deduct_no AND (dt.sale_id IS NULL OR dt.sale_id = st.sale_id)
         LEFT JOIN #sales sa ON sa.sale_id = st.sale_id
    WHERE (ISNULL(@sale_id, '') = '' OR st.sale_id = @sale_id) AND (ISNULL(@flag, '') = '' OR st.flag = @flag);

    UPDATE t_vip_saleman_deduct_result SET deduct_amt = deduct_num * ISNULL(deduct_rate, 0)
    WHERE month_date = @monthDate AND (ISNULL(@sale_id, '') = '' OR sale_id = @sale_id);
    DROP TABLE #sales;
END
GO
