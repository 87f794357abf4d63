-- Stored procedures of the base-data jobs (src/Bas): the TV display items, the price-change sheet lines
-- (PX, table type pc_price_flow_detail) and the approval of self-purchase applications.

-- The items of a TV display group with their name, picture, unit and sale price at the branch (the
-- branch price, else the item's), and the member price the setting vip_price_show names (vip_price,
-- vip_price2 ... vip_price5; vip_price when the setting is missing), returned in vip_priceid/vip_price.
CREATE PROCEDURE [dbo].[pr_tv_item] @branch_no varchar(40), @group_id numeric(18,0)
AS
BEGIN
    DECLARE @vip_priceid varchar(40)
    SELECT TOP 1 @vip_priceid = sys_var_value FROM t_sys_system WHERE sys_var_id = 'vip_price_show'
    IF ISNULL(@vip_priceid, '') = ''
        SET @vip_priceid = 'vip_price'
    SELECT t.group_id, t.item_no, i.item_name, i.item_picture, i.unit_no,
        ISNULL(p.sale_price, i.sale_price) AS sale_price,
        @vip_priceid AS vip_priceid,
        ISNULL(CASE @vip_priceid
            WHEN 'vip_price2' THEN ISNULL(p.vip_price2, i.vip_price2)
            WHEN 'vip_price3' THEN ISNULL(p.vip_price3, i.vip_price3)
            WHEN 'vip_price4' THEN ISNULL(p.vip_price4, i.vip_price4)
            WHEN 'vip_price5' THEN ISNULL(p.vip_price5, i.vip_price5)
            ELSE ISNULL(p.vip_price, i.vip_price) END, 0) AS vip_price
    FROM t_bd_tv_show_item t
    INNER JOIN t_bd_item_info i ON i.item_no = t.item_no
    LEFT JOIN t_pc_branch_price p ON p.item_no = t.item_no AND p.branch_no = @branch_no
    WHERE t.group_id = @group_id
    ORDER BY t.item_no
END
GO

-- Writes the lines of a price-change sheet handed in as a table.
CREATE PROCEDURE [dbo].[pr_insert_pc_price_flow_detail] @detail [dbo].[pc_price_flow_detail] READONLY
AS
BEGIN
    INSERT INTO t_pc_price_flow_detail (sheet_no, item_no, price_type, start_date, end_date, begin_time, end_time, week,
        old_price, new_price, discount, buy_qty, limited_qty, stock_qty, dec_rate, memo,
        old_price1, new_price1, old_price2, new_price2, old_price3, new_price3, old_price4, new_price4,
        old_price5, new_price5, old_price6, new_price6,
        old_vip1, new_vip1, old_vip2, new_vip2, old_vip3, new_vip3, old_vip4, new_vip4, old_vip5, new_vip5, group_no,
        old_base1, new_base1, old_base2, new_base2, old_base3, new_base3, old_base4, new_base4,
        old_base5, new_base5, old_base6, new_base6, old_base7, new_base7, old_base8, new_base8,
        row_id, real_qty, sub_amt, old_lyrate, new_lyrate)
    SELECT sheet_no, item_no, price_type, start_date, end_date, begin_time, end_time, week,
        old_price, new_price, discount, buy_qty, limited_qty, stock_qty, dec_rate, memo,
        old_price1, new_price1, old_price2, new_price2, old_price3, new_price3, old_price4, new_price4,
        old_price5, new_price5, old_price6, new_price6,
        old_vip1, new_vip1, old_vip2, new_vip2, old_vip3, new_vip3, old_vip4, new_vip4, old_vip5, new_vip5, group_no,
        old_base1, new_base1, old_base2, new_base2, old_base3, new_base3, old_base4, new_base4,
        old_base5, new_base5, old_base6, new_base6, old_base7, new_base7, old_base8, new_base8,
        row_id, real_qty, sub_amt, old_lyrate, new_lyrate
    FROM @detail
END
GO

-- Approves a self-purchase application: the branch's items of the application get the application's
-- supplier and the line's supply rate in the branch prices of the branch and its sub-branches, and the
-- application is marked approved by @oper_id.
CREATE PROCEDURE [dbo].[pr_Approve_SelfpurchaseItem] @sp_no varchar(40), @oper_id varchar(40)
AS
BEGIN
    DECLARE @branch_no varchar(40), @supcust_no varchar(40)
    SELECT @branch_no = branch_no, @supcust_no = supcust_no FROM t_bd_selfpurchase_master WHERE sp_no = @sp_no
    UPDATE p SET p.supcust_no = @supcust_no, p.sup_rate = d.sup_rate
    FROM t_pc_branch_price p
    INNER JOIN t_bd_selfpurchase_detail d ON d.item_no = p.item_no AND d.sp_no = @sp_no
    WHERE LEFT(p.branch_no, 4) = LEFT(@branch_no, 4)
    UPDATE t_bd_selfpurchase_master SET approve_flag = '1', confirm_id = @oper_id, confirm_date = GETDATE()
    WHERE sp_no = @sp_no
END
GO
