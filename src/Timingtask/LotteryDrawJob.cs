/*
 * Runs a scheduled lottery-award pass. It finds the draw setting that is active now and first
 * deletes pending temporary sale records in the draw's time window that cannot qualify. It then
 * works through the remaining records in pages of five, ordered by operation time. For each record
 * it picks an award either from amount tiers (typeflag 1) or from related items in the sale flow,
 * looks up the member's WeChat openid, and posts an encrypted award count to a remote API. Records
 * uploaded successfully are deleted, while skipped or failed ones stay for a later run; all
 * queries and deletes go through one repository instance held by the job.
 */
using Quartz;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;

namespace EVMETOR.ESHOP5.Application.Timingtask
{
    /// <summary>
    /// Quartz will not start a second run of this job while one is still executing, so two passes
    /// never upload and delete the same temporary records at the same time.
    /// </summary>
    [DisallowConcurrentExecution]
    public class LotteryDrawJob : IJob
    {
        /// <summary>
        /// Shared by every query and delete in this job; each Remove or RemoveRange is followed by
        /// Save on this same instance.
        /// </summary>
        private EvmetorRepository _repository;
        private ISysSettingService _sysSettingSrv;

        public LotteryDrawJob()
        {
            _repository = new EvmetorRepository();
            _sysSettingSrv = new SysSettingService();
        }

        public async System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            try
            {

                // The draw pass runs only when ShowSysVarId returns false for the
                // timely_wx_lottery variable; exceptions from the pass are logged and swallowed so
                // the scheduler keeps firing.
                if (!_sysSettingSrv.ShowSysVarId("timely_wx_lottery"))
                {
                    bool result = ProcLotteryDrawData();
                }

            }
            catch (Exception exp)
            {
                Logger.Debug(exp.ToString());
            }
        }

