-- Procedures the purchasing (Pur) jobs call.

-- Bundle items into their components on a purchase sheet (PI, PO, RO, YX ...): "如果是捆绑商品，
-- 需要调用pr_pm_combitem进行转存". Each line of the sheet whose item is a bundle (combine_sta '1')
-- and has components in t_bd_item_combsplit is replaced by one line per component: its quantities
-- (ordered, received, free, packs) times the component's quantity in the bundle, and the bundle
-- line's amount shared out by the components' value (purchase price times quantity; by quantity
-- when no component has a price), so the sheet's amount stays what it was. The new lines follow
-- the sheet's last row.
CREATE PROCEDURE dbo.pr_pm_combitem
    @sheet_no varchar(20)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @last_row numeric(16,4);
    SELECT @last_row = ISNULL(MAX(row_id), 0) FROM t_pm_sheet_detail WHERE sheet_no = @sheet_no;

    SELECT d.flow_id, d.row_id, c.item_no, ISNULL(c.item_qty, 1) AS item_qty,
           ISNULL(i.price, 0) * ISNULL(c.item_qty, 1) AS part_value, ISNULL(c.item_qty, 1) AS part_qty
    INTO #parts
    FROM t_pm_sheet_detail d
         INNER JOIN t_bd_item_info b ON b.item_no = d.item_no AND b.combine_sta = '1'
         INNER JOIN t_bd_item_combsplit c ON c.comb_item_no = d.item_no
         LEFT JOIN t_bd_item_info i ON i.item_no = c.item_no
    WHERE d.sheet_no = @sheet_no;

    SELECT flow_id, SUM(part_value) AS total_value, SUM(part_qty) AS total_qty
    INTO #bundles
    FROM #parts
    GROUP BY flow_id;

    INSERT INTO t_pm_sheet_detail (sheet_no, item_no, item_name, row_id, order_qty, real_qty, send_qty, large_qty,
                                   orgi_price, valid_price, sale_price, tax, sub_amt, memo, produce_date, valid_date)
    SELECT d.sheet_no, p.item_no, i.item_name,
           @last_row + ROW_NUMBER() OVER (ORDER BY d.row_id, d.flow_id, p.item_no),
           d.order_qty * p.item_qty, d.real_qty * p.item_qty, d.send_qty * p.item_qty, d.large_qty * p.item_qty,
           i.price,
           CASE WHEN ISNULL(d.real_qty, 0) * p.item_qty = 0 THEN i.price
                ELSE ISNULL(d.sub_amt, 0) * (CASE WHEN b.total_value > 0 THEN p.part_value / b.total_value ELSE p.part_qty / b.total_qty END)
                     / (d.real_qty * p.item_qty) END,
           i.sale_price, d.tax,
           ISNULL(d.sub_amt, 0) * (CASE WHEN b.total_value > 0 THEN p.part_value / b.total_value ELSE p.part_qty / b.total_qty END),
           d.memo, d.produce_date, d.valid_date
    FROM #parts p
         INNER JOIN #bundles b ON b.flow_id = p.flow_id
         INNER JOIN t_pm_sheet_detail d ON d.flow_id = p.flow_id
         LEFT JOIN t_bd_item_info i ON i.item_no = p.item_no;

    DELETE FROM t_pm_sheet_detail WHERE flow_id IN (SELECT flow_id FROM #bundles);

    DROP TABLE #parts;
    DROP TABLE #bundles;
END
GO
