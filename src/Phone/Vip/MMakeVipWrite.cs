/*
 * Lists member gift certificates for a phone report and redeems a single certificate. The report
 * service builds a SELECT over certificates, member info and certificate base info, adds an
 * optional exact certificate-number filter, and sorts by certificate number descending. The
 * filter's SQL placeholder and its parameter are added under the same test. GiftWrite looks up a
 * certificate and checks its type, status and end date. It then stamps the redemption operator,
 * branch and time, and either deducts a quantity and writes a detail row or marks the whole
 * certificate used, saving once. Report rows are shaped by MMakeVipWriteDTO, whose properties
 * match the SELECT aliases.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// Supplies the SQL text, parameters and default sort to the base report service, and adds
    /// GiftWrite for redeeming one certificate.
    /// </summary>
    public class MMakeVipWriteAppservice : BasePhoneReportAppService<MMakeVipWriteDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT isnull(vip.vip_name,'') as vip_name,isnull(vip.card_no,'') as vip_no,gif.gift_type as gyft_type,giftcert_no,");
            sb.Append("CASE ISNULL(gif.gift_type,'') WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' end gyft_name,");
            sb.Append("gif.gift_money as gift_money, gif.controlflag, gif.putcount,gif.quantity,");
            sb.Append("case gif.status when '2' then '2' when '3' then '3' ");
            // For certificates not stored with status 2 or 3, dates are compared as yyyy-mm-dd
            // strings from style 121, so time of day is ignored. Today inside the range, or before
            // the begin date, both give '1'; a passed end date gives '2'.
            sb.Append("else (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),gif.begin_date,121) ");
            sb.Append("and convert(varchar(10),gif.end_date,121)) then '1'  ");
            sb.Append("when (convert(varchar(10),getdate(),121)<convert(varchar(10),gif.begin_date,121)) then '1' ");
            sb.Append("else '2' end ) end as [status],");
            sb.Append("CASE  gif.status WHEN '2' THEN '已终止' WHEN '3' THEN '已用' ");
            sb.Append("else  (case when (convert(varchar(10),getdate(),121) between  ");
            sb.Append(" convert(varchar(10),gif.begin_date,121) and convert(varchar(10),gif.end_date,121)) then '可用'  ");
            sb.Append("when (convert(varchar(10),getdate(),121)<convert(varchar(10),gif.begin_date,121)) then '可用' ");
            sb.Append("else '已终止' end ) end as state_name ,base.limit_sendbranch,");
            // When sending is branch-limited, FOR XML PATH('') joins every linked branch number
            // with a trailing comma, so branches A and B give "A,B,"; otherwise the column is an
            // empty string.
            sb.Append("case base.limit_sendbranch when '1' then (select branch_no+',' from t_rm_giftcert_sendbranch s where s.cert_code=gif.cert_code FOR   XML PATH('')) else '' end branchs ");
            sb.Append(" FROM t_rm_gift_certificate gif with(nolock) left join t_rm_vip_info vip with(nolock) ");
            // The trailing "where 1=1" lets the optional filter below be appended as a plain AND
            // clause.
            sb.Append("on gif.card_id=vip.card_id  inner join t_rm_giftcert_baseinfo base on gif.cert_code=base.cert_code where 1=1 ");
            // This test must stay identical to the one in GetParams, because the @query
            // placeholder is added only here and its value only there.
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                sb.Append(" AND gif.giftcert_no=@query");
            }
            return sb.ToString();
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var parameters = new List<SqlParameter>();
            // Same trimmed, non-empty check as GetSqlString, so the parameter exists exactly when
            // the query text references it.
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))//礼券编号
                parameters.Add(new SqlParameter("@query", conditions["query"].ToObject<string>().Trim()));
            return parameters;
        }
        protected override string GetDefaultSort()
        {
            return " giftcert_no desc";
        }
        /// <summary>
        /// Returns false with a reason in messing when redemption is refused, and true with messing
        /// empty once the certificate has been saved.
        /// </summary>
        public bool GiftWrite(Dictionary<string, JToken> conditions, out String messing)
        {
            string memo;
            int use_count;
            messing = "";
            string giftcert_no = conditions["giftcert_no"].ToString();
            memo = conditions["memo"].ToString();
            // Takes the first certificate whose number matches exactly; a missing one is refused
            // below.
            var giftEntity = Repository.t_rm_gift_certificate.Where(gif=> gif.giftcert_no.Equals(giftcert_no)).FirstOrDefault();//礼券实体赋值
            if (null == giftEntity)
            {
                messing = "该礼券不存在"; return false;
            }
            // Only type "0" certificates can be redeemed, and the later check requires status "1"
            // and an end date not before today.
            if (giftEntity.gift_type.Trim() != "0")
            {
                messing = "该礼券类型不可核销"; return false;
            }
            if (giftEntity.status.Trim() != "1" || giftEntity.end_date < DateTime.Today)
            {
                messing = "该礼券状态不可核销"; return false;

            }//判断状态
            string operId = conditions["oper_id"].ToString();//录入人
            string branchNo = conditions["branch_no"].ToString();//营业厅（配送门店）
            DateTime fDate = DateTime.Now;//发生时间
            // These stamps only change the loaded entity; they reach the database through the Save
            // calls below, and a later refusal returns without saving.
            giftEntity.pay_date = fDate; //发生时间
            giftEntity.pay_oper = operId; //操作人
            giftEntity.pay_branch = branchNo; //营业厅（配送门店）
            giftEntity.memo = memo;
            // Controlflag "2" marks a certificate with a countable remaining quantity; any other
            // value redeems the whole certificate at once.
            if (giftEntity.controlflag == "2")
            {
                // A null quantity skips this check and the upper-bound check below, so any
                // positive use_count is then accepted.
                if (giftEntity.quantity <= 0 && giftEntity.quantity != null)
                {
                    messing = "该数量券已核销，不能重复核销"; return false;
                }
                // A non-numeric use_count makes int.Parse throw instead of returning a message.
                use_count = int.Parse(conditions["use_count"].ToString());
                if (use_count <= 0)
                {
                    messing = "礼券核销失败，核销数量必须大于0"; return false;
                }
                if (use_count > giftEntity.quantity && giftEntity.quantity != null)
                {
                    messing = string.Format("礼券核销失败，超过剩余数量 {0}", giftEntity.quantity); return false;
                }
                var cdEntity = Repository.t_rm_certificate_detail.Create();//明细记录
                cdEntity.giftcert_no = giftcert_no;
                cdEntity.flow_no = "";
                cdEntity.oper_id = giftEntity.oper_id; //录入人使用领券员工单位信息
                // The second assignment wins, so the detail row records the redeeming operator.
                cdEntity.oper_id = operId; //录入人
                cdEntity.operdate = fDate;//发生时间
                cdEntity.faceamt = giftEntity.gift_money; //票面金额
                cdEntity.count = use_count;//消费笔数
                cdEntity.card_id = "";
                cdEntity.memo = "券核销";
                // The detail row keeps the quantity remaining before this redemption, because the
                // decrement comes later.
                cdEntity.quantity = giftEntity.quantity;
                cdEntity.branchno = branchNo; //营业厅（配送门店）
                // Consumed amount is face value times count: face value 10 and use_count 3 give
                // 30.
                cdEntity.gift_money = giftEntity.gift_money * use_count; //消费金额
                // Using up the remainder marks the certificate used: with 3 remaining, use_count 3
                // gives status "3" and quantity 0, while use_count 2 keeps status "1" and leaves
                // quantity 1.
                if (use_count == giftEntity.quantity && giftEntity.quantity != null)
                {
                    messing = "";
                    // 设置为已用
                    giftEntity.status = "3";
                }
                int str = use_count;
                giftEntity.quantity = giftEntity.quantity - str;
                // The new detail row and the certificate update are committed together by a single
                // Save.
                Repository.t_rm_certificate_detail.Add(cdEntity);
                Repository.Update(giftEntity);
                Repository.Save();
            }
            else
            {
                // 设置为已用
                giftEntity.status = "3";

                // Without quantity tracking no detail row is written; only the used status and the
                // redemption stamps are saved.
                Repository.Update(giftEntity);
                Repository.Save();
            }
            return true;
        }
    }
    /// <summary>
    /// Row shape for the report query; each property name matches a column alias in GetSqlString,
    /// including the gyft_type and gyft_name spellings.
    /// </summary>
    public class MMakeVipWriteDTO : BasePhoneReportDTO
    {

        /// <summary>
        /// 会员名 
        /// </summary>
        public string vip_name { set; get; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vip_no { set; get; }
        /// <summary>
        /// 礼券类型(0代金券 1领用券 其他折扣券)
        /// </summary>
        public string gyft_type { set; get; }
        /// <summary>
        /// 礼券类型名称(代金券 领用券 折扣券)
        /// </summary>
        public string gyft_name { set; get; }
        /// <summary>
        /// 面值
        /// </summary>
        public decimal gift_money { set; get; }
        /// <summary>
        /// 状态（0原始 1可用 2终止 3使用4已兑换 5已退货）
        /// </summary>
        public string status { set; get; }
        /// <summary>
        /// 状态
        /// </summary>
        public string state_name { set; get; }

        /// <summary>
        /// 礼券编号
        /// </summary>
        public string giftcert_no { set; get; }
        /// <summary>
        ///送礼券门店
        /// </summary>
        public String branchs { set; get; }
        /// <summary>
        ///限制配送门店： 0不限制 1限制
        /// </summary>
        public String limit_sendbranch { set; get; }
        /// <summary>
        ///领取限额
        /// </summary>
        public String controlflag { set; get; }
        /// <summary>
        ///领取次数
        /// </summary>
        public int? putcount { set; get; }
        /// <summary>
        ///数量
        /// </summary>
        public int? quantity { set; get; }
    }
}
