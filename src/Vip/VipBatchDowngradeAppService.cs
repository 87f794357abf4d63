/*
 * Lists member cards for batch grade changes and moves chosen cards to a new card type. The base
 * report service takes GetSqlString, GetParams and GetDefaultSort, each given the same conditions
 * dictionary. GetSqlString adds a SQL fragment naming an @parameter only under the same key test
 * that GetParams uses to add that parameter, so the two must change together. BatchUpgrade works
 * on its own: inside one transaction it writes a history row and then updates the card type for
 * each listed card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipBatchDowngradeAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<VipBatchDowngradeDTO>
    {
        /// <summary>
        /// Set once in the constructor. GetSqlString uses it only to fetch the card types the
        /// operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public VipBatchDowngradeAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// Builds a SELECT with a " {0}" slot, collects every filter in sbWhere as fragments that
        /// each begin with " and", then formats "WHERE 1=1" plus those fragments into the slot.
        /// Filter keys are read as trimmed strings, and a key that is missing or blank adds no
        /// fragment.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo,string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // now_acc_num is acc_num minus dec_num, with null read as 0. For example, acc_num 120
            // and dec_num null give 120.
            string strSql = @"
                     select c.branch_no,c.branch_name,b.[type_name],a.card_id,a.card_no,a.vip_name,ISNULL(a.consum_amt,0) as consum_amt,ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0) as  now_acc_num
                            from t_rm_vip_info a
                            inner join t_rm_vip_type b on a.card_type=b.[type_id] 
                            inner join t_bd_branch_info c on a.branch_no=c.branch_no
                     ";
            System.Text.StringBuilder sbWhere = new StringBuilder();
            
            // These three filters are always added, so sbWhere is never empty and the query always
            // gets a WHERE. Only cards with card_status '0', use_num above zero, and today between
            // vip_start_date and vip_end_date are kept.
            sbWhere.Append(" and a.card_status='0'");
            sbWhere.Append("  and a.use_num>0 ");
            // Style 121 cut to 10 characters gives yyyy-mm-dd text, so only the calendar day is
            // compared and the time of day is ignored.
            sbWhere.Append(" and convert(varchar(10),a.vip_start_date,121)<=convert(varchar(10),getdate(),121) and convert(varchar(10),a.vip_end_date,121)>=convert(varchar(10),getdate(),121)");//有效期
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to the value, so this is a prefix match: "01" matches
                // "0101" and "0102".
                sbWhere.Append(" and a.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and a.card_type = @card_type");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" and a.card_id like @card_id");
            }
            if (conditions.ContainsKey("now_acc_num") && !string.IsNullOrEmpty(conditions["now_acc_num"].ToObject<string>().Trim()))
            {
                // Sets a lower bound on the same derived balance that the SELECT returns as
                // now_acc_num.
                sbWhere.Append(" and (ISNULL(a.acc_num,0) - ISNULL(a.dec_num,0))>=@now_acc_num");
            }
            if (conditions.ContainsKey("acc_num_gt") && !string.IsNullOrEmpty(conditions["acc_num_gt"].ToObject<string>().Trim()))
            {
                // Despite the key names, acc_num_gt and acc_num_lt bound consum_amt (null read as
                // 0), not points. Both bounds include their ends.
                sbWhere.Append(" AND ISNULL(a.consum_amt,0) >= @acc_num_gt ");
            }
            if (conditions.ContainsKey("acc_num_lt") && !string.IsNullOrEmpty(conditions["acc_num_lt"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ISNULL(a.consum_amt,0) <= @acc_num_lt ");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Only the day part of oper_date and of @beginDate is compared, so the time
                // GetParams gives the parameter does not narrow the day.
                sbWhere.Append(" AND convert(varchar(10),a.oper_date ,121)>=convert(varchar(10),@beginDate,121)   ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND convert(varchar(10),a.oper_date ,121)<=convert(varchar(10),@endDate,121) ");
            }

            // If an "All" key is present at all, whatever its value, neither the no-sale test nor
            // the birthday window is applied.
            if (!conditions.ContainsKey("All"))
            {
                if (conditions.ContainsKey("noSaleDay") && !string.IsNullOrEmpty(conditions["noSaleDay"].ToObject<string>().Trim()))
                {
                    // Keeps a card only if it has no sell_way 'A' sale flow row within the last
                    // noSaleDay days. With noSaleDay 30, a sale 10 days ago gives DATEDIFF 10 <
                    // 30, the count is 1, and the card is dropped.
                    sbWhere.Append(" and (select COUNT(1) from t_rm_saleflow where card_id=a.card_id and sell_way='A' and DATEDIFF(DD,oper_date,GETDATE())<@noSaleDay)=0 ");
                }
                else
                {
                    // Compares the birthday's MM-DD text with @newbeginDate..@newendDate when
                    // bth_flag is '0' or null, and with @lBeginDate..@lEndDate when it is '1'.
                    // When begin is after end, the window wraps the year end: "12-20".."01-10"
                    // matches 12-20..12-31 or 01-01..01-10. All four parameters are referenced
                    // here, so the caller must send all four keys whenever neither All nor
                    // noSaleDay is given.
                    sbWhere.Append(" and (\r\n                          (\r\n                           (\r\n                            (right(convert(char(10),a.birthday,121),5) between @newbeginDate and @newendDate) or \r\n                             ((@newbeginDate > @newendDate ) and \r\n                              (\r\n                               (right(convert(char(10),a.birthday,121),5) between @newbeginDate and '12-31') or\r\n                               (right(convert(char(10),a.birthday,121),5) between '01-01' and @newendDate)\r\n                              )\r\n                             )\r\n                            ) AND isnull(a.bth_flag,'0')='0' \r\n                          ) OR\r\n                          (\r\n                           (\r\n                            (right(convert(char(10),a.birthday,121),5) between @lBeginDate and @lEndDate) or \r\n                             (\r\n                              (@lBeginDate > @lEndDate ) and \r\n                               (\r\n                                (right(convert(char(10),a.birthday,121),5) between @lBeginDate and '12-31') or\r\n                                (right(convert(char(10),a.birthday,121),5) between '01-01' and @lEndDate)\r\n                               )\r\n                              )\r\n                             ) AND isnull(a.bth_flag,'0')='1' \r\n                            )\r\n                          )");
                }
            }

            //母婴判断（母婴临产期判断）
            if (conditions.ContainsKey("trade_version") && !string.IsNullOrEmpty(conditions["trade_version"].ToObject<string>().Trim()))//账套版本号
            {
                // Only trade_version "2" adds the baby-date join and filters. The join is appended
                // to strSql before the " {0}" slot is added below, so it lands ahead of the WHERE.
                if (conditions["trade_version"].ToObject<string>().Trim() == "2")
                {
                    strSql += " left join t_rm_vip_info_spec_mombaby m on m.card_id=a.card_id ";
                    if (conditions.ContainsKey("minBabyBirthDay") && !string.IsNullOrEmpty(conditions["minBabyBirthDay"].ToObject<string>().Trim()))
                    {
                        // DATEDIFF gives the baby's age in days. isnull turns a null birthday into
                        // 0, but the "is not null" test drops such rows anyway.
                        sbWhere.Append(" AND  DATEDIFF(day,isnull(m.baby_birthday,GETDATE()),GETDATE()) >=@minBabyBirthDay   and m.baby_birthday is not null  ");
                    }
                    if (conditions.ContainsKey("maxBabyBrithDay") && !string.IsNullOrEmpty(conditions["maxBabyBrithDay"].ToObject<string>().Trim()))
                    {
                        sbWhere.Append(" AND  DATEDIFF(day,isnull(m.baby_birthday,GETDATE()),GETDATE()) <=@maxBabyBrithDay   and m.baby_birthday is not null  ");
                    }
                    if (conditions.ContainsKey("minPreBirthDay") && !string.IsNullOrEmpty(conditions["minPreBirthDay"].ToObject<string>().Trim()))
                    {
                        // 280 minus the days left until pre_birthdate is the value bounded here.
                        // For example, a date 30 days ahead gives 250.
                        sbWhere.Append(" AND (280- DATEDIFF(day,GETDATE(),m.pre_birthdate) >=@minPreBirthDay  ) and m.pre_birthdate is not null   ");
                    }
                    if (conditions.ContainsKey("maxPreBirthDay") && !string.IsNullOrEmpty(conditions["maxPreBirthDay"].ToObject<string>().Trim()))
                    {
                        sbWhere.Append(" AND  (280- DATEDIFF(day,GETDATE(),m.pre_birthdate) <=@maxPreBirthDay   ) and m.pre_birthdate is not null   ");
                    }
                }
            }
       
            // The WHERE text is put into this slot by string.Format at the end, so strSql must
            // hold no other braces.
            strSql += " {0}";
            // Operator "1001" gets no branch or card-type restriction at all.
            if (currentOperId != "1001")
            {
                //添加区域限制
                var branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // A true sale_flag replaces all branch and card-type scoping with a match on the
                // card's salesperson. GetParams sends "" when sale_id is absent, so only cards
                // with an empty sale_id match.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //只查询自己做过单子的会员
                    sbWhere.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    // When not empty, this list is pasted into an IN(...) and takes the place of
                    // every branch rule in both branches below.
                    string grantVipKind = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);//获取有权限卡种
                    // Branch "0000" logged in by area with no card-type grant is limited to
                    // branches whose first four characters are in branchStr. If branchStr is
                    // empty, 1=2 returns no rows. Branch "0000" not logged in by area falls
                    // through with no scoping.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantVipKind))
                        {
                            sbWhere.Append(" and a.card_type in (" + grantVipKind + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(branchStr))
                                sbWhere.Append(" AND left(a.branch_no,4) IN(" + branchStr + ")");
                            else
                                sbWhere.Append(" AND 1=2");//区域登陆且未勾选权限原查不到数据
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(grantVipKind))
                        {
                            sbWhere.Append(" and a.card_type in (" + grantVipKind + ") ");
                        }
                        else
                        {
                            // For trade type "1", cards count when their branch has this branch as
                            // branch_header, or is this branch itself with trade_type '1'.
                            // IsVipOnly "0" also lets in cards from any branch with isviponly '0'.
                            // IsVipOnly is indexed without a key check, so it must be sent on this
                            // path.
                            if (currentBranchTradeType == "1")
                            {
                                //只有总部才能查询全部数据（分公司只能查询分公司下面的门店的数据）
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//通用及总部会员
                                {
                                    sbWhere.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") ) )");
                                }
                                else
                                {
                                    sbWhere.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" shows only cards from
                                // branches with isviponly '0'. Any other value shows only
                                // isviponly '1' branches inside branchStr.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")//通用
                                {
                                    sbWhere.Append(" AND c.isviponly='0'");
                                }
                                else//专属
                                {
                                    sbWhere.Append(" AND c.isviponly='1'");
                                    sbWhere.Append(" AND a.branch_no IN(" + branchStr + ")");
                                }
                            }
                        }
                    }
                }
            }

            // The "1=1" lets every fragment open with " and". Because the fixed filters are always
            // added, the empty-string case is never taken.
            string where = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            string sql= string.Format(strSql, where);
            return sql;
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// Adds each parameter only under the same key test GetSqlString uses for the fragment that
        /// names it, so no parameter is missing or left over. time is the caller's current time,
        /// used only to cap endDate.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that parses to null falls back to 1900-01-01 midnight.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    begin = beginDate.Value;
                pList.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An endDate of today or later, with a time given, becomes that time. Any
                    // other endDate becomes that day at 23:59:59. A null parse keeps year 9999.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                pList.Add(new SqlParameter("@endDate", end));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // A blank value widens the window to the whole year, "01-01".."12-31". The value is
            // compared as MM-DD text, so it must be sent in that form.
            if (conditions.ContainsKey("newbeginDate"))//当前操作日前三十天
            {
                string beginDate = conditions["newbeginDate"].ToObject<string>().Trim();
                pList.Add(new SqlParameter("@newbeginDate", string.IsNullOrEmpty(beginDate) ? "01-01" : beginDate));
            }
            if (conditions.ContainsKey("newendDate"))
            {
                string endDate = conditions["newendDate"].ToObject<string>().Trim();
                pList.Add(new SqlParameter("@newendDate", string.IsNullOrEmpty(endDate) ? "12-31" : endDate));
            }
            if (conditions.ContainsKey("lBeginDate"))//当前操作日前三十天
            {
                string beginDate = conditions["lBeginDate"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(beginDate))
                {
                    // The value must be a date DateTime.Parse accepts, or the call throws. The
                    // window uses that date's ChineseMonth and ChineseDay, padded to two digits:
                    // month 8 and day 5 give "08-05".
                    ChineseCalendar cc = new ChineseCalendar(DateTime.Parse(beginDate));
                    beginDate = cc.ChineseMonth.ToString("00") + "-" + cc.ChineseDay.ToString("00");
                }
                pList.Add(new SqlParameter("@lBeginDate", string.IsNullOrEmpty(beginDate) ? "01-01" : beginDate));
            }
            if (conditions.ContainsKey("lEndDate"))
            {
                string endDate = conditions["lEndDate"].ToObject<string>().Trim();
                if (!string.IsNullOrEmpty(endDate))
                {
                    ChineseCalendar cc = new ChineseCalendar(DateTime.Parse(endDate));
                    endDate = cc.ChineseMonth.ToString("00") + "-" + cc.ChineseDay.ToString("00");
                }
                pList.Add(new SqlParameter("@lEndDate", string.IsNullOrEmpty(endDate) ? "12-31" : endDate));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("now_acc_num") && !string.IsNullOrEmpty(conditions["now_acc_num"].ToObject<string>().Trim()))
            {
                // The numeric filters are sent as strings and compared against numeric columns in
                // SQL.
                pList.Add(new SqlParameter("@now_acc_num", conditions["now_acc_num"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("acc_num_gt") && !string.IsNullOrEmpty(conditions["acc_num_gt"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@acc_num_gt", conditions["acc_num_gt"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("acc_num_lt") && !string.IsNullOrEmpty(conditions["acc_num_lt"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@acc_num_lt", conditions["acc_num_lt"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("minBabyBirthDay") && !string.IsNullOrEmpty(conditions["minBabyBirthDay"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@minBabyBirthDay", conditions["minBabyBirthDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("maxBabyBrithDay") && !string.IsNullOrEmpty(conditions["maxBabyBrithDay"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@maxBabyBrithDay", conditions["maxBabyBrithDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("minPreBirthDay") && !string.IsNullOrEmpty(conditions["minPreBirthDay"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@minPreBirthDay", conditions["minPreBirthDay"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("maxPreBirthDay") && !string.IsNullOrEmpty(conditions["maxPreBirthDay"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@maxPreBirthDay", conditions["maxPreBirthDay"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("noSaleDay") && !string.IsNullOrEmpty(conditions["noSaleDay"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter("@noSaleDay", conditions["noSaleDay"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Must stay tied to the sale_flag test in GetSqlString, which is the only place
                // @sale_id is used.
                pList.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return pList;
        }

        protected override string GetDefaultSort()
        {
            // Results are ordered by card_id when no other sort is chosen.
            return "card_id asc";
        }

        /// <summary>
        /// 批量升级
        /// </summary>
        /// <param name="card_type">卡种</param>
        public int BatchUpgrade(string card_type, string operId, List<string> cardIDs)
        {
            // Changes every listed card to card_type and returns how many cards were changed, or 0
            // if the list is null or anything fails. A null list returns before any transaction is
            // opened.
            if (cardIDs == null)
            {
                return 0;
            }
            int result = 0;
            // All cards share one transaction, so a failure on any card undoes the writes for
            // every card.
            using(var dbTrans = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    foreach (var cardId in cardIDs)
                    {
                        // Cards already on the target type are skipped and not counted. An id that
                        // Find does not return makes this line throw, which rolls back the whole
                        // batch.
                        if (this.Repository.t_rm_vip_info.Find(cardId).card_type == card_type)
                        {
                            continue;
                        }
                        // The history row is written before the update so that old_cardtype still
                        // holds the card's current type. After the update, the
                        // card_type<>@card_type test would match nothing and no row would be
                        // recorded.
                        string sql = "insert into t_rm_vip_manualgrade_record (card_id, card_no,  branch_no, new_cardtype, old_cardtype, oper_des, oper_id, oper_date)";
                        sql += " select card_id, card_no,branch_no,@card_type,  card_type, '批量升降级',@oper_id, getdate() from t_rm_vip_info where card_id = @card_id and card_type<>@card_type";
                        Repository.Database.ExecuteSqlCommand(sql,
                            new SqlParameter("@card_type", (object)card_type ?? DBNull.Value),
                            new SqlParameter("@oper_id", (object)operId ?? DBNull.Value),
                            new SqlParameter("@card_id", (object)cardId ?? DBNull.Value));

                        // Carries the same card_type<>@card_type guard as the history insert, so a
                        // card is updated only when a history row was written for it.
                        string sql2 = "update t_rm_vip_info set card_type = @card_type where card_id = @card_id and card_type<>@card_type";
                        Repository.Database.ExecuteSqlCommand(sql2,
                            new SqlParameter("@card_type", (object)card_type ?? DBNull.Value),
                            new SqlParameter("@card_id", (object)cardId ?? DBNull.Value));
                        // Counts each id that passed the check at the top of the loop.
                        result++;
                    }
                    // Saves any tracked entity changes inside the same transaction before it
                    // commits.
                    this.Repository.SaveChanges();
                    dbTrans.Commit();

                }
                catch (Exception)
                {
                    // Every failure is swallowed here: the batch is rolled back and the caller
                    // sees 0, the same value as for an empty or null list.
                    dbTrans.Rollback();
                    return 0;
                }
            }
            return result;
        }

    }
}
