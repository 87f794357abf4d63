/*
 * Builds one settings object for the automatic text-message feature by reading named keys from two
 * system tables, t_sys_system and mess_t_sys_system, and filling the matching DTO fields. Each key
 * is looked up on its own with Where plus FirstOrDefault, so lookups share no state except the
 * model being filled, and their order does not matter. Most mess_t_sys_system values are
 * slash-separated records such as flag/message or flag/number/message, where a flag part counts as
 * on only when it is exactly "1". A missing row is replaced by an in-memory default of empty
 * parts, so that row's fields come out false or empty. Most t_sys_system keys are copied raw, and
 * a missing row leaves that field untouched.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Common;
using System.Data;
using Gma.QrCodeNet.Encoding;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Gma.QrCodeNet.Encoding.Windows.Render;
using Gma.QrCodeNet;
using EVMETOR.ESHOP5.PublicComponent;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
                /// <summary>
        /// 查询自动短信配置
        /// </summary>
        /// <returns></returns>
        public AutoMessSettingDTO QueryAutoMessSetting()
        {
            // The model is filled field by field below. Fields read from t_sys_system (other than
            // WeixinVer) keep whatever the DTO gives them by default when their key row is
            // missing. Fields read from mess_t_sys_system always receive a value, taken from the
            // row or from a built-in default.
            AutoMessSettingDTO model= new AutoMessSettingDTO();

            // The first row the query returns for the key is used, so if a key occurs more than
            // once, which row wins is not fixed by this code. Here the raw value is copied, and a
            // missing row leaves send_type unassigned.
            var exp2 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("send_type"));

            var info2 = exp2.FirstOrDefault();
            if (info2 != null)
            {
                model.send_type = info2.sys_var_value;
            }

            // Read from t_sys_system like send_type and copied as a plain string, with no
            // conversion to a boolean.
            var exp3 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("onlySendWx"));

            var info3 = exp3.FirstOrDefault();
            if (info3 != null)
            {
                model.onlySendWx = info3.sys_var_value;
            }

            // From here on most keys come from mess_t_sys_system rather than t_sys_system. The
            // same key name in the other table is not consulted.
            var exp4 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("auto_time"));

            var info4 = exp4.FirstOrDefault();
            if (info4 != null)
            {
                model.auto_time = info4.sys_var_value;
            }

            // The stored value is a begin/end pair such as "08:30:00/22:00:00". The bare "/" is
            // treated like a missing row, because both of its halves would be empty and could not
            // be parsed as times.
            var exp6 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("saleSMS_sendTitem"));

            var info6 = exp6.FirstOrDefault();

            if (info6 != null&&info6.sys_var_value != "/")
            {
                // Both halves must be present and parseable by Convert.ToDateTime under the
                // current culture. They are then reduced to hours and minutes, so
                // "08:30:00/22:00:00" gives "08:30" and "22:00".
                model.saleSMS_sendbgTitem = System.Convert.ToDateTime(info6.sys_var_value.Split('/')[0]).ToString("HH:mm");
                model.saleSMS_sendedTitem = System.Convert.ToDateTime(info6.sys_var_value.Split('/')[1]).ToString("HH:mm");

            }
            else
            {
                // Both values come from the current clock. Moving back 24 hours or forward 100
                // years keeps the time of day, so at 14:05 both fields become "14:05".
                model.saleSMS_sendbgTitem = System.Convert.ToDateTime((DateTime.Now).AddHours(-24)).ToString("HH:mm");
                model.saleSMS_sendedTitem = System.Convert.ToDateTime((DateTime.Now).AddYears(100)).ToString("HH:mm");
            }

            // Start of the two-part pattern, stored as flag/value. With the "/" default, Split
            // gives two empty strings, so clearmsg_save becomes false and daymsg becomes "". A
            // stored value needs at least one slash, because part [1] is read without a length
            // check.
            var exp17 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("clearmsg_save"));

            var info17 = exp17.FirstOrDefault();
            if (info17 == null)
            {
                info17 = new mess_t_sys_system();
                info17.sys_var_value = "/";
            }
            // The comparison is exact and case-sensitive, so "1" gives true, and "0", "" or "true"
            // all give false.
            model.clearmsg_save=  info17.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.daymsg =  info17.sys_var_value.Split('/')[1];

            // Same flag/value layout and "/" default as clearmsg_save, filling the vip-birthday
            // checkbox and day fields.
            var exp18 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbirthday_save"));

            var info18 = exp18.FirstOrDefault();
            if (info18 == null)
            {
                info18 = new mess_t_sys_system();
                info18.sys_var_value = "/";
            }
            model.cbvipbirthday_save = info18.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.dayvipbirthday_save =  info18.sys_var_value.Split('/')[1];

            // Raw copy from t_sys_system. A missing key leaves mess_supplier unassigned.
            var exp28 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("mess_supplier"));

            var info28 = exp28.FirstOrDefault();

            if (info28 != null)
            {
                model.mess_supplier = info28.sys_var_value;
            }

            // The link_net_ref, link_net_id, link_net_pass and link_net_messname keys below all
            // follow the same rule: each is read from t_sys_system and copied unchanged only when
            // its row exists.
            var exp23 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_ref"));

            var info23 = exp23.FirstOrDefault();

            if (info23 != null)
            {
                model.link_net_ref = info23.sys_var_value;
            }
            var exp24 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_id"));

            var info24 = exp24.FirstOrDefault();

            if (info24 != null)
            {
                model.link_net_id = info24.sys_var_value;
            }

            var exp25 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_pass"));

            var info25 = exp25.FirstOrDefault();

            if (info25 != null)
            {
                model.link_net_pass = info25.sys_var_value;
            }

            var exp26 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_messname"));

            var info26 = exp26.FirstOrDefault();

            if (info26 != null) {

                model.link_net_messname = info26.sys_var_value;
            }

            // Start of the three-part pattern, stored as flag/number/message. "1/500/text" gives
            // ckVipPay true, txtVipPay "500" and VipPayMs "text". The "//" default yields three
            // empty parts. Only parts [0] to [2] are read, so a message must not itself contain
            // '/', or the text after that slash is not read.
            var exp58 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_auto"));

            var info58 = exp58.FirstOrDefault();
            if (info58 == null)
            {
                info58 = new mess_t_sys_system();
                info58.sys_var_value = "//";
            }
            model.ckVipPay =  info58.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtVipPay = info58.sys_var_value.Split('/')[1];
            model.VipPayMs =  info58.sys_var_value.Split('/')[2];


            // Two-part flag/message with the "/" default, filling ckStoredcm and StoredcmMs.
            var exp59 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("savecard_pay"));

            var info59 = exp59.FirstOrDefault();
            if (info59 == null)
            {
                info59 = new mess_t_sys_system();
                info59.sys_var_value = "/";
            }
            model.ckStoredcm = (info59.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.StoredcmMs = (info59.sys_var_value.Split('/')[1]);

            // Two-part flag/message for the vip_giv3 key, filling ckGiftExchange and
            // GiftExchangeMs.
            var exp61 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_giv3"));

            var info61 = exp61.FirstOrDefault();
            if (info61 == null)
            {
                info61 = new mess_t_sys_system();
                info61.sys_var_value = "/";
            }
            model.ckGiftExchange= (info61.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.GiftExchangeMs= (info61.sys_var_value.Split('/')[1]);

            // Three-part flag/number/message, laid out like consumer_auto.
            var exp63 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("consumer_jici"));

            var info63 = exp63.FirstOrDefault();
            if (info63 == null)
            {
                info63 = new mess_t_sys_system();
                info63.sys_var_value = "//";
            }
            model.ckGountConsumption =  info63.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtGountConsumption = info63.sys_var_value.Split('/')[1];
            model.GountConsumptionMs =  info63.sys_var_value.Split('/')[2];


            // The default is "//" (three empty parts), but only parts [0] and [1] are read here. A
            // stored value therefore needs just one slash, and any third part is ignored.
            var exp64 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("jc_save"));

            var info64 = exp64.FirstOrDefault();
            if (info64 == null)
            {
                info64 = new mess_t_sys_system();
                info64.sys_var_value = "//";
            }
            model.ckDeposit =  info64.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.DepositMs = info64.sys_var_value.Split('/')[1];


            // Same as jc_save: the default has three parts and only the flag and message parts are
            // read.
            var exp65 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("qh_save"));

            var info65 = exp65.FirstOrDefault();
            if (info65 == null)
            {
                info65 = new mess_t_sys_system();
                info65.sys_var_value = "//";
            }
            model.ckPickGoods= (info65.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.PickGoodsMs = (info65.sys_var_value.Split('/')[1]);

            // Same two-of-three reading as jc_save and qh_save, filling ckRenturnGoods and
            // RenturnGoodsMs.
            var exp66 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("th_save"));

            var info66 = exp66.FirstOrDefault();
            if (info66 == null)
            {
                info66 = new mess_t_sys_system();
                info66.sys_var_value = "//";
            }
            model.ckRenturnGoods =  info66.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.RenturnGoodsMs =  info66.sys_var_value.Split('/')[1];

            // The key is just "vip". It holds flag/number/message for the birthday settings, so
            // all three parts of the "//" default are needed.
            var exp67 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip"));

            var info67 = exp67.FirstOrDefault();
            if (info67 == null)
            {
                info67 = new mess_t_sys_system();
                info67.sys_var_value = "//";
            }
            model.ckBirthday= (info67.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.txtBirthday =  (info67.sys_var_value.Split('/')[1]);
            model.BirthdayMs =  (info67.sys_var_value.Split('/')[2]);

            // Three-part flag/number/message for the remaining-points notice.
            var exp68 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("remainderIntegral"));

            var info68 = exp68.FirstOrDefault();
            if (info68 == null)
            {
                info68 = new mess_t_sys_system();
                info68.sys_var_value = "//";
            }
            model.ckSurplusIntegral =  info68.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtSurplusIntegral =  info68.sys_var_value.Split('/')[1];
            model.SurplusIntegralMs =  info68.sys_var_value.Split('/')[2];


            // Three-part flag/number/message for the accumulated-points notice under key acc_num.
            var exp69 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("acc_num"));

            var info69 = exp69.FirstOrDefault();
            if (info69 == null)
            {
                info69 = new mess_t_sys_system();
                info69.sys_var_value = "//";
            }
            model.ckCumulativeIntegral =  info69.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtCumulativeIntegral =  info69.sys_var_value.Split('/')[1];
            model.CumulativeIntegralMs =  info69.sys_var_value.Split('/')[2];

            // Two-part flag/message for card_save, filling ckRecharge and RechargeMS.
            var exp70 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_save"));

            var info70 = exp70.FirstOrDefault();
            if (info70 == null)
            {
                info70 = new mess_t_sys_system();
                info70.sys_var_value = "/";
            }
            model.ckRecharge =  info70.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.RechargeMS =  info70.sys_var_value.Split('/')[1];


            // Three-part flag/number/message for voucher expiry under gift_overdate.
            var exp71 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_overdate"));

            var info71 = exp71.FirstOrDefault();
            if (info71 == null)
            {
                info71 = new mess_t_sys_system();
                info71.sys_var_value = "//";
            }
            model.ckVoucherDay =  info71.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtVoucherDay =  info71.sys_var_value.Split('/')[1];
            model.VoucherDayMs =  info71.sys_var_value.Split('/')[2];

            // Two-part flag/message for vip_new. The gift_grant lookup right after it uses the
            // same layout.
            var exp72 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_new"));

            var info72 = exp72.FirstOrDefault();
            if (info72 == null)
            {
                info72 = new mess_t_sys_system();
                info72.sys_var_value = "/";
            }
            model.ckNewEstablish =  info72.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.NewEstablishMs =  info72.sys_var_value.Split('/')[1];
            var exp73 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grant"));

            var info73 = exp73.FirstOrDefault();
            if (info73 == null)
            {
                info73 = new mess_t_sys_system();
                info73.sys_var_value = "/";
            }
            model.ckCoupon= (info73.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.CouponMs= (info73.sys_var_value.Split('/')[1]);

            // Two-part flag/message for fanli_save.
            var exp170 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("fanli_save"));

            var info170 = exp170.FirstOrDefault();
            if (info170 == null)
            {
                info170 = new mess_t_sys_system();
                info170.sys_var_value = "/";
            }
            model.ckRevaluationRebate= (info170.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.RevaluationRebateMs= (info170.sys_var_value.Split('/')[1]);

            // Two-part flag/message for jici_save, filling ckCountRecharge and CountRechargeMs.
            var exp171 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("jici_save"));

            var info171 = exp171.FirstOrDefault();
            if (info171 == null)
            {
                info171 = new mess_t_sys_system();
                info171.sys_var_value = "/";
            }
            model.ckCountRecharge= (info171.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.CountRechargeMs= (info171.sys_var_value.Split('/')[1]);

            // Three-part flag/number/message for vipbabybirthday.
            var exp77 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipbabybirthday"));

            var info77 = exp77.FirstOrDefault();
            if (info77 == null)
            {
                info77 = new mess_t_sys_system();
                info77.sys_var_value = "//";
            }
            model.ckBabyBirthday =  info77.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtBabyBirthday =  info77.sys_var_value.Split('/')[1];
            model.BabyBirthdayMs =  info77.sys_var_value.Split('/')[2];

            // Two-part flag/message for vip_grade, filling ckUpgrade and UpgradeMs.
            var exp79 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_grade"));

            var info79 = exp79.FirstOrDefault();
            if (info79 == null)
            {
                info79 = new mess_t_sys_system();
                info79.sys_var_value = "/";
            }
            model.ckUpgrade =  info79.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.UpgradeMs =  info79.sys_var_value.Split('/')[1];

            var exp134 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("stored_expire_warn"));

            var info134 = exp134.FirstOrDefault();
            // An empty stored value is also replaced here. "".Split('/') returns a single empty
            // element, so reading parts [1] and [2] needs the "//" default.
            if (info134== null || info134.sys_var_value =="")
            {
                info134 = new mess_t_sys_system();
                info134.sys_var_value = "//";
            }
            model.ckVipStoredExpireWarn =  info134.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtVipStoredExpireWarn =  info134.sys_var_value.Split('/')[1];
            model.VipStoredExpireWarnMs = info134.sys_var_value.Split('/')[2];


            // Three-part flag/number/message for card_little. Unlike stored_expire_warn, an empty
            // stored value is not replaced here, so the row must contain at least two slashes.
            var exp143 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("card_little"));

            var info143 = exp143.FirstOrDefault();
            if (info143 == null)
            {
                info143 = new mess_t_sys_system();
                info143.sys_var_value = "//";
            }
            model.ckCardLowerAmount =  info143.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtCardLowerAmount =  info143.sys_var_value.Split('/')[1];
            model.CardLowerAmountMs =  info143.sys_var_value.Split('/')[2];

            var exp135 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("daysum"));

            var info135 = exp135.FirstOrDefault();
            // As with stored_expire_warn, an empty stored value is treated like a missing row.
            if (info135== null || info135.sys_var_value =="")
            {
                info135 = new mess_t_sys_system();
                // This default has three fields: an empty flag, a time and an empty recipient. So
                // cbxeveryday is false, txtdtpTime is "23:59:59" and txtMoblie is "". With only
                // three parts both length checks below are skipped, so ckbDesFlag and
                // IsSendDetailMessageToDecisionMaker stay unassigned.
                info135.sys_var_value = "/23:59:59/";
            }
            // Parts are taken by position: [0] is the daily-send flag, [1] the time and [2] the
            // recipient. They are assigned to the model out of position order, which has no
            // effect.
            model.cbxeveryday=  info135.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtMoblie =  info135.sys_var_value.Split('/')[2];
            model.txtdtpTime =  info135.sys_var_value.Split('/')[1];
            // Fields 3 and 4 are optional, so stored values with only three fields still load.
            // "1/08:00:00/m/1" sets cbxeveryday, txtdtpTime "08:00:00", txtMoblie "m" and
            // ckbDesFlag. "1/08:00:00/m" sets cbxeveryday, txtdtpTime and txtMoblie.
            if (info135.sys_var_value.Split('/').Length > 3)
            {
                model.ckbDesFlag =  info135.sys_var_value.Split('/')[3] == "1" ? true : false;
            }
            if (info135.sys_var_value.Split('/').Length > 4)
            {
                model.IsSendDetailMessageToDecisionMaker =  info135.sys_var_value.Split('/')[4] == "1" ? true : false;
            }

            // Three-part flag/number/message for vipitem_advanceday, filling cbxVipUseDay,
            // txtVipUseDay and VipUseDayMs.
            var exp137 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipitem_advanceday"));

            var info137 = exp137.FirstOrDefault();
            if (info137 == null)
            {
                info137 = new mess_t_sys_system();
                info137.sys_var_value = "//";
            }
            model.cbxVipUseDay =  info137.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.txtVipUseDay =  info137.sys_var_value.Split('/')[1];
            model.VipUseDayMs = info137.sys_var_value.Split('/')[2];

            // Only the flag part is read. Any number or message parts stored after it, including
            // those of the "//" default, are ignored.
            var exp141 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_sale_single"));

            var info141 = exp141.FirstOrDefault();
            if (info141 == null)
            {
                info141 = new mess_t_sys_system();
                info141.sys_var_value = "//";
            }
            model.cbxVipSale =  info141.sys_var_value.Split('/')[0] == "1" ? true : false;

            // Raw copy from t_sys_system. A missing key leaves link_net_user unassigned.
            var exp142 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("link_net_user"));

            var info142 = exp142.FirstOrDefault();

            if (info142 != null)
            {
                model.link_net_user= info142.sys_var_value;
            }
            // Two-part flag/message for vip_comein.
            var exp144 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_comein"));

            var info144 = exp144.FirstOrDefault();
            if (info144 == null)
            {
                info144 = new mess_t_sys_system();
                info144.sys_var_value = "/";
            }
            model.cbxStoreSendVipMsg =  info144.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.StoreSendVipMsg =  info144.sys_var_value.Split('/')[1];

            // This key is not slash-separated. The whole value is the flag, so only an exact "1"
            // gives true, and the "" default gives false.
            var exp145 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_discounts"));

            var info145 = exp145.FirstOrDefault();
            if (info145 == null)
            {
                info145 = new mess_t_sys_system();
                info145.sys_var_value = "";
            }
            model.cbxStoreSendVipProMsg =  (info145.sys_var_value =="1" ? true : false);

            // Two-part flag/message for vipcome_man, filling cbxStoreSendSaleManMsg and
            // StoreSendSaleManMsg.
            var exp146 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipcome_man"));

            var info146 = exp146.FirstOrDefault();
            if (info146 == null)
            {
                info146 = new mess_t_sys_system();
                info146.sys_var_value = "/";
            }
            model.cbxStoreSendSaleManMsg =  info146.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.StoreSendSaleManMsg =  info146.sys_var_value.Split('/')[1];

            // A whole-value flag like vip_discounts. Only an exact "1" gives true, and the ""
            // default gives false.
            var exp147 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipoften_man"));

            var info147 = exp147.FirstOrDefault();
            if (info147 == null)
            {
                info147 = new mess_t_sys_system();
                info147.sys_var_value = "";
            }
            model.cbxStoreSendVip =  (info147.sys_var_value == "1" ? true : false);

            // Two-part flag/message for vip_iteminstructions.
            var exp148 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_iteminstructions"));

            var info148 = exp148.FirstOrDefault();
            if (info148 == null)
            {
                info148 = new mess_t_sys_system();
                info148.sys_var_value = "/";
            }
            model.cbxVipItemInstructions =  info148.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.VipItemInstructionsMs =  info148.sys_var_value.Split('/')[1];

            // Two-part flag/message for marking_send.
            var exp149 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("marking_send"));

            var info149 = exp149.FirstOrDefault();
            if (info149== null)
            {
                info149 = new mess_t_sys_system();
                info149.sys_var_value = "/";
            }
            model.cbxMarkingSend= (info149.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.MarkingSendMs = (info149.sys_var_value.Split('/')[1]);

            // Three parts holding two flags and a message. "1/0/text" gives ckxxCoupon true,
            // onlySendMsg false and xxCouponMsg "text". Part [1] is tested against "1" here rather
            // than copied as a number.
            var exp150 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("gift_grantxx"));

            var info150 = exp150.FirstOrDefault();
            if (info150 == null)
            {
                info150 = new mess_t_sys_system();
                info150.sys_var_value = "//";
            }
            model.ckxxCoupon= (info150.sys_var_value.Split('/')[0] == "1" ? true : false);
            model.onlySendMsg =  info150.sys_var_value.Split('/')[1] =="1"?true:false;
            model.xxCouponMsg= (info150.sys_var_value.Split('/')[2]);

            // The "//" default has three parts, but only the flag and message are read for the
            // appointment-confirm notice.
            var exp151 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipapp_confirm"));

            var info151 = exp151.FirstOrDefault();
            if (info151 == null)
            {
                info151 = new mess_t_sys_system();
                info151.sys_var_value = "//";
            }
            model.cbyuye1 =  info151.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.yuyMsg =  info151.sys_var_value.Split('/')[1];

            // Same reading as vipapp_confirm, for the appointment-cancel notice.
            var exp152 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vipapp_cancel"));

            var info152 = exp152.FirstOrDefault();
            if (info152 == null)
            {
                info152 = new mess_t_sys_system();
                info152.sys_var_value = "//";
            }
            model.cbcancelyuye =  info152.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.cancelyuyueMsg =  info152.sys_var_value.Split('/')[1];


            // Flag and message taken from a three-part default, filling ckGoumaiPlus and
            // GoumaiPlusMsg.
            var exp153 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_save"));

            var info153 = exp153.FirstOrDefault();
            if (info153 == null)
            {
                info153 = new mess_t_sys_system();
                info153.sys_var_value = "//";
            }
            model.ckGoumaiPlus =  info153.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.GoumaiPlusMsg =  info153.sys_var_value.Split('/')[1];

            // Three-part flag/days/message. "1/7/text" gives ckPulsLittle true, PulsLittleDay "7"
            // and PulsLittleMsg "text".
            var exp154 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plusvip_overdate"));

            var info154 = exp154.FirstOrDefault();
            if (info154 == null)
            {
                info154 = new mess_t_sys_system();
                info154.sys_var_value = "//";
            }
            model.ckPulsLittle =  info154.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.PulsLittleDay =  info154.sys_var_value.Split('/')[1];
            model.PulsLittleMsg =  info154.sys_var_value.Split('/')[2];

            // Three-part flag/number/message for plus_vip birthdays.
            var exp155 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("plus_vip"));

            var info155 = exp155.FirstOrDefault();
            if (info155 == null)
            {
                info155 = new mess_t_sys_system();
                info155.sys_var_value = "//";
            }
            model.ckPulsBirthday =  info155.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.PulsBirthday =  info155.sys_var_value.Split('/')[1];
            model.PulsBirthdayMsg =  info155.sys_var_value.Split('/')[2];

            // Only the flag and message of the three-part default are read for vip_faplan.
            var exp156 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_faplan"));

            var info156 = exp156.FirstOrDefault();
            if (info156 == null)
            {
                info156 = new mess_t_sys_system();
                info156.sys_var_value = "//";
            }
            model.cbxFenxiao =  info156.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.FenxiaoMsg =  info156.sys_var_value.Split('/')[1];

            // The stored begin/end times are copied unchanged, without the HH:mm reformatting used
            // for saleSMS_sendTitem. The default "09:00:00/23:00:00" gives "09:00:00" and
            // "23:00:00".
            var exp157 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("careSMS_sendTitem"));

            var info157 = exp157.FirstOrDefault();

            if (info157 == null)
            {
                info157 = new mess_t_sys_system();
                info157.sys_var_value = "09:00:00/23:00:00";
            }
            model.vipCareSendBeginTime =  info157.sys_var_value.Split('/')[0];
            model.vipCareSendEndTime =  info157.sys_var_value.Split('/')[1];


            // A single raw value with no splitting. A missing row gives "12".
            var exp158 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("allsalehh"));

            var info158 = exp158.FirstOrDefault();

            if (info158 == null)
            {
                info158 = new mess_t_sys_system();
                info158.sys_var_value = "12";
            }
            model.allsalehh = info158.sys_var_value;

            // Stored under onlineorlinunder but placed in Giftime. A missing row gives "12:00:00".
            var exp159 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("onlineorlinunder"));

            var info159 = exp159.FirstOrDefault();

            if (info159 == null)
            {
                info159 = new mess_t_sys_system();
                info159.sys_var_value = "12:00:00";
            }
            model.Giftime = info159.sys_var_value;


            // A single raw value. A missing row gives "12".
            var exp160 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("TodaysendTime"));

            var info160 = exp160.FirstOrDefault();

            if (info160 == null)
            {
                info160 = new mess_t_sys_system();
                info160.sys_var_value = "12";
            }
            model.TodaysendTime = info160.sys_var_value;

            // Two-part flag/message for pkg_save.
            var exp161 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("pkg_save"));

            var info161 = exp161.FirstOrDefault();
            if (info161 == null)
            {
                info161 = new mess_t_sys_system();
                info161.sys_var_value = "/";
            }
            model.ckVipjicitc =  info161.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.VipjicitcMsg =  info161.sys_var_value.Split('/')[1];

            // Two-part flag/message for vip_bonus_points.
            var exp162 = Repository.mess_t_sys_system.Where(t => t.sys_var_id.Equals("vip_bonus_points"));

            var info162 = exp162.FirstOrDefault();
            if (info162 == null)
            {
                info162 = new mess_t_sys_system();
                info162.sys_var_value = "/";
            }
            model.ckVipintegralreward =  info162.sys_var_value.Split('/')[0] == "1" ? true : false;
            model.VipintegralrewardMsg =  info162.sys_var_value.Split('/')[1];

            // Unlike the other t_sys_system reads, this field is always assigned, with "0"
            // standing for a missing row.
            var exp163 = Repository.t_sys_system.Where(t => t.sys_var_id.Equals("WeixintongVer"));

            var info163 = exp163.FirstOrDefault();

            if (info163 == null)
            {
                model.WeixinVer = "0";
            }
            else
            {
                model.WeixinVer = info163.sys_var_value;
            }

            // A model is always returned, never null. Fields from mess_t_sys_system are always
            // set, while most t_sys_system fields may still hold their DTO defaults.
            return model;
        }

    }
}
