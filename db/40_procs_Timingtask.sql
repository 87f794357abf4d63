-- Procedures of the timed jobs (src/Timingtask).

-- The next gift certificate number of a coupon type, for a certificate the baby-stage marketing job
-- (BabyMarktingJob.GetGiftNo) hands out at @branch_no: the coupon code followed by a six-digit serial, one
-- above the highest serial of that code so far ("卡券号码格式: cert_code + 号码").
CREATE PROCEDURE [dbo].[pr_vip_get_gift_no]
    @branch_no varchar(40),
    @cert_code varchar(40),
    @newGiftNo varchar(40) OUTPUT
AS
BEGIN
    DECLARE @last varchar(40)
    SELECT @last = MAX(giftcert_no) FROM t_rm_gift_certificate
     WHERE LEFT(giftcert_no, LEN(@cert_code)) = @cert_code AND LEN(giftcert_no) = LEN(@cert_code) + 6
    SET @newGiftNo = @cert_code + RIGHT('000000' + CONVERT(varchar(10), ISNULL(CONVERT(int, RIGHT(@last, 6)), 0) + 1), 6)
END
GO
