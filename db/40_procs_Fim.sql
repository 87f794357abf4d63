-- Stored procedures of the supplier-settlement jobs (src/Fim): the price-difference (扣补 KB) guide's candidate lines
-- and the consignment batch write-off (代销核销) the DZ guide runs in chunks.

-- 返利申请/扣补向导: the purchase lines whose price has changed since: the lines of the approved purchase @voucher_no,
-- else the approved purchases (PI) of @begin_date..@end_date (dates before 1901 bound nothing). old_price is the
-- price paid, new_price the item's purchase price at the branch now (its branch price, else the item's), and the
-- difference is due on kb_qty: the branch's stock (negatives as 0) when @kb_type is 0, else the purchased quantity.
-- @kbStock0 1 leaves out the lines with nothing to settle (kb_qty 0). Lines whose price did not change are left out.
CREATE PROCEDURE [dbo].[pr_kbitem_searchdata] @voucher_no varchar(20), @begin_date datetime, @end_date datetime,
    @kb_type int, @kbStock0 int
AS
BEGIN
    SELECT m.sheet_no AS voucher_no, m.supcust_no, m.branch_no, b.branch_name, s.sup_name AS supcust_name,
        d.item_no, i.item_subno, i.item_name, i.item_size, i.unit_no,
        d.valid_price AS old_price,
        ISNULL(p.price, i.price) AS new_price,
        CASE WHEN @kb_type = 0
             THEN (CASE WHEN ISNULL(st.stock_qty, 0) < 0 THEN 0 ELSE ISNULL(st.stock_qty, 0) END)
             ELSE ISNULL(d.real_qty, 0) END AS kb_qty
    INTO #kb
    FROM t_pm_sheet_master m
    INNER JOIN t_pm_sheet_detail d ON d.sheet_no = m.sheet_no
    INNER JOIN t_bd_item_info i ON i.item_no = d.item_no
    LEFT JOIN t_bd_branch_info b ON b.branch_no = m.branch_no
    LEFT JOIN t_bd_supcust_info s ON s.supcust_no = m.supcust_no
    LEFT JOIN t_pc_branch_price p ON p.item_no = d.item_no AND p.branch_no = LEFT(m.branch_no, 4)
    LEFT JOIN t_im_branch_stock st ON st.item_no = d.item_no AND st.branch_no = m.branch_no
    WHERE m.trans_no = 'PI' AND m.approve_flag = '1'
      AND (ISNULL(@voucher_no, '') = '' OR m.sheet_no = @voucher_no)
      AND (ISNULL(@voucher_no, '') <> '' OR @begin_date < '19010101' OR m.work_date >= @begin_date)
      AND (ISNULL(@voucher_no, '') <> '' OR @end_date < '19010101' OR m.work_date < DATEADD(day, 1, @end_date))

    SELECT CONVERT(numeric(18,0), ROW_NUMBER() OVER (ORDER BY voucher_no, item_no)) AS row_id,
        voucher_no, supcust_no, branch_no, branch_name, supcust_name, item_no, item_subno, item_name, item_size, unit_no,
        old_price, new_price, old_price - new_price AS price_balance, kb_qty, kb_qty * (old_price - new_price) AS kb_amt,
        CONVERT(bit, 0) AS ck
    FROM #kb
    WHERE ISNULL(old_price, 0) <> ISNULL(new_price, 0)
      AND (@kbStock0 <> 1 OR kb_qty <> 0)
    ORDER BY voucher_no, item_no

    DROP TABLE #kb
END
GO

