-- Procedures of the member marketing that the timed jobs (src/Timingtask) call.

-- A stored-value balance as t_rm_vip_info.residual_amt keeps it (the form LockOper of the code reads and
-- writes): the amount's text with its characters in reverse order, two upper-case hex digits a character.
-- An empty balance is 0.
CREATE FUNCTION [dbo].[fn_vip_amount_decode](@encoded nvarchar(100))
RETURNS numeric(16,4)
AS
BEGIN
    DECLARE @hex varchar(16), @s varchar(100), @text varchar(50), @i int
    SET @hex = '0123456789ABCDEF'
    SET @s = UPPER(LTRIM(RTRIM(ISNULL(@encoded, ''))))
    SET @text = ''
    SET @i = 1
    WHILE @i < LEN(@s)
    BEGIN
        SET @text = CHAR((CHARINDEX(SUBSTRING(@s, @i, 1), @hex) - 1) * 16 + CHARINDEX(SUBSTRING(@s, @i + 1, 1), @hex) - 1) + @text
        SET @i = @i + 2
    END
    RETURN CASE WHEN @text = '' THEN 0 ELSE CAST(@text AS numeric(16,4)) END
END
GO

CREATE FUNCTION [dbo].[fn_vip_amount_encode](@amount numeric(16,4))
RETURNS nvarchar(100)
AS
BEGIN
    DECLARE @hex varchar(16), @text varchar(50), @out varchar(100), @i int, @c int
    SET @hex = '0123456789ABCDEF'
    SET @text = CAST(ISNULL(@amount, 0) AS varchar(50))
    SET @out = ''
    SET @i = LEN(@text)
    WHILE @i > 0
    BEGIN
        SET @c = ASCII(SUBSTRING(@text, @i, 1))
        SET @out = @out + SUBSTRING(@hex, @c / 16 + 1, 1) + SUBSTRING(@hex, @c % 16 + 1, 1)
        SET @i = @i - 1
    END
    RETURN @out
END
GO

