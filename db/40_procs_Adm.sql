-- Stored procedures the login runs (src/Adm/LogInAppService_Back.cs): putting approved price changes into
-- force and paying out due stored-value rebates.

-- Puts approved price-change sheets (PX) into force: for each branch of the sheet's branch list (branch
-- numbers separated by '|'; the sheet's branch when the list is empty) and each line, the branch price
-- row takes every new price the line gives (a missing row is added), and the sheet is marked in force
-- (valid_flag '1'). Sheets already in force, or whose valid date is still to come, are left alone.
CREATE PROCEDURE [dbo].[pr_pc_price_flow_effect]
AS
BEGIN
    SELECT m.sheet_no, s.col AS branch_no
    INTO #px_branch
    FROM t_pc_price_flow_master m
    CROSS APPLY dbo.split(CASE WHEN ISNULL(m.branch_list, '') = '' THEN m.branch_no ELSE m.branch_list END, '|') s
    WHERE m.trans_no = 'PX' AND m.approve_flag = '1' AND ISNULL(m.valid_flag, '0') <> '1'
        AND (m.valid_date IS NULL OR m.valid_date <= GETDATE())

    INSERT INTO t_pc_branch_price (branch_no, item_no, price, sale_price, vip_price, base_price, scheme_price, sale_flag)
    SELECT DISTINCT b.branch_no, d.item_no, i.price, i.sale_price, i.vip_price, i.base_price, i.scheme_price, '0'
    FROM #px_branch b
    INNER JOIN t_pc_price_flow_detail d ON d.sheet_no = b.sheet_no
    INNER JOIN t_bd_item_info i ON i.item_no = d.item_no
    WHERE NOT EXISTS (SELECT 1 FROM t_pc_branch_price p WHERE p.branch_no = b.branch_no AND p.item_no = d.item_no)

    UPDATE p SET
        p.price = ISNULL(d.new_price, p.price),
        p.sale_price = ISNULL(d.new_price1, p.sale_price),
        p.vip_price = ISNULL(d.new_price2, p.vip_price),
        p.base_price = ISNULL(d.new_price3, p.base_price),
        p.scheme_price = ISNULL(d.new_price4, p.scheme_price),
        p.vip_price2 = ISNULL(d.new_vip2, p.vip_price2),
        p.vip_price3 = ISNULL(d.new_vip3, p.vip_price3),
        p.vip_price4 = ISNULL(d.new_vip4, p.vip_price4),
        p.vip_price5 = ISNULL(d.new_vip5, p.vip_price5),
        p.base_price1 = ISNULL(d.new_base1, p.base_price1),
        p.base_price2 = ISNULL(d.new_base2, p.base_price2),
        p.base_price3 = ISNULL(d.new_base3, p.base_price3),
        p.base_price4 = ISNULL(d.new_base4, p.base_price4),
        p.base_price5 = ISNULL(d.new_base5, p.base_price5),
        p.base_price6 = ISNULL(d.new_base6, p.base_price6),
        p.base_price7 = ISNULL(d.new_base7, p.base_price7),
        p.base_price8 = ISNULL(d.new_base8, p.base_price8)
    FROM t_pc_branch_price p
    INNER JOIN #px_branch b ON b.branch_no = p.branch_no
    INNER JOIN t_pc_price_flow_detail d ON d.sheet_no = b.sheet_no AND d.item_no = p.item_no

    UPDATE t_pc_price_flow_master SET valid_flag = '1'
    WHERE sheet_no IN (SELECT sheet_no FROM #px_branch)

    DROP TABLE #px_branch
END
GO

-- Pays out stored-value rebates that have fallen due: the rebate rows of type @rebate_type (A stored
-- value, L tax-controlled stored value, C order) not yet sent, not reversed, with a send date up to today
-- (with @oper_type '1' only those of the cards listed in @card_rebatecnt_list, comma-separated) are added
-- to their card's deposit and marked sent by @oper_id.
CREATE PROCEDURE [dbo].[pr_vip_save_rebate_cert] @oper_type char(1), @card_rebatecnt_list varchar(max), @oper_id varchar(40),
    @login_branch_no varchar(40), @rebate_type char(1)
AS
BEGIN
    SELECT r.flow_no, r.card_id, ISNULL(r.send_amt, 0) AS send_amt
    INTO #due_rebate
    FROM t_rm_vip_rebate r
    WHERE r.send_flag = '0' AND ISNULL(r.inverse_flag, '0') = '0' AND r.oper_type = @rebate_type
        AND CONVERT(varchar(10), r.send_date, 121) <= CONVERT(varchar(10), GETDATE(), 121)
        AND (@oper_type <> '1' OR r.card_id IN (SELECT col FROM dbo.split(@card_rebatecnt_list, ',')))

    UPDATE v SET v.deposit_amt = ISNULL(v.deposit_amt, 0) + r.amt
    FROM t_rm_vip_info v
    INNER JOIN (SELECT card_id, SUM(send_amt) AS amt FROM #due_rebate GROUP BY card_id) r ON r.card_id = v.card_id

    UPDATE t_rm_vip_rebate SET send_flag = '1', oper_id = @oper_id, oper_date = GETDATE()
    WHERE flow_no IN (SELECT flow_no FROM #due_rebate)

    DROP TABLE #due_rebate
END
GO