-- 代销核销: writes off up to @per_cnt stock-flow rows (t_im_flow not yet flagged batch_flag '1'), oldest first,
-- against the open consignment batches (t_im_batch, settle_qty left) of the item: at the flow's branch, else of its
-- four-character branch, else of the head office 0000, oldest batch first.
--   Goods out (SO, LP, TC, PT sold 'A'/'C', OO/PD out '-'): each batch gives what it has left; a batch-out row
--   (t_im_batch_out) records the take, the batch counts it as sold (SO/PT/LP) or moved out (OO/PD/TC), consignment
--   batches (sale_way 'B') as to be settled (dx_qty); what no batch holds is parked (t_im_batch_suspend).
--   Goods back from customers (RI, PT returned 'B'): go back into the latest batch that sold the item, a negative
--   batch-out row; without one they are parked with a negative quantity.
--   Goods back to the supplier (RO, GO): taken from the batches as returned (ro_qty).
--   Other flows (PI, GI, OO/PD in '+') have nothing to write off.
-- Each batch's balance is in_qty - out_qty - ro_qty; a settled-out consignment batch is marked paid. Every handled
-- flow is flagged; the last one is kept as the breakpoint (t_sys_batch_breakpoint). Answers one row: the flows
-- handled, the batch-out rows written, the rows parked and the last flow_id (0 when none was left).
CREATE PROCEDURE [dbo].[pr_batch_hx_loop] @per_cnt int
AS
BEGIN
    DECLARE @deal_cnt int, @out_cnt int, @suspend_cnt int, @max_flow_id numeric(18,0)
    DECLARE @flow_id numeric(18,0), @trans_no varchar(40), @branch_no varchar(40), @item_no varchar(40),
        @qty numeric(16,4), @price numeric(16,4), @voucher_no varchar(40), @oper_date datetime, @db_no varchar(40),
        @sale_way varchar(10), @kind varchar(10), @left numeric(16,4), @take numeric(16,4),
        @batch_no varchar(40), @batch_branch varchar(40), @batch_way varchar(10), @batch_trans varchar(40),
        @batch_sup varchar(40), @settle numeric(16,4)
    SET @deal_cnt = 0
    SET @out_cnt = 0
    SET @suspend_cnt = 0
    SET @max_flow_id = 0
    SET @flow_id = 0

    WHILE @deal_cnt < @per_cnt
    BEGIN
        SET @trans_no = NULL
        SELECT TOP 1 @flow_id = flow_id, @trans_no = trans_no, @branch_no = branch_no, @item_no = item_no,
            @qty = ABS(ISNULL(real_qty, 0)), @voucher_no = voucher_no, @oper_date = oper_date, @db_no = db_no,
            @sale_way = sale_way,
            @price = CASE WHEN trans_no IN ('SO', 'RI', 'PT', 'LP') THEN ISNULL(sale_price, 0) ELSE ISNULL(price, 0) END
        FROM t_im_flow
        WHERE flow_id > @flow_id AND ISNULL(batch_flag, '0') <> '1'
          AND trans_no IN ('RO', 'SO', 'RI', 'PT', 'LP', 'PI', 'GI', 'OO', 'PD', 'GO', 'TC')
        ORDER BY flow_id
        IF @trans_no IS NULL
            BREAK

        SET @kind = CASE
            WHEN @trans_no IN ('SO', 'LP', 'TC') THEN 'OUT'
            WHEN @trans_no = 'PT' AND @sale_way IN ('A', 'C') THEN 'OUT'
            WHEN @trans_no IN ('OO', 'PD') AND @db_no = '-' THEN 'OUT'
            WHEN @trans_no = 'RI' THEN 'BACK'
            WHEN @trans_no = 'PT' AND @sale_way = 'B' THEN 'BACK'
            WHEN @trans_no IN ('RO', 'GO') THEN 'RO'
            ELSE 'NONE' END
        SET @left = @qty

        IF @kind IN ('OUT', 'RO')
        BEGIN
            WHILE @left > 0
            BEGIN
                SET @batch_no = NULL
                SELECT TOP 1 @batch_no = batch_no, @batch_branch = branch_no, @settle = settle_qty, @batch_way = sale_way,
                    @batch_trans = trans_no, @batch_sup = supcust_no
                FROM t_im_batch
                WHERE item_no = @item_no AND settle_qty > 0
                  AND (branch_no = @branch_no OR branch_no = LEFT(@branch_no, 4) OR branch_no = '0000')
                ORDER BY CASE WHEN branch_no = @branch_no THEN 0 WHEN branch_no = LEFT(@branch_no, 4) THEN 1 ELSE 2 END, oper_date, batch_no
                IF @batch_no IS NULL
                    BREAK
                SET @take = CASE WHEN @settle < @left THEN @settle ELSE @left END
                IF @kind = 'OUT'
                BEGIN
                    UPDATE t_im_batch
                    SET out_qty = ISNULL(out_qty, 0) + @take, out_amt = ISNULL(out_amt, 0) + @take * @price,
                        sale_qty = ISNULL(sale_qty, 0) + CASE WHEN @trans_no IN ('SO', 'PT', 'LP') THEN @take ELSE 0 END,
                        sale_amt = ISNULL(sale_amt, 0) + CASE WHEN @trans_no IN ('SO', 'PT', 'LP') THEN @take * @price ELSE 0 END,
                        oo_qty = ISNULL(oo_qty, 0) + CASE WHEN @trans_no IN ('OO', 'PD', 'TC') THEN @take ELSE 0 END,
                        oo_amt = ISNULL(oo_amt, 0) + CASE WHEN @trans_no IN ('OO', 'PD', 'TC') THEN @take * @price ELSE 0 END,
                        dx_qty = ISNULL(dx_qty, 0) + CASE WHEN sale_way = 'B' THEN @take ELSE 0 END
                    WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                    INSERT INTO t_im_batch_out (batch_no, in_trans_no, in_branch_no, supcust_no, sale_way, voucher_no, trans_no,
                        item_no, oper_date, out_qty, out_amt, dx_qty, al_qty, paid_flag)
                    VALUES (@batch_no, @batch_trans, @batch_branch, @batch_sup, @batch_way, @voucher_no, @trans_no,
                        @item_no, @oper_date, @take, @take * @price, CASE WHEN @batch_way = 'B' THEN @take ELSE 0 END, 0, '0')
                    SET @out_cnt = @out_cnt + 1
                END
                ELSE
                    UPDATE t_im_batch
                    SET ro_qty = ISNULL(ro_qty, 0) + @take, ro_amt = ISNULL(ro_amt, 0) + @take * @price
                    WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                UPDATE t_im_batch
                SET settle_qty = ISNULL(in_qty, 0) - ISNULL(out_qty, 0) - ISNULL(ro_qty, 0)
                WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                UPDATE t_im_batch
                SET paid_flag = '1'
                WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                  AND settle_qty = 0 AND dx_qty > 0 AND dx_qty = ISNULL(al_qty, 0)
                SET @left = @left - @take
            END
            IF @left > 0 AND @kind = 'OUT'
            BEGIN
                INSERT INTO t_im_batch_suspend (voucher_no, trans_no, branch_no, item_no, oper_date, out_qty, out_amt)
                VALUES (@voucher_no, @trans_no, @branch_no, @item_no, @oper_date, @left, @left * @price)
                SET @suspend_cnt = @suspend_cnt + 1
            END
        END

        IF @kind = 'BACK'
        BEGIN
            SET @batch_no = NULL
            SELECT TOP 1 @batch_no = batch_no, @batch_branch = branch_no, @batch_way = sale_way, @batch_trans = trans_no,
                @batch_sup = supcust_no, @settle = out_qty
            FROM t_im_batch
            WHERE item_no = @item_no AND out_qty > 0
              AND (branch_no = @branch_no OR branch_no = LEFT(@branch_no, 4) OR branch_no = '0000')
            ORDER BY CASE WHEN branch_no = @branch_no THEN 0 WHEN branch_no = LEFT(@branch_no, 4) THEN 1 ELSE 2 END, oper_date DESC, batch_no DESC
            IF @batch_no IS NULL
            BEGIN
                INSERT INTO t_im_batch_suspend (voucher_no, trans_no, branch_no, item_no, oper_date, out_qty, out_amt)
                VALUES (@voucher_no, @trans_no, @branch_no, @item_no, @oper_date, -@left, -@left * @price)
                SET @suspend_cnt = @suspend_cnt + 1
            END
            ELSE
            BEGIN
                SET @take = CASE WHEN @settle < @left THEN @settle ELSE @left END
                UPDATE t_im_batch
                SET out_qty = ISNULL(out_qty, 0) - @take, out_amt = ISNULL(out_amt, 0) - @take * @price,
                    sale_qty = ISNULL(sale_qty, 0) - @take, sale_amt = ISNULL(sale_amt, 0) - @take * @price,
                    dx_qty = ISNULL(dx_qty, 0) - CASE WHEN sale_way = 'B' THEN @take ELSE 0 END
                WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                UPDATE t_im_batch
                SET settle_qty = ISNULL(in_qty, 0) - ISNULL(out_qty, 0) - ISNULL(ro_qty, 0)
                WHERE batch_no = @batch_no AND branch_no = @batch_branch AND item_no = @item_no
                INSERT INTO t_im_batch_out (batch_no, in_trans_no, in_branch_no, supcust_no, sale_way, voucher_no, trans_no,
                    item_no, oper_date, out_qty, out_amt, dx_qty, al_qty, paid_flag)
                VALUES (@batch_no, @batch_trans, @batch_branch, @batch_sup, @batch_way, @voucher_no, @trans_no,
                    @item_no, @oper_date, -@take, -@take * @price, CASE WHEN @batch_way = 'B' THEN -@take ELSE 0 END, 0, '0')
                SET @out_cnt = @out_cnt + 1
                IF @left > @take
                BEGIN
                    INSERT INTO t_im_batch_suspend (voucher_no, trans_no, branch_no, item_no, oper_date, out_qty, out_amt)
                    VALUES (@voucher_no, @trans_no, @branch_no, @item_no, @oper_date, -(@left - @take), -(@left - @take) * @price)
                    SET @suspend_cnt = @suspend_cnt + 1
                END
            END
        END

        UPDATE t_im_flow SET batch_flag = '1' WHERE flow_id = @flow_id
        SET @deal_cnt = @deal_cnt + 1
        SET @max_flow_id = @flow_id
    END

    IF @max_flow_id > 0 AND NOT EXISTS (SELECT 1 FROM t_sys_batch_breakpoint WHERE flow_id = @max_flow_id)
        INSERT INTO t_sys_batch_breakpoint (flow_id, oper_date, status) VALUES (@max_flow_id, GETDATE(), '0')

    SELECT @deal_cnt AS deal_cnt, @out_cnt AS out_cnt, @suspend_cnt AS suspend_cnt, @max_flow_id AS max_flow_id
END
GO