-- The history of the member repurchase plans (会员复购营销, VipRepurchaseMarketingJob once the value-added
-- function is on and vip_proc_his_data is '1'): the sales already made under the running approved plans
-- (t_vip_repurchase_plan_master approve_flag '1', begun) are gone through, and each member of the plan's card
-- type (vip_type; empty for all) with an active card whose receipts (flow_no, sell_way 'A') between the plan's
-- begin_date and end_date at its stores (branch_list, store numbers separated by '|' that a store's number
-- starts with; empty for all) reach purchase_num gets the plan's rewards once, under a number 'RF' of its own:
-- the points send_acc (chk_acc '1'; acc_num, a 积分 ledger row), the stored value send_amt (chk_amt not 0; the
-- balance and a 储值 ledger row), the coupons of t_vip_repurchase_plan_cert (chk_cert '1'; send_num each, one
-- when not set) and the count services of t_vip_repurchase_plan_jc (chk_jc '1'; t_rm_vip_stored rows with the
-- service's count and days). The member is written to t_vip_repurchase_plan_flow with the receipt that made the
-- number, so running it again gives nothing twice.
CREATE PROCEDURE [dbo].[pr_vip_repurchase_plan_flow_proc]
AS
BEGIN
    SET NOCOUNT ON
    DECLARE @now datetime, @today datetime, @plan_no varchar(40), @list nvarchar(max), @card_id varchar(40),
            @flow_no varchar(40), @branch_no varchar(40), @sale_date datetime, @send_no varchar(20),
            @oper varchar(40), @chk_acc varchar(10), @chk_amt numeric(16,4), @chk_cert varchar(10), @chk_jc varchar(10),
            @acc numeric(16,4), @amt numeric(16,4), @balance numeric(16,4), @cert_code varchar(40), @num int,
            @gift_no varchar(40)
    SET @now = GETDATE()
    SET @today = CONVERT(datetime, CONVERT(varchar(10), @now, 120))

    SELECT plan_no, begin_date, end_date, vip_type, branch_list, CAST(purchase_num AS int) AS purchase_num
    INTO #plan
    FROM t_vip_repurchase_plan_master
    WHERE approve_flag = '1' AND begin_date <= @now AND ISNULL(purchase_num, 0) >= 1

    CREATE TABLE #plan_branch (plan_no varchar(40), branch_no varchar(40))
    DECLARE cur_plan CURSOR LOCAL FAST_FORWARD FOR
        SELECT plan_no, branch_list FROM #plan WHERE ISNULL(branch_list, '') <> ''
    OPEN cur_plan
    FETCH NEXT FROM cur_plan INTO @plan_no, @list
    WHILE @@FETCH_STATUS = 0
    BEGIN
        INSERT INTO #plan_branch (plan_no, branch_no)
        SELECT @plan_no, LTRIM(RTRIM(col)) FROM dbo.fn_split_STR(@list, '|') WHERE LTRIM(RTRIM(col)) <> ''
        FETCH NEXT FROM cur_plan INTO @plan_no, @list
    END
    CLOSE cur_plan
    DEALLOCATE cur_plan

    -- The receipts of the members not rewarded yet, numbered in the order they were made.
    SELECT b.plan_no, b.card_id, b.flow_no, b.branch_no, b.oper_date,
           ROW_NUMBER() OVER (PARTITION BY b.plan_no, b.card_id ORDER BY b.oper_date, b.flow_no) AS seq
    INTO #buy
    FROM (SELECT p.plan_no, s.card_id, s.flow_no, MIN(s.branch_no) AS branch_no, MIN(s.oper_date) AS oper_date
          FROM #plan p
               INNER JOIN t_rm_saleflow s ON s.oper_date >= p.begin_date AND s.oper_date <= p.end_date
               INNER JOIN t_rm_vip_info v ON v.card_id = s.card_id
          WHERE ISNULL(s.sell_way, 'A') = 'A' AND ISNULL(v.card_status, '0') = '0'
            AND (ISNULL(p.vip_type, '') = '' OR v.card_type = p.vip_type)
            AND (ISNULL(p.branch_list, '') = ''
                 OR EXISTS (SELECT 1 FROM #plan_branch pb WHERE pb.plan_no = p.plan_no AND s.branch_no LIKE pb.branch_no + '%'))
            AND NOT EXISTS (SELECT 1 FROM t_vip_repurchase_plan_flow f WHERE f.plan_no = p.plan_no AND f.card_id = s.card_id)
          GROUP BY p.plan_no, s.card_id, s.flow_no) b

    SELECT b.plan_no, b.card_id, b.flow_no, b.branch_no, b.oper_date
    INTO #due
    FROM #buy b INNER JOIN #plan p ON p.plan_no = b.plan_no
    WHERE b.seq = p.purchase_num

    DECLARE cur_due CURSOR LOCAL FAST_FORWARD FOR
        SELECT d.plan_no, d.card_id, d.flow_no, d.branch_no, d.oper_date, m.confirm_man,
               ISNULL(m.chk_acc, '0'), ISNULL(m.chk_amt, 0), ISNULL(m.chk_cert, '0'), ISNULL(m.chk_jc, '0'),
               CASE WHEN ISNUMERIC(m.send_acc) = 1 THEN CAST(m.send_acc AS numeric(16,4)) ELSE 0 END, ISNULL(m.send_amt, 0)
        FROM #due d INNER JOIN t_vip_repurchase_plan_master m ON m.plan_no = d.plan_no
        ORDER BY d.plan_no, d.oper_date, d.card_id
    OPEN cur_due
    FETCH NEXT FROM cur_due INTO @plan_no, @card_id, @flow_no, @branch_no, @sale_date, @oper,
                                 @chk_acc, @chk_amt, @chk_cert, @chk_jc, @acc, @amt
    WHILE @@FETCH_STATUS = 0
    BEGIN
        EXEC dbo.pr_get_sheetno 'RF', '0000', @send_no OUTPUT

        INSERT INTO t_vip_repurchase_plan_flow (plan_no, card_id, branch_no, flow_no, oper_date, send_no, send_date)
        VALUES (@plan_no, @card_id, @branch_no, @flow_no, @sale_date, @send_no, @now)

        IF @chk_acc = '1' AND @acc <> 0
        BEGIN
            UPDATE t_rm_vip_info
            SET acc_num = ISNULL(acc_num, 0) + @acc,
                now_acc_num = ISNULL(acc_num, 0) + @acc - ISNULL(dec_num, 0)
            WHERE card_id = @card_id
            INSERT INTO t_rm_vip_acclist (card_id, card_no, card_type, card_status, branch_no, db_flag, acc_num, remain_acc,
                                          oper_des, oper_type, oper_id, ope_date, oper_date, flow_no, memo)
            SELECT card_id, card_no, card_type, card_status, @branch_no, '1', @acc,
                   CAST(ISNULL(acc_num, 0) - ISNULL(dec_num, 0) AS varchar(40)),
                   N'会员复购营销赠送积分', '2', @oper, @now, @now, @send_no, @plan_no
            FROM t_rm_vip_info WHERE card_id = @card_id
        END

        IF @chk_amt <> 0 AND @amt <> 0
        BEGIN
            SELECT @balance = dbo.fn_vip_amount_decode(residual_amt) + @amt FROM t_rm_vip_info WHERE card_id = @card_id
            UPDATE t_rm_vip_info SET residual_amt = dbo.fn_vip_amount_encode(@balance) WHERE card_id = @card_id
            INSERT INTO t_rm_vip_savelist (flow_no, card_id, card_no, card_type, branch_no, db_flag, consum_amt, send_amt,
                                           real_amt, remain_amt, oper_des, oper_type, oper_id, ope_date, oper_date, memo,
                                           sale_qty, com_flag, pay_num)
            SELECT @send_no, card_id, card_no, card_type, @branch_no, 1, @amt, @amt, 0, @balance,
                   N'会员复购营销赠送储值', '4', @oper, @now, @now, @plan_no, 0, '0', 0
            FROM t_rm_vip_info WHERE card_id = @card_id
        END

        IF @chk_cert = '1'
        BEGIN
            DECLARE cur_cert CURSOR LOCAL FAST_FORWARD FOR
                SELECT c.cert_code, CASE WHEN ISNULL(c.send_num, 0) < 1 THEN 1 ELSE CAST(c.send_num AS int) END
                FROM t_vip_repurchase_plan_cert c INNER JOIN t_rm_giftcert_baseinfo g ON g.cert_code = c.cert_code
                WHERE c.plan_no = @plan_no
            OPEN cur_cert
            FETCH NEXT FROM cur_cert INTO @cert_code, @num
            WHILE @@FETCH_STATUS = 0
            BEGIN
                WHILE @num > 0
                BEGIN
                    EXEC dbo.pr_vip_get_gift_no '0000', @cert_code, @gift_no OUTPUT
                    INSERT INTO t_rm_gift_certificate (giftcert_no, cert_code, plan_no, card_id, gift_type, gift_money,
                                                       begin_date, end_date, status, controlflag, send_branch, send_flowno,
                                                       oper_id, oper_date, memo)
                    SELECT @gift_no, g.cert_code, @plan_no, @card_id, g.cert_type, g.cert_amt,
                           ISNULL(g.begin_date, @today), g.end_date, '1', '1', @branch_no, @flow_no,
                           @oper, @now, N'会员复购营销'
                    FROM t_rm_giftcert_baseinfo g WHERE g.cert_code = @cert_code
                    SET @num = @num - 1
                END
                FETCH NEXT FROM cur_cert INTO @cert_code, @num
            END
            CLOSE cur_cert
            DEALLOCATE cur_cert
        END

        IF @chk_jc = '1'
            INSERT INTO t_rm_vip_stored (sheet_no, card_id, cust_no, cust_name, tel_no, branch_no, server_no, server_type_code,
                                         tot_num, ret_num, send_num, tot_money, real_money, valid_date, approve_flag,
                                         approve_date, oper_id, oper_date, memo)
            SELECT @send_no, v.card_id, v.card_no, v.vip_name, v.mobile, ISNULL(NULLIF(j.branch_no, ''), i.branch_no),
                   i.server_no, i.server_id, ISNULL(i.consum_count, 0), ISNULL(i.consum_count, 0), ISNULL(i.consum_count, 0),
                   0, 0, DATEADD(day, ISNULL(i.valid_days, 0), @today), '1', @now, @oper, @now, N'会员复购营销赠送'
            FROM t_vip_repurchase_plan_jc j
                 INNER JOIN t_rm_vip_storedinfo i ON i.server_no = j.jc_plan_no
                 INNER JOIN t_rm_vip_info v ON v.card_id = @card_id
            WHERE j.plan_no = @plan_no AND ISNULL(i.stop_flag, '0') <> '1'

        FETCH NEXT FROM cur_due INTO @plan_no, @card_id, @flow_no, @branch_no, @sale_date, @oper,
                                     @chk_acc, @chk_amt, @chk_cert, @chk_jc, @acc, @amt
    END
    CLOSE cur_due
    DEALLOCATE cur_due

    DROP TABLE #due
    DROP TABLE #buy
    DROP TABLE #plan_branch
    DROP TABLE #plan
END
GO
