-- Procedures the member (Vip) jobs call.

-- The next number of a sheet type at a branch: the counter t_sys_sheetno_flow.sheet_value of
-- (sheet_id, branch_no) goes up by one (a new counter starts at 1), and @v_no is the sheet type,
-- the branch and the counter in eight digits, e.g. CF0000 + 00000001.
CREATE PROCEDURE dbo.pr_get_sheetno
    @sheet_id varchar(10),
    @branch_no varchar(40),
    @v_no varchar(20) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @value int;
    UPDATE t_sys_sheetno_flow SET sheet_value = ISNULL(sheet_value, 0) + 1
    WHERE sheet_id = @sheet_id AND branch_no = @branch_no;
    IF @@ROWCOUNT = 0
        INSERT INTO t_sys_sheetno_flow (sheet_id, branch_no, sheet_value) VALUES (@sheet_id, @branch_no, 1);
    SELECT @value = sheet_value FROM t_sys_sheetno_flow WHERE sheet_id = @sheet_id AND branch_no = @branch_no;
    SET @v_no = @sheet_id + @branch_no + RIGHT('00000000' + CAST(@value AS varchar(10)), 8);
END
GO
