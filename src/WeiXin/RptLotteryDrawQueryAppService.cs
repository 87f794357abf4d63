/*
 * Serves two jobs over the lottery activity table. The report overrides give the base report class
 * a fixed, unfiltered SQL listing, sorted by flow_id, with no totals query. DownloadLotteryDraw
 * reads settings to build the request address and posts the shop id. It rewrites the JSON date
 * tokens and deserializes one activity. It then removes the stored activity with its product rows
 * and adds the new ones. All writes go through the inherited Repository, and the deletions are
 * committed by whichever Repository.Save call follows them on the chosen path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Net;
namespace EVMETOR.ESHOP5.Application.WeiXin
{
    /// <summary>
    /// 抽奖活动查询
    /// </summary>
    public class RptLotteryDrawQueryAppService : BaseReportAppService<RptLotteryDrawQueryDTO>
    {
        /// <summary>
        /// Settings reader for the API address, the test switch and the shop id; it is created in
        /// the constructor.
        /// </summary>
        protected ISysSettingService _sysSetSrv; 

        public RptLotteryDrawQueryAppService()
        {
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// The listing takes no filters, so conditions and time are ignored and the SQL below uses
        /// no parameters.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            return new List<SqlParameter>();
        }

        /// <summary>
        /// Every stored activity is selected, and the CASE expressions turn codes into display
        /// text: typeflag 2 gives 指定商品, onlineoroffline 0 gives 全部场景, and any unknown code gives an
        /// empty string. useflag is converted to bit because it is stored as the text "1" or "0".
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            return @"SELECT flow_id,Id,
                        case typeflag when 1 then '订单满金额' when 2 then '指定商品' else '' end as strTypeFlag,
                        fullmoney,starttime,endtime,num,
                        case onlineoroffline when 0 then '全部场景' when 1 then '线下消费' when 2 then '线上消费' else '' end as strOnlineOrOffline,
                        award_id,
                        case convert(bit,useflag) when 1 then '上架' when 0 then '下架' else '' end as strUseFlag,
                        num2,num3,num4,num5,num6,fullmoney2,fullmoney3,fullmoney4,fullmoney5,fullmoney6,
                        award_id2,award_id3,award_id4,award_id5,award_id6,shopid,award_name 
                    FROM t_wx_lottery_draw_info";
        }

        /// <summary>
        /// No totals SQL is supplied for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "flow_id";
        }
        /// <summary>
        /// 下载抽奖活动数据
        /// </summary>
        /// <param name="message">返回的提示信息</param>
        public bool DownloadLotteryDraw(ref string message)
        {
            string getUrl = string.Empty;//取得请求的URL
            string operation = "getawardorderinfo";//获取抽奖活动
            // A non-empty wsd_url wins. Otherwise member_code_test equal to exactly "true" selects
            // the StoresTestApiUrl app setting, and any other value selects StoresApiUrl. Every
            // branch appends OperAtion/C?operation=getawardorderinfo with no separator, so the
            // base address needs its own trailing slash.
            string wsdUrl = _sysSetSrv.GetSystemValByVarId("wsd_url", null, true); //获取网上订货接口地址配置项
            if (string.IsNullOrEmpty(wsdUrl))
            {
                if ("true".Equals(_sysSetSrv.GetSystemValByVarId("member_code_test", "false", true)))
                {
                    getUrl = string.Format(System.Configuration.ConfigurationManager.AppSettings["StoresTestApiUrl"] + "OperAtion/C?operation={0}", operation);
                }
                else
                {
                    getUrl = string.Format(System.Configuration.ConfigurationManager.AppSettings["StoresApiUrl"] + "OperAtion/C?operation={0}", operation);
                }
            }
            else
            {
                getUrl = string.Format("{0}OperAtion/C?operation={1}", wsdUrl, operation);
            }
            // Without a wx_shopid setting no request is made and the call fails with a message.
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", null, true);
            if (!string.IsNullOrEmpty(shopId))
            {
                try
                {
                    // The shop id is the only form field; it is posted as a UTF-8 urlencoded body,
                    // and the reply is read as one activity object in JSON.
                    string poststring = "shopid=" + shopId;

                    WebClient webClient = new WebClient();
                    webClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                    webClient.Encoding = Encoding.UTF8;
                    var json = webClient.UploadString(getUrl, "POST", poststring);

                    //对json中的Date类型重新格式化
                    string pattern = @"\\/Date\((?<date>\d+)\)\\/";
                    // The pattern matches the escaped \/Date(digits)\/ token as it appears in the
                    // raw text. Each token becomes a yyyy-MM-dd HH:mm:ss local time string that
                    // Json.NET can read into the DateTime? properties. A token with a sign or
                    // offset after the digits does not match and stays unchanged.
                    Regex r = new Regex(pattern);
                    MatchCollection matches = r.Matches(json);
                    string dateTime;
                    foreach (Match match in matches)
                    {
                        if (match.Success)
                        {
                            dateTime = match.Groups["date"].Value;
                            dateTime = ConvertStringToDateTime(dateTime).ToString("yyyy-MM-dd HH:mm:ss");
                            // Replace swaps every copy of the same token at once, so later
                            // identical matches find nothing left and change nothing.
                            json = json.Replace(match.Value, dateTime);
                        }
                    }
                    //将json反序列化
                    var rptDTO = JsonConvert.DeserializeObject<RptLotteryDrawQueryDTO>(json);
                    // The old activity is removed before the reply is checked, so a reply without
                    // an activity still clears the stored data once Save runs.
                    DeleteLotteryDraw();
                    if (rptDTO != null)
                    {
                        //原来库里有没有更新的数据
                        if (!rptDTO.id.HasValue)
                        {
                            message = "没有可更新的抽奖活动";
                            // A null id means the server had no activity; the deletions are
                            // committed and the call still reports success.
                            Repository.Save();
                            return true;
                        }
                        SaveLotteryDraw(rptDTO);
                    }
                    else
                    {
                        // A reply that deserializes to null, such as the JSON literal null, also
                        // just commits the deletions.
                        Repository.Save();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    // Failures in the request, the date conversion, the parse or the save all end
                    // here; the exception text becomes the message and nothing further is saved
                    // here.
                    message = ex.Message;
                    return false;
                }
            }
            else
            {
                message = "未开通微商店";
                return false;
            }
        }
        /// <summary>
        /// 清除原有数据
        /// </summary>
        private void DeleteLotteryDraw()
        {
            // Only the first activity row is taken, so the table is treated as holding at most one
            // activity. Its product rows are found by matching awardorder_id to that row's id, and
            // the caller commits the removals with Repository.Save.
            var rhy = Repository.t_wx_lottery_draw_info.FirstOrDefault();
            if (rhy != null)
            {
                var rhyId = rhy.id;
                var oldDetails = Repository.t_wx_relevance_info.Where(d => d.awardorder_id == rhyId).ToList();
                foreach (var oldDetail in oldDetails)
                {
                    Repository.Remove(oldDetail);
                }
                Repository.Remove(rhy);
            }
        }
        /// <summary>
        /// 时间戳转为C#格式时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        private DateTime ConvertStringToDateTime(string timeStamp)
        {
            // The epoch is moved from UTC to local time, so the result is local. Appending four
            // zeros turns milliseconds into 100-ns ticks: "1500" becomes 15000000 ticks, which is
            // 1.5 seconds after the epoch.
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            long lTime = long.Parse(timeStamp + "0000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow);
        }

        /// <summary>
        /// Adds the activity and, if there are any, all its product rows, then commits. Each
        /// product row keeps the awardorder_id it arrived with and is not linked to the new entity
        /// here.
        /// </summary>
        private void SaveLotteryDraw(RptLotteryDrawQueryDTO dto)
        {
            //创建抽奖活动实体
            t_wx_lottery_draw_info entity = CreateLotteryDrawEntity(dto);
            Repository.Add(entity);
            if (dto.lstProductDataDetail!=null && dto.lstProductDataDetail.Count>0)
            {
                List<t_wx_relevance_info> lstDetail = new List<t_wx_relevance_info>();
                foreach (var productDataDetail in dto.lstProductDataDetail)
                {
                     t_wx_relevance_info detailEntity = CreateLotteryDrawDetailEntity(productDataDetail);
                    lstDetail.Add(detailEntity);
                }
                Repository.Add(lstDetail);
            }
            Repository.Save();
        }

        private t_wx_lottery_draw_info CreateLotteryDrawEntity(RptLotteryDrawQueryDTO dto)
        {
            // A missing id, type, scene or count becomes 0, and missing times become today's date.
            // useflag true maps to "1", while false or null maps to "0", which matches the
            // convert(bit,...) test in the listing SQL. The money and award ids keep their null
            // values.
            var entity = new t_wx_lottery_draw_info
            {
                id = dto.id ?? 0,
                shopid = dto.shopid,
                award_name = dto.award_name,
                typeflag = dto.typeflag ?? 0,
                fullmoney = dto.fullmoney,
                starttime = dto.starttime??DateTime.Today,
                endtime = dto.endtime ?? DateTime.Today,
                num = dto.num??0,
                onlineoroffline = dto.onlineoroffline??0,
                award_id = dto.award_id,
                useflag = dto.useflag==true?"1":"0",
                num2 = dto.num2??0,
                num3 = dto.num3??0,
                num4 = dto.num4??0,
                num5 = dto.num5??0,
                num6 = dto.num6??0,
                fullmoney2 = dto.fullmoney2,
                fullmoney3 = dto.fullmoney3,
                fullmoney4 = dto.fullmoney4,
                fullmoney5 = dto.fullmoney5,
                fullmoney6 = dto.fullmoney6,
                award_id2 = dto.award_id2,
                award_id3 = dto.award_id3,
                award_id4 =  dto.award_id4,
                award_id5 = dto.award_id5,
                award_id6 = dto.award_id6
            };

            return entity;
        }

        private t_wx_relevance_info CreateLotteryDrawDetailEntity(RptLotteryDrawProductDataDTO dto)
        {
            // Only shop, item number and awardorder_id are set on the new record.
            var entity = new t_wx_relevance_info
            {
                shopid = dto.shopid,
                item_no = dto.item_no,
                awardorder_id = dto.awardorder_id
            };

            return entity;
        }
    }
}