        /// <summary>
        /// 处理中签数据
        /// </summary>
        /// <returns></returns>
        public bool ProcLotteryDrawData()
        {
            bool bResult = false;

            try
            {
                // Null when no setting is active at this moment, in which case the method returns
                // false without touching any data.
                t_wx_lottery_draw_info info = GetCurrentLotteryDraw();
                if (info!=null)
                {
                    List<DrawCondition> conditions = new List<DrawCondition>();

                    // The six award slots become tiers. A null money value becomes 0, and
                    // AddCondition drops any slot whose amount or count is zero or less, keeping
                    // the list sorted by ascending amount.
                    AddCondition(conditions, info.award_id==null?0:info.award_id.Value, info.fullmoney==null?0:info.fullmoney.Value, (int)info.num);
                    AddCondition(conditions, info.award_id2 == null ? 0 : info.award_id2.Value, info.fullmoney2 == null ? 0 : info.fullmoney2.Value, (int)info.num2);
                    AddCondition(conditions, info.award_id3 == null ? 0 : info.award_id3.Value, info.fullmoney3 == null ? 0 : info.fullmoney3.Value, (int)info.num3);
                    AddCondition(conditions, info.award_id4 == null ? 0 : info.award_id4.Value, info.fullmoney4 == null ? 0 : info.fullmoney4.Value, (int)info.num4);
                    AddCondition(conditions, info.award_id5 == null ? 0 : info.award_id5.Value, info.fullmoney5 == null ? 0 : info.fullmoney5.Value, (int)info.num5);
                    AddCondition(conditions, info.award_id6 == null ? 0 : info.award_id6.Value, info.fullmoney6 == null ? 0 : info.fullmoney6.Value, (int)info.num6);

                    List<t_wx_relevance_info> referenceItems = null;
                    // typeflag 2 qualifies records by related items and other values qualify them
                    // by amount. With no related items or no tiers, nothing is processed and false
                    // is returned.
                    if(info.typeflag==2)
                    {
                        /***获取关联关系***/
                        referenceItems = GetRefItems(info);
                        if (referenceItems == null || referenceItems.Count == 0) return false;

                        /***删除不满足条件的抽奖记录***/
                        DeleteInvalidTempData(info, referenceItems);
                    }
                    else
                    {
                        // After sorting, conditions[0] is the lowest tier, so records below it can
                        // never earn an award and are removed before paging starts.
                        if (conditions.Count == 0) return false;

                        /***删除不满足条件的抽奖记录***/
                        DeleteInvalidTempData(info, conditions[0].Amount);
                    }

                    // wsd_url may be null; UploadAwardNum then falls back to the test or
                    // production URL from app settings, chosen by isTestEnv.
                    string wsd_url = _sysSettingSrv.GetSystemValByVarId("wsd_url",null,true);
                    bool isTestEnv = "true".Equals(_sysSettingSrv.GetSystemValByVarId("member_code_test","false", true));
                    string shopid = _sysSettingSrv.GetSystemValByVarId("wx_shopid",null, true);

                    // skipped counts records left in place (no award, no openid or failed upload).
                    // They stay at the front of the oper_date order, so each page fetches
                    // skipped+5 rows and skips those; for example, skipped=2 takes 7 rows and
                    // yields the next 5. Deleted records drop out, so the loop ends when nothing
                    // remains beyond the skipped ones.
                    int skipped = 0;
                    List<t_wx_lottery_draw_info_temp> tempDataList;
                    while ((tempDataList = GetTempDataList(info, skipped + 5).Skip(skipped).ToList()).Count > 0)
                    foreach (t_wx_lottery_draw_info_temp temp in tempDataList)
                    {
                        long awardId = -1;
                        int num = 0;
                        // Tiers are ascending, so the walk keeps the highest tier the sale
                        // reaches. With tiers 100 and 200, a sale of 250 takes the 200 tier, 150
                        // takes the 100 tier, and 50 leaves awardId at -1.
                        if (info.typeflag == 1)
                        {
                            /***满金额送***/
                            for (int i = 0; i < conditions.Count; i++)
                            {
                                if (temp.sale_amount < conditions[i].Amount) break;
                                awardId = conditions[i].AwardId;
                                num = conditions[i].Num;
                            }
                        }
                        else
                        {
                            /***满指定商品送***/
                            var itemNos = GetSaleItems(temp.flow_no, temp.card_id);
                            // Any one sold item found among the related items qualifies the
                            // record, and it then gets the first award slot's id and count.
                            foreach (var itemNo in itemNos)
                            {
                                if (referenceItems.FindAll(t => t.item_no == itemNo).Count > 0)
                                {
                                    /***根据关联关系赋值***/
                                    awardId = info.award_id==null?0:info.award_id.Value;
                                    num = (int)info.num;
                                    break;
                                }
                            }
                        }

                        // -1 means no tier or related item matched, so the record is kept and
                        // counted as skipped.
                        if (awardId == -1) { skipped++; continue; }

                        // A member without a stored openid cannot be credited, so the record is
                        // kept and counted as skipped.
                        string openId = this.GetOpenId(temp.card_id);
                        if (string.IsNullOrEmpty(openId))
                        {
                            skipped++;
                            continue;
                        }

                        bool result = UploadAwardNum(wsd_url, isTestEnv, shopid,
                            openId,
                            info.id,
                            awardId,
                            num);

                        // Only a confirmed upload removes the record; a failure keeps it for the
                        // next run.
                        if (result)
                        {
                            DeleteTempData(temp);
                        }
                        else
                        {
                            skipped++;
                        }
                    }

                    // True once a setting was found and paging finished, even if every record was
                    // skipped.
                    bResult = true;
                }

            }
            catch (Exception exp)
            {
                bResult = false;
                Logger.Debug(exp);
            }

            return bResult;
        }


        /// <summary>
        /// 删除不满足条件的抽奖记录
        /// </summary>
        /// <param name="info">活动设置</param>
        /// <param name="min">最低消费金额</param>
        private void DeleteInvalidTempData(t_wx_lottery_draw_info info, decimal min)
        {
            // Removes every temp record in the window whose sale amount is below min, saving once
            // for the whole set.
            List<t_wx_lottery_draw_info_temp> invalidTempData =
                        _repository.t_wx_lottery_draw_info_temp.Where(t => t.oper_date >= info.starttime &&
                            t.oper_date <= info.endtime && t.sale_amount < min).ToList();
            _repository.t_wx_lottery_draw_info_temp.RemoveRange(invalidTempData);
            _repository.Save();
        }

        /// <summary>
        /// 删除不满足条件的抽奖记录
        /// </summary>
        /// <param name="info">活动设置</param>
        /// <param name="refItems">关联商品</param>
        private void DeleteInvalidTempData(t_wx_lottery_draw_info info,List<t_wx_relevance_info> refItems)
        {
            if (refItems == null || refItems.Count == 0) return;
            var itemNos = refItems.Select(x => x.item_no).ToList();

            // Collects the flow numbers in the window whose sale flow, matched on both flow number
            // and card id, contains a related item.
            var flowNos = (from t in _repository.t_wx_lottery_draw_info_temp
                           join s in _repository.t_rm_saleflow
                           on new { t.flow_no, t.card_id } equals new { s.flow_no, s.card_id }
                           where t.oper_date >= info.starttime
                           && t.oper_date <= info.endtime
                           && itemNos.Contains(s.item_no)
                           select t.flow_no).Distinct().ToList();

            // The removal compares flow number only, so a temp record survives whenever any
            // qualifying flow shares its flow number.
            var invalidTempData =
                _repository.t_wx_lottery_draw_info_temp.Where(t => t.oper_date >= info.starttime
                        && t.oper_date <= info.endtime
                        && !flowNos.Contains(t.flow_no)).Distinct().ToList();

            _repository.t_wx_lottery_draw_info_temp.RemoveRange(invalidTempData);
            _repository.Save();
        }

        /// <summary>
        /// 上传中签次数
        /// </summary>
        /// <param name="wsd_url">完善度链接</param>
        /// <param name="shopId"></param>
        /// <param name="openId"></param>
        /// <param name="id"></param>
        /// <param name="awardId"></param>
        /// <param name="num"></param>
        /// <returns>true:成功 false:失败</returns>
        private bool UploadAwardNum(string wsd_url,bool isTestEnv,string shopid, string openid, long id, long awardId, int num)
        {
            string apiurl = string.Empty;
            string operation = "UpdateAwardVipNum";

            // A configured wsd_url takes priority over both app-setting URLs. The operation name
            // is appended as a query string in all three cases.
            if(!string.IsNullOrEmpty(wsd_url))
            {
                apiurl = string.Format("{0}OperAtion/T?operation={1}", wsd_url, operation);
            }
            else
            {
                if (isTestEnv)
                {
                    apiurl = string.Format(ConfigurationManager.AppSettings["StoresTestApiUrl"] + "OperAtion/T?operation={0}", operation);
                }
                else
                {
                    apiurl = string.Format(ConfigurationManager.AppSettings["StoresApiUrl"] + "OperAtion/T?operation={0}", operation);
                }
            }

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers["Content-Type"] = "application/text";
                    client.Encoding = System.Text.Encoding.UTF8;

                    // The payload is six newline-separated fields in fixed order: shop id, an
                    // empty field, openid, setting id, award id and count. The whole string is
                    // encrypted with EvmetorDES.TEncrypt before posting.
                    string text = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}", shopid, string.Empty, openid, id, awardId, num);
                    text = EvmetorDES.TEncrypt(text);

                    string html = client.UploadString(apiurl, "POST", text);
                    // The reply is parsed as JSON and ErrorNo 0 means success. Any other value is
                    // written with ErrorInfo to both the debug log and the file log and reported
                    // as failure.
                    DrawResult result = JsonConvert.DeserializeObject<DrawResult>(html);
                    if (result.ErrorNo == 0)
                    {
                        return true;
                    }
                    else
                    {
                        Logger.Debug("上传抽奖次数失败：" + result.ErrorInfo);
                        FileOper.WriteLog("c:\\LotteryDrawJob.txt", "上传抽奖次数失败：" + result.ErrorInfo);
                        return false;
                    }
                }
            }
            catch(Exception ex)
            {
                // Network, parse or encryption errors are logged the same way and reported as
                // failure rather than thrown, so the caller just counts the record as skipped.
                FileOper.WriteLog("c:\\LotteryDrawJob.txt", "上传抽奖次数失败：" + ex.Message);
                Logger.Debug("上传抽奖次数失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取会员微信Id
        /// </summary>
        /// <param name="cardId">会员卡号</param>
        /// <returns></returns>
        private string GetOpenId(string cardId)
        {
            string openId = null;
            // Returns the first openid for the card, or null when no member row exists; the caller
            // treats null or empty as a skip.
            openId = _repository.t_rm_vip_info.Where(t => t.card_id == cardId).Select(t => t.openid).FirstOrDefault();
            return openId;
        }

        /// <summary>
        /// 获取商品Id
        /// </summary>
        /// <param name="flowNo"></param>
        /// <param name="cardId"></param>
        /// <returns></returns>
        private List<string> GetSaleItems(string flowNo,string cardId)
        {
            // Distinct item numbers of the sale identified by both flow number and card id.
            var res = _repository.t_rm_saleflow.Where(t => t.flow_no == flowNo
                    && t.card_id == cardId).Select(t => t.item_no).Distinct().ToList();
            return res;
        }

        /// <summary>
        /// 获取当前抽奖活动设置
        /// </summary>
        /// <returns></returns>
        private t_wx_lottery_draw_info GetCurrentLotteryDraw()
        {
            // Takes the first setting whose window contains the current time, with useflag "1" and
            // onlineoroffline 0 or 1. No ordering is applied, so if several settings match, which
            // one comes back is unspecified.
            var info = _repository.t_wx_lottery_draw_info.Where(t => t.starttime <= DateTime.Now
                && t.endtime >= DateTime.Now
                && t.useflag == "1"
                && (t.onlineoroffline == 0 || t.onlineoroffline == 1)).FirstOrDefault();
            return info;
        }

        /// <summary>
        /// 删除指定临时数据
        /// </summary>
        /// <param name="temp"></param>
        private void DeleteTempData(t_wx_lottery_draw_info_temp temp)
        {
            // Removes and saves one record immediately, so a later failure in the same batch does
            // not undo earlier deletions.
            _repository.t_wx_lottery_draw_info_temp.Remove(temp);
            _repository.Save();
        }

        /// <summary>
        /// 获取关联商品
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private List<t_wx_relevance_info> GetRefItems(t_wx_lottery_draw_info info)
        {
            // Related items are those of the same shop whose awardorder_id equals the setting id.
            var res = _repository.t_wx_relevance_info.Where(t => t.shopid == info.shopid
                && t.awardorder_id == info.id).ToList();
            return res;
        }

        /// <summary>
        /// 获取临时集合
        /// </summary>
        /// <param name="info"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        private List<t_wx_lottery_draw_info_temp> GetTempDataList(t_wx_lottery_draw_info info,int pagesize=5)
        {
            // Ordered by oper_date so the paging in ProcLotteryDrawData sees the skipped records
            // first on every fetch.
            var tempDataList =
                 _repository.t_wx_lottery_draw_info_temp.Where(t => t.oper_date >= info.starttime
                     && t.oper_date <= info.endtime).OrderBy(t => t.oper_date).Take(pagesize).ToList();
            return tempDataList;
        }

        /// <summary>
        /// 添加条件
        /// </summary>
        /// <param name="target">条件集合</param>
        /// <param name="awardId">奖励Id</param>
        /// <param name="amount">金额/商品ID</param>
        /// <param name="n">抽奖次数</param>
        public void AddCondition(List<DrawCondition> target,long awardId, decimal amount,int n)
        {
            // Slots with no positive amount or count add no tier.
            if (amount <= 0 || n <= 0) return;
            DrawCondition condition = new DrawCondition();
            condition.AwardId = awardId;
            condition.Amount = amount;
            condition.Num = n;

            // Insertion keeps ascending order by placing the new tier before the first strictly
            // larger amount, so with [100, 300], adding 200 lands at index 1. An equal amount goes
            // after the existing one, which makes the later slot win in the tier walk.
            int insertIndex = -1;
            for (int i = 0; i < target.Count; i++)
            {
                if (condition.Amount < target[i].Amount)
                {
                    insertIndex = i;
                    break;
                }
            }
            if (insertIndex > -1)
            {
                target.Insert(insertIndex, condition);
            }
            else
            {
                target.Add(condition);
            }
        }
    }
}
