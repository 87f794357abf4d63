/*
 * Acts as the client for a remote license service and also provides the back-office login helpers.
 * Each private license method fills a LicenseRequest and sends it through LicenseV2Request. That
 * method resets the keys and address, AES-encrypts the JSON, posts it and deserializes the reply
 * envelope. Several callers then check the RSA signature, decrypt the inner Response<string> and
 * split its Data on tabs or CRLF. Most failures become a -1 or false return plus a message tagged
 * with a bracketed code, but the three string encrypt/decrypt helpers throw instead. The public
 * methods build on these: login checks, duplicate-login detection, settings lookups, and
 * lock-guarded price and rebate procedures.
 */
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Adm
{
    public partial class LogInAppService
    {
        /// <summary>
        /// Service address. LicenseInit rebuilds it from LicenseHelperV2Common.DB_HOST on every
        /// LicenseV2Request call, and HttpPost reads it afterwards. It stays empty until the first
        /// request.
        /// </summary>
        private string _url = string.Empty;

        /// <summary>
        /// Static AES key. It encrypts every outgoing request in HttpPost and decrypts most
        /// replies. OnlineRefreshSoftV2 is the exception: it decrypts with the dynamic session key
        /// instead.
        /// </summary>
        private string _BS_AESKEY = string.Empty;

        /// <summary>
        /// AES IV. It is paired with the static key and also with the dynamic key in
        /// OnlineRefreshSoftV2, so every decryption in this class uses this same IV.
        /// </summary>
        private string _BS_AESVOR = string.Empty;

        /// <summary>
        /// Public key text handed to every RSACheckContent call. It is null until LicenseInit runs.
        /// That is why each verifying method calls LicenseV2Request, which runs LicenseInit, before
        /// it reads this field.
        /// </summary>
        private StringBuilder _pubKeyPem = null;
        /// <summary>
        /// Five domain services, all created in the constructor and used only by the public login
        /// helpers.
        /// </summary>
        private ILogInService _logInSRV;
        private ILogInAreaService _logInAreaSRV;
        private IOperService _operSRV;
        private IOperGrantService _operGrantSRV;
        private IBranchService _branchSRV;
        /// <summary>
        /// Repository shared by all database work of this instance. GetProdPX and
        /// ValueCardAutoRebate also open a second repository, so their stored procedures run in a
        /// transaction separate from the flag update on this one.
        /// </summary>
        private EvmetorRepository _rep = new EvmetorRepository();
        /// <summary>
        /// Static, so GetProdPX is serialized across every instance in the process, not just within
        /// one object.
        /// </summary>
        private static object LOCKPX = new object();
        /// <summary>
        /// Static lock for ValueCardAutoRebate. It only serializes callers in this process; other
        /// processes are handled by the dirty-read flag inside the method.
        /// </summary>
        private static object LockRe = new object();


        /// <summary>
        ///     软加密2.0授权
        /// </summary>
        /// <param name="flag">此参数标识锁的请求模式 0：一站式模式（服务器自行判断是登录、交易验证还是运维请求MODULE_DLL插件进行验证）  1：只返回验证后的“明文”和“签名”给客户端 2：只验证锁模块插件,不自动升级锁模块插件，不返回“明文”和“签名”  3：只验证锁模块插件并自动升级锁模块插件，不返回“明文”和“签名”</param>
        /// <param name="tradeV">交易标识，自定义，生产环境必须传完整的交易标识</param>
        /// <param name="dynamicKey">动态通信校验密钥，登录前无动态校验密钥可传空</param>
        private int LoginSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // Cleared first so a successful call returns an empty message. The result is preset to
            // Failure with empty content so a caller that reads it after a -1 does not see stale
            // data.
            message = string.Empty;
            result = new LockOperResult<LockLoginResultData>
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData
                {
                    Content = string.Empty,
                    Sign = string.Empty
                }
            };
            try
            {
                // Data carries Db_V between "[*]" markers when that setting is non-empty, and is
                // empty otherwise. A null branchNo or operId throws on Trim, which the catch turns
                // into -1 with code 9010.
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestLoginV2,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = string.IsNullOrEmpty(LicenseHelperV2Common.Db_V) ? "" : "[*]" + LicenseHelperV2Common.Db_V + "[*]"
                };
                Logger.LogNew(string.Format("LoginSoftV2  Begin  operId:{0} branchNo :{1} flag:{3}   para:{2}", operId, branchNo, JsonConvert.SerializeObject(dataReq), flag));
                var dataResp = LicenseV2Request(dataReq);
                // With flag 1 the still-encrypted content and its signature are copied out without
                // verification or decryption, and the method returns 0 even when dataResp.Code
                // reports a failure. The caller must check result.Code and verify the content
                // itself. The dynamic-key update further down never runs for flag 1.
                if (dataReq.Flag == 1)
                {
                    result.Code = (LockOperResultCode)dataResp.Code;
                    result.Message = dataResp.Message ?? string.Empty;
                    result.Version = dataResp.Version;
                    result.Data.Content = dataResp.Data.Content;
                    result.Data.Sign = dataResp.Data.Sign;

                    Logger.LogNew(string.Format("LoginSoftV2  POS End  operId:{0} branchNo :{1} flag:{3}   result:{2}", operId, branchNo, JsonConvert.SerializeObject(result), flag));

                    return 0;
                }
                // The signature is checked over the encrypted content using GB2312 text and SHA1.
                // Only after it passes is the content decrypted with the static key. A false
                // result goes to the else branch, which throws and ends as -1.
                if (SignatureTool.RSACheckContent(dataResp.Data.Content, dataResp.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    var retContent = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    Logger.LogNew(string.Format("LoginSoftV2  End  operId:{0} branchNo :{1} flag:{3}   result2 length:{2}", operId, branchNo, (retContent ?? string.Empty).Length, flag));
                    var response = JsonConvert.DeserializeObject<Response<string>>(retContent);
                    // A reply that decrypts to nothing, or to the JSON literal null, deserializes
                    // to null and is rejected here rather than failing later on response.Data.
                    if (response == null) throw new LicHelperException("服务返回的信息异常！");

                    result.Code = (LockOperResultCode)response.Code;
                    result.Message = response.Message ?? string.Empty;
                    result.Version = response.Version;
                    // Data must hold at least 14 tab-separated fields: 0 timestamp, 1 branch, 2
                    // operator, 3 product id, 4 dynamic key, 5 lock state, 6 lock type, 7 to 13
                    // the lock, serial, date, control, registration and customer values. With
                    // fewer fields an IndexOutOfRangeException is thrown, and the caller sees it
                    // as -1.
                    var retTxt = response.Data.Split('\t');
                    // The timestamp must match "yyyy-MM-dd HH:mm:ss" exactly; any other layout
                    // throws FormatException. It is compared against local time, so the two clocks
                    // must agree.
                    var time = DateTime.ParseExact(retTxt[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var timeSpan = DateTime.Now - time;
                    // Math.Abs makes the 45-minute window symmetric. A reply stamped 50 minutes
                    // before or after local time is rejected, while one 44 minutes off is
                    // accepted.
                    if (Math.Abs(timeSpan.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }
                    var retProductId = 0;
                    var retBranchNo = retTxt[1];
                    var retOperId = retTxt[2];
                    // An unparsable product id stays 0. It then fails the product check below
                    // unless LicenseHelperV2Common.ProductId is also 0.
                    int.TryParse(retTxt[3], out retProductId);
                    // Branch and operator are compared case-insensitively against the trimmed
                    // values that were sent. Any mismatch, or a different product id, throws, so a
                    // reply meant for another login is never applied.
                    if (!retBranchNo.Equals(dataReq.BranchNo.Trim(), StringComparison.CurrentCultureIgnoreCase) || !retOperId.Equals(dataReq.OperId.Trim(), StringComparison.CurrentCultureIgnoreCase) || retProductId != dataReq.ProductId)
                    {
                        throw new LicHelperException("服务返回的登录数据异常");
                    }
                    result.Data.DynamicKey = retTxt[4];
                    var lockState = 0;
                    var lockType = 0;
                    // Unparsable state or type text becomes 0 and is cast to the enum as is; no
                    // range check is made.
                    int.TryParse(retTxt[5], out lockState);
                    int.TryParse(retTxt[6], out lockType);
                    result.Data.State = (LockState)lockState;
                    result.Data.Type = (LockType)lockType;
                    result.Data.LockNo = retTxt[7];
                    result.Data.SerialNo = retTxt[8];
                    result.Data.SysNewDate = retTxt[9];
                    result.Data.ControlIdentification = retTxt[10];
                    result.Data.RegNum = retTxt[11];
                    result.Data.BranchRegNum = retTxt[12];
                    result.Data.Customer = retTxt[13];
                    // The dynamic key is replaced with "******" only for the log line and restored
                    // straight after. It is left empty when empty, so the log still shows whether
                    // a key was issued.
                    var keyForLog = result.Data.DynamicKey;
                    result.Data.DynamicKey = string.IsNullOrEmpty(keyForLog) ? keyForLog : "******";
                    Logger.LogNew(string.Format("LoginSoftV2  End  operId:{0} branchNo :{1} flag:{3}   result3:{2}", operId, branchNo, JsonConvert.SerializeObject(result), flag));
                    result.Data.DynamicKey = keyForLog;
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }
                // Runs only after a verified non-flag-1 reply. The shared static key and its
                // database copy (via DbDynamicKey) are rewritten only when the new key is
                // non-empty and differs. This avoids a database write on every login that returns
                // the same key.
                if (!String.IsNullOrEmpty(result.Data.DynamicKey))
                {
                    //动态密钥更新
                    string dyk = LicenseHelperV2Common.DynamicKey;

                    //不相等，则修改
                    if (!dyk.Equals(result.Data.DynamicKey))
                    {
                        LicenseHelperV2Common.DynamicKey = result.Data.DynamicKey;
                        LicenseHelperV2Common.DbDynamicKey(result.Data.DynamicKey);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a bad signature, a stale timestamp, mismatched
                // identity, short Data or transport errors, collapses to -1. The message gets the
                // [9010] prefix followed by the exception text.
                message = "请求许可服务异常[9010]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        ///     API 软加密2.0 在线更新（登录后定时请求此API可以实现在线更新）
        /// </summary>
        /// <param name="flag">此参数标识锁的请求模式 0：一站式模式（服务器自行判断是登录、交易验证还是运维请求MODULE_DLL插件进行验证）  1：只返回验证后的“明文”和“签名”给客户端 2：只验证锁模块插件,不自动升级锁模块插件，不返回“明文”和“签名”  3：只验证锁模块插件并自动升级锁模块插件，不返回“明文”和“签名”</param>
        /// <param name="tradeV">交易标识，自定义，生产环境必须传完整的交易标识</param>
        /// <param name="dynamicKey">动态通信校验密钥，POS端无此登录动态密钥参数可传空</param>
        private int OnlineRefreshSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // The message is not cleared in this method, so text the caller already holds survives
            // a successful call. IsOnline starts false and only becomes true in the flag-0 parse
            // below.
            result = new LockOperResult<LockLoginResultData>
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData
                {
                    IsOnline = false,
                    Content = string.Empty,
                    Sign = string.Empty
                }
            };
            try
            {
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestOnLineV2,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = string.Empty
                };
                var dataResp = LicenseV2Request(dataReq);
                // The signature is verified before any decryption. An unsigned or tampered reply
                // throws and returns -1 with code 9011.
                if (SignatureTool.RSACheckContent(dataResp.Data.Content, dataResp.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    var retContent = string.Empty;
                    Response<string> response = null;
                    try
                    {
                        //当flag==0时 dynamicKey可以为传空
                        if (String.IsNullOrEmpty(dynamicKey) && dataReq.Flag == 0)
                        {
                            dynamicKey = LicenseHelperV2Common.DynamicKey;
                        }
                        retContent = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", dynamicKey, _BS_AESVOR);
                        // Text missing either the quoted "Code" or "Data" key is not deserialized,
                        // so response stays null.
                        if (retContent.IndexOf("\"Code\"") >= 0 && retContent.IndexOf("\"Data\"") >= 0)
                            response = JsonConvert.DeserializeObject<Response<string>>(retContent);
                    }
                    catch
                    {

                    }
                    // Decryption and parse errors are swallowed by the empty catch above. In that
                    // case the method still returns 0, with result.Code Failure and IsOnline
                    // false, so callers must read the result, not the return value.
                    if (response != null)
                    {
                        result.Code = (LockOperResultCode)response.Code;
                        result.Message = response.Message ?? string.Empty;
                        result.Version = response.Version;
                        // Flag 1 hands back the raw signed content, as LoginSoftV2 does. The inner
                        // fields are not checked.
                        if (dataReq.Flag == 1)
                        {
                            result.Data.Content = dataResp.Data.Content;
                            result.Data.Sign = dataResp.Data.Sign;
                        }
                        else
                        {
                            // Expects fields 0 timestamp, 1 branch, 2 operator, 3 product id and 4
                            // online mark. An identity mismatch does not throw as it does in
                            // LoginSoftV2; it only leaves IsOnline false. Field 4 must be exactly
                            // "Y", and a lowercase "y" counts as offline. A stale timestamp still
                            // throws and gives -1.
                            var retTxt = response.Data.Split('\t');
                            var time = DateTime.ParseExact(retTxt[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                            var timeSpan = DateTime.Now - time;
                            if (Math.Abs(timeSpan.TotalMinutes) > 45)
                            {
                                throw new LicHelperException("服务返回的数据超时无效");
                            }
                            var retProductId = 0;
                            var retBranchNo = retTxt[1];
                            var retOperId = retTxt[2];
                            int.TryParse(retTxt[3], out retProductId);
                            result.Data.IsOnline = retBranchNo.Equals(dataReq.BranchNo.Trim(), StringComparison.CurrentCultureIgnoreCase) && retOperId.Equals(dataReq.OperId.Trim(), StringComparison.CurrentCultureIgnoreCase) && retProductId == dataReq.ProductId && retTxt[4].Equals("Y");
                        }
                    }
                }
                else
                {
                    throw new LicHelperException("服务返回的数据验签失败");
                }
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9011]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        ///     退出登录（注意：后台修改信息退出登陆，锁模块会重置）
        /// </summary>
        /// <param name="flag">此参数标识锁的请求模式 0：一站式模式（服务器自行判断是登录、交易验证还是运维请求MODULE_DLL插件进行验证）  1：只返回验证后的“明文”和“签名”给客户端 2：只验证锁模块插件,不自动升级锁模块插件，不返回“明文”和“签名”  3：只验证锁模块插件并自动升级锁模块插件，不返回“明文”和“签名”</param>
        /// <param name="tradeV">交易标识，自定义，生产环境必须传完整的交易标识</param>
        /// <param name="dynamicKey">动态通信校验密钥，后台无此登录动态密钥参数可传空</param>
        private int LogoutSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // The result starts with default values, not the Failure preset used elsewhere. The
            // reply has no signature check and is decrypted with the static key.
            result = new LockOperResult<LockLoginResultData>();
            try
            {
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestLogout,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = sysGuid,
                    Data = string.Empty
                };

                var dataResp = LicenseV2Request(dataReq);
                dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                // A non-zero inner code is turned into an exception carrying the server's message.
                // The caller therefore receives that text behind the [9012] prefix, with the
                // result left at its defaults.
                if (response.Code != 0) throw new LicHelperException(response.Message);
                result.Code = (LockOperResultCode)response.Code;
                result.Message = response.Message;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9012]:" + ex.Message;
                return -1;
            }
            return 0;
        }

        /// <summary>
        ///     许可在线用户列表（注意：此API的调用是通过后台操作流程的）
        /// </summary>
        /// <param name="queryBranchNo">查询机构</param>
        /// <param name="queryOperId">查询操作员</param>
        /// <param name="tradeV">交易标识</param>
        private List<OnlineUser> OnlineListSoftV2(string tradeV, ref string message, string queryBranchNo = "",
            string queryOperId = "")
        {
            var data = new List<OnlineUser>();
            try
            {
                // The query runs under the fixed branch "0000" and operator "1001". The optional
                // filters are tab-joined in Data, so two empty filters send a single tab. A null
                // filter throws on Trim and ends in the catch.
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestPrint,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = queryBranchNo.Trim() + "\t" + queryOperId.Trim()
                };
                // ListOnline already throws when the inner code is non-zero, so such failures
                // reach the catch below with the server's message behind the [9013] prefix.
                var dataResp = ListOnline(dataReq);
                if (dataResp.Code == 0)
                {
                    // Rows are split on "\n" and fields on tabs. Rows with fewer than 10 fields,
                    // such as an empty trailing row, are skipped. Field 0 is never read.
                    var listData = dataResp.Data.Split(new[] { "\n" }, StringSplitOptions.None);
                    var rowNumber = 1;
                    foreach (var user in listData)
                    {
                        var u = user.Split(new[] { "\t" }, StringSplitOptions.None);
                        if(u.Length > 9)
                        {
                            // Field meanings: 3 web flag, 4 POS flag, 5 web time, 6 POS time, 7
                            // web guid, 8 POS guid, 9 kz flag. "1" means online and is shown as
                            // "是", anything else as "---". The guid comes from field 7 when web is
                            // online, otherwise from field 8.
                            var onlineUser = new OnlineUser
                            {

                                row_number = rowNumber.ToString(),
                                branch_no = u[1],
                                oper_id = u[2],
                                web_online = u[3] == "1" ? "是" : "---",
                                pos_online = u[4] == "1" ? "是" : "---",
                                web_time = u[3] == "1" ? u[5] : "---",
                                pos_time = u[4] == "1" ? u[6] : "---",
                                guid = u[3] == "1" ? u[7] : u[8],
                                kz_online = u[9] == "1" ? "是" : "---"
                            };

                            //如果WEB与POS同时登录，要把其拆分开
                            if (u[3] == "1" && u[4] == "1")
                            {
                                onlineUser.pos_online = "---";
                                onlineUser.pos_time = "---";
                                onlineUser.kz_online = "---";

                                data.Add(new OnlineUser
                                {
                                    row_number = (++rowNumber).ToString(),
                                    branch_no = u[1],
                                    oper_id = u[2],
                                    web_online = "---",
                                    pos_online = u[4] == "1" ? "是" : "否",
                                    web_time = "---",
                                    pos_time = u[6],
                                    guid = u[8],
                                    kz_online = u[9] == "1" ? "是" : "否"
                                });
                            }
                            // A row with only one kind of login takes a single number. For
                            // example, 1 becomes 2 for the next row.
                            rowNumber++;
                            data.Add(onlineUser);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(dataResp.Message))
                    {
                        message = dataResp.Message;
                    }
                    else
                    {
                        message = "查询失败！";
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the rows added so far are still returned, which is usually none
                // because the request comes before parsing. Callers can detect failure only
                // through the message.
                message = "请求许可服务异常[9013]:" + ex.Message;
            }
            return data;
        }

        /// <summary>
        ///     租金授权信息获取API
        /// </summary>
        /// <param name="flag">此参数标识锁的请求模式 0：一站式模式（服务器自行判断是登录、交易验证还是运维请求MODULE_DLL插件进行验证）  1：只返回验证后的“明文”和“签名”给客户端 2：只验证锁模块插件,不自动升级锁模块插件，不返回“明文”和“签名”  3：只验证锁模块插件并自动升级锁模块插件，不返回“明文”和“签名”</param>
        /// <param name="tradeV">交易标识，自定义，生产环境必须传完整的交易标识</param>
        /// <param name="dynamicKey">动态通信校验密钥，登录前无动态校验密钥可传空</param>
        private int GrantInfoSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockGrantResultData> result, ref string message)
        {
            try
            {
                // Logged before the result is assigned. If logging throws, the result keeps
                // whatever the caller passed in.
                Logger.LogNew(string.Format("GrantInfoSoftV2  Begin  operId:{0} branchNo :{1}  ", operId, branchNo));
                result = new LockOperResult<LockGrantResultData>
                {
                    Code = LockOperResultCode.Failure,
                    Data = new LockGrantResultData(),
                    Message = string.Empty
                };

                // Flag is always 0 and SysGuid always empty here, whatever the caller passed. For
                // example, CheckPOSLoginStatus passes flag 1 but the request still carries 0.
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestGrantInfoV2,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo.Trim(),
                    OperId = operId.Trim(),
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = string.Empty
                };

                var dataResp = LicenseV2Request(dataReq);
                if (SignatureTool.RSACheckContent(dataResp.Data.Content, dataResp.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    Logger.LogNew(string.Format("GrantInfoSoftV2  End  operId:{0} branchNo :{1}  \r\n result: {2}", operId, branchNo, dataResp.Data.Content));
                    var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);

                    result.Code = (LockOperResultCode)response.Code;
                    result.Message = response.Message;
                    // Data is split into CRLF lines: 0 lock no, 1 serial, 2 state text, 3 client
                    // count, 4 customer, 5 area, 6 register date, 7 purchase date, 8 agent, 9
                    // branch count, 10 demo text. With fewer than 11 lines the data fields stay at
                    // their defaults, yet 0 is still returned with the server's code.
                    var retTxt = Regex.Split(response.Data, @"\r\n", RegexOptions.IgnoreCase);
                    if (retTxt.Length >= 11)
                    {
                        var noClientNumber = 0;
                        var branchNumber = 0;
                        int.TryParse(retTxt[3], out noClientNumber);
                        int.TryParse(retTxt[9], out branchNumber);
                        result.Data.LockNo = retTxt[0];
                        result.Data.SerialNo = retTxt[1];
                        result.Data.State = retTxt[2].Equals("注册") ? LockState.Registered : LockState.UnRegistered;
                        result.Data.ClientNumber = noClientNumber;
                        result.Data.Customer = retTxt[4];
                        result.Data.Area = retTxt[5];
                        result.Data.RegisterDate = retTxt[6];
                        result.Data.PurchaseDate = retTxt[7];
                        result.Data.Agent = retTxt[8];
                        result.Data.BranchNumber = branchNumber;
                        result.Data.IsDemo = retTxt[10].Equals("演示锁");
                    }
                    return 0;
                }

                // A failed signature check throws into the catch. That catch logs the full
                // exception and reaches the -1 at the end, the only path that returns -1.
                throw new LicHelperException("服务返回的数据验签失败");
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9014]:" + ex.Message;
                Logger.LogNew(string.Format("GrantInfoSoftV2  Error  operId:{0} branchNo :{1}  \r\n err: {2}", operId, branchNo, ex.ToString()));
            }
            return -1;
        }

        /// <summary>
        ///     已登录用户强制踢出下线（注意：此API的调用通过后台操作，在线列表中被踢出下线的用户需要在2分钟左右时间定时请求在线更新API才能更新已被踢出下线状态）
        /// </summary>
        /// <param name="outOperId">被踢出操作员</param>
        /// <param name="outBranchNo">被踢出机构</param>
        /// <param name="outFlag">在线类型（0：WEB在线，1：POS在线）</param>
        /// <param name="tradeV">交易标识</param>
        private bool ForceOutSoftV2(string sysGuid, string outOperId, string outBranchNo, int outFlag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                // The call acts under the fixed identity "0000"/"1001". The target is tab-joined
                // as branch, operator and outFlag, for example "0001\t1002\t1" to drop a POS
                // session. The reply has no signature check.
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestForciblyOut,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = outBranchNo.Trim() + "\t" + outOperId.Trim() + "\t" + outFlag
                };
                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线  Begin  operId:{0} branchNo :{1} flag:{3}   para:{2}", outOperId, outBranchNo, JsonConvert.SerializeObject(dataReq), outFlag));
                var dataResp = LicenseV2Request(dataReq);
                dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);

                // The whole decrypted reply is serialized into the log before its code is checked.
                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线结束  End  operId:{0} branchNo :{1} flag:{3}   result:{2}", outOperId, outBranchNo, JsonConvert.SerializeObject(dataResp), outFlag));
                var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                // Returns true only for inner code 0. Any other code, or any exception, logs the
                // error, sets a [9015] message and returns false. The result parameter is never
                // touched.
                if (response.Code != 0)
                {
                    throw new LicHelperException(response.Message);
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogNew(string.Format("ForceOutSoftV2 开始踢人下线发生异常：{0}", ex.ToString()));
                message = "请求许可服务异常[9015]:" + ex.Message;
            }
            return false;
        }

        /// <summary>
        ///     许可版本API（使用许可锁的系统，用来查看用的是哪个版本的许可插件）
        /// </summary>
        /// <param name="flag">此参数标识锁的请求模式 0：一站式模式（服务器自行判断是登录、交易验证还是运维请求MODULE_DLL插件进行验证）  1：只返回验证后的“明文”和“签名”给客户端 2：只验证锁模块插件,不自动升级锁模块插件，不返回“明文”和“签名”  3：只验证锁模块插件并自动升级锁模块插件，不返回“明文”和“签名”</param>
        /// <param name="tradeV">交易标识，自定义，传完整的交易标识。</param>
        private int LicenseVersionSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                result = new LockOperResult<LockLoginResultData>
                {
                    Code = LockOperResultCode.Failure,
                    Data = new LockLoginResultData(),
                    Message = string.Empty
                };
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestVersion,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = string.Empty
                };

                var dataResp = LicenseV2Request(dataReq);
                // The default version is kept when decryption fails, when parsing fails, or when
                // Data is blank or null. Those inner errors are swallowed, so Success and 0 are
                // still returned. Only a failed request yields -1.
                var liceseVersion = "1.0.0.0";
                try
                {
                    dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                    if (!String.IsNullOrEmpty(response.Data.Trim()))
                    {
                        liceseVersion = response.Data.Trim();
                    }
                }
                catch
                {

                }
                result.Code = LockOperResultCode.Success;
                result.Message = string.Empty;
                result.Data.Content = liceseVersion;
                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9016]:" + ex.Message;
            }
            return -1;
        }

        /// <summary>
        ///     注册(如果客户端是演示锁是不能注册的)
        /// </summary>
        private int RegisterSoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            // The result is reset before the try, so a caller sees default values even when the
            // request fails.
            result = new LockOperResult<LockLoginResultData>();
            try
            {
                // The payload is "1", a CRLF, then the trimmed sysGuid. The outer envelope's code
                // and message are copied without decryption or a signature check, and 0 is
                // returned even when that code reports failure.
                var data = sysGuid;
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestRegistered,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = "0000",
                    OperId = "1001",
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = "1" + "\r\n" + data.Trim()
                };

                var dataResp = LicenseV2Request(dataReq);

                result.Code = (LockOperResultCode)dataResp.Code;
                result.Message = dataResp.Message;
                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9017]:" + ex.Message;
            }
            return -1;
        }

        /// <summary>
        ///     重新注册
        /// </summary>
        private int DelaySoftV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                var data = sysGuid;
                // Unlike registration, the payload is the bare trimmed sysGuid, and branch and
                // operator are sent untrimmed. The result is only assigned after the request
                // succeeds, so on failure the caller's previous result object is left as it was.
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestDelay,
                    ProductId = LicenseHelperV2Common.ProductId,
                    BranchNo = branchNo,
                    OperId = operId,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = 0,
                    SysGuid = string.Empty,
                    Data = data.Trim()
                };

                var dataResp = LicenseV2Request(dataReq);

                result = new LockOperResult<LockLoginResultData>();
                result.Code = (LockOperResultCode)dataResp.Code;
                result.Message = dataResp.Message;
                return 0;
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9018]:" + ex.Message;
            }
            return -1;
        }

        /// <summary>
        ///     增值功能检测
        /// </summary>
        private int ValueAddedFunV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            try
            {
                // sysGuid carries the function code and operId a second value, tab-joined.
                // ProductId is not set, so the request carries that property's default.
                var v1 = sysGuid.Trim();
                var v2 = operId.Trim();
                var data = v1 + "\t" + v2;
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    BranchNo = branchNo.Trim(),
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = data
                };
                // Code "24" switches the request id to iRequestCheckFaceRecognitionV2. The payload
                // becomes the untrimmed branchNo plus the operator value.
                if (v1 == "24")
                {
                    dataReq.RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2;
                    dataReq.Data = branchNo + "\t" + v2;
                }
                var dataResp = LicenseV2Request(dataReq);

                if (SignatureTool.RSACheckContent(dataResp.Data.Content, dataResp.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                    var retTxt = response.Data.Split('\t');
                    var time = DateTime.ParseExact(retTxt[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var timeSpan = DateTime.Now - time;
                    if (Math.Abs(timeSpan.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }
                    // Field 1 must be exactly "true" for 0. A denial returns -1 with an empty
                    // message, while errors return -1 with a [9019] message, so the message is the
                    // only way to tell them apart.
                    return retTxt[1].Equals("true") ? 0 : -1;
                }


                throw new LicHelperException("服务返回的数据验签失败");
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9019]:" + ex.Message;
            }
            return -1;
        }

        /// <summary>
        ///     增值功能检测
        /// </summary>
        private int AddedFunCheckV2(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>()
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                var v1 = sysGuid.Trim();
                var v2 = operId.Trim();
                var data = v1 + "\t" + v2;
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestCheckFunValueV2,
                    BranchNo = branchNo.Trim(),
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = data
                };
                if (v1 == "24")
                {
                    dataReq.RequId = LicenseRequestId.iRequestCheckFaceRecognitionV2;
                    dataReq.Data = branchNo + "\t" + v2;
                }
                var dataResp = LicenseV2Request(dataReq);

                // Flag 1 returns 0 with the raw signed content while result.Code stays Failure.
                // The caller must verify the content itself; no access decision is made here.
                if (dataReq.Flag == 1)
                {
                    result.Data.Content = dataResp.Data.Content;
                    result.Data.Sign = dataResp.Data.Sign;
                    return 0;
                }

                if (SignatureTool.RSACheckContent(dataResp.Data.Content, dataResp.Data.Sign, _pubKeyPem.ToString(), "GB2312", "SHA1", false))
                {
                    dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                    var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                    var retTxt = response.Data.Split('\t');
                    var time = DateTime.ParseExact(retTxt[0], "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
                    var timeSpan = DateTime.Now - time;
                    if (Math.Abs(timeSpan.TotalMinutes) > 45)
                    {
                        throw new LicHelperException("服务返回的数据超时无效");
                    }
                    // Same timestamp window and "true" test as ValueAddedFunV2. Here the caller
                    // also receives an initialized result whose Code stays Failure even when 0 is
                    // returned.
                    return retTxt[1].Equals("true") ? 0 : -1;
                }
                throw new LicHelperException("服务返回的数据验签失败");
            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9020]:" + ex.Message;
            }
            return -1;
        }

        private int LicenseEncryptString(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>()
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                // The text to encrypt travels in the dynamicKey parameter. Null becomes empty and
                // is trimmed.
                var v1 = dynamicKey ?? string.Empty;
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestEncryptStr2020,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = v1.Trim()
                };
                var dataResp = LicenseV2Request(dataReq);
                // The outer envelope code is checked before decryption and the inner code after
                // it. Either failure throws.
                if (dataResp.Code != 0) throw new ApplicationException(dataResp.Message);
                dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                if (response == null) throw new ApplicationException("服务返回数据异常");
                if (response.Code != 0) throw new ApplicationException(dataResp.Message);
                result.Data.Content = response.Data;
                result.Code = LockOperResultCode.Success;
                return 0;
            }
            catch (Exception ex)
            {
                // Unlike the other license methods, this one never returns -1. Every failure is
                // rethrown as LicHelperException with the [9021] text and the cause as inner
                // exception, and message is never set, so callers need their own catch.
                throw new LicHelperException("请求许可服务异常[9021]:", ex);
            }
        }

        private int LicenseDecryptString(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>()
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                // Mirror of LicenseEncryptString, with iRequestDecryptStr2020 and code 9022. The
                // text to decrypt arrives in dynamicKey, with null treated as empty.
                var v1 = dynamicKey ?? string.Empty;
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestDecryptStr2020,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = v1.Trim()
                };
                var dataResp = LicenseV2Request(dataReq);
                if (dataResp.Code != 0) throw new ApplicationException(dataResp.Message);
                dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                if (response == null) throw new ApplicationException("服务返回数据异常");
                if (response.Code != 0) throw new ApplicationException(dataResp.Message);
                result.Data.Content = response.Data;
                result.Code = LockOperResultCode.Success;
                return 0;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常[9022]:", ex);
            }
        }

        private int LicenseBatchDecryptStr(string sysGuid, string operId, string branchNo, int flag, string tradeV, string dynamicKey, ref LockOperResult<LockLoginResultData> result, ref string message)
        {
            result = new LockOperResult<LockLoginResultData>()
            {
                Code = LockOperResultCode.Failure,
                Message = string.Empty,
                Data = new LockLoginResultData()
            };
            try
            {
                // No null guard here: a null dynamicKey throws on Trim, and the catch wraps that
                // as LicHelperException [9023].
                var v1 = dynamicKey.Trim();
                var dataReq = new LicenseRequest
                {
                    RequId = LicenseRequestId.iRequestDecryptBatchAmt,
                    BranchNo = string.Empty,
                    OperId = string.Empty,
                    DbName = LicenseHelperV2Common.DB_NAME,
                    Flag = flag,
                    SysGuid = string.Empty,
                    Data = v1
                };
                var dataResp = LicenseV2Request(dataReq);
                if (dataResp.Code != 0) throw new ApplicationException(dataResp.Message);
                dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
                var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
                if (response == null) throw new ApplicationException("许可服务返回数据异常");
                if (response.Code != 0) throw new ApplicationException(dataResp.Message);
                result.Data.Content = response.Data;
                result.Code = LockOperResultCode.Success;
                return 0;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常[9023]:", ex);
            }
        }

        /// <summary>
        /// 判断授权许可版本是否低于最低要求版本
        /// </summary>
        private bool IsLicenseVersionLower(ref string message)
        {
            try
            {
                LockOperResult<LockLoginResultData> result = null;
                string retV = string.Empty;
                // A fresh guid and the fixed "1001"/"0000" identity are used. If the request
                // fails, retV stays empty and the message carries [9016].
                if (0 == LicenseVersionSoftV2(Guid.NewGuid().ToString(), "1001", "0000", 0, "", "", ref result, ref message))
                {
                    retV = result.Data.Content;
                }
                // An empty version, including the failed-request case, counts as lower and returns
                // true.
                if (String.IsNullOrEmpty(retV)) return true;//老授权使用的版本

                Version ver = new Version();
                // An unparsable version string also counts as lower.
                if (!Version.TryParse(retV, out ver)) return true;

                Version minVer = new Version();
                // When MIN_V does not parse, TryParse sets minVer to null. Version.CompareTo(null)
                // is positive, so the method then returns false.
                Version.TryParse(LicenseHelperV2Common.MIN_V, out minVer);

                return ver.CompareTo(minVer) < 0;

            }
            catch (Exception ex)
            {
                message = "请求许可服务异常[9025]:" + ex.Message;
                return false;
            }
        }

        #region 工具类

        /// <summary>
        ///     初始化
        /// </summary>
        private void LicenseInit()
        {
            // 软加密2.0许可锁HTTP请求API地址：http://软加密DB数据库IP:15150/check/lsv2
            _url = "http://" + LicenseHelperV2Common.DB_HOST + ":15150/check/lsv2";

            _BS_AESKEY = "<AES_KEY>";//客户端 AES密钥
            _BS_AESVOR = "<AES_IV>";//客户端 AES偏移位

            //公钥 pubKeyPem
            _pubKeyPem = new StringBuilder();
            // The four fragments are appended in order into a fresh builder on every call, so
            // repeated calls never grow the key text.
            _pubKeyPem.Append("MIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDfQAa/oZekBwCjjUMtx8EP/Xrx");
            _pubKeyPem.Append("17EV5hfc4MooWa7v+TFGf12qhAJxA+CAZ9eHXXqpUSHdiveB2o+mBm3LI1sVPVBN");
            _pubKeyPem.Append("R7rXs5eBbtUwORg+c4mpLh6CsQ0c9c33I7kp+5g7PxbzbyrhWbyDn82WY4Uhc+8R");
            _pubKeyPem.Append("vj8ph7DJl7FJQz5MHQIDAQAB");
        }

        /// <summary>
        ///     请求许可服务
        /// </summary>
        /// <param name="dataReq">请求参数数据对象</param>
        private Response<DataContent> LicenseV2Request(LicenseRequest dataReq)
        {
            try
            {
                // Re-initialized on every request, so the address follows any change to DB_HOST. A
                // reply that deserializes to null is returned as null, and the callers' own try
                // blocks then fail on dataResp.Data.
                LicenseInit();
                var dataReqJson = JsonConvert.SerializeObject(dataReq);
                // Always sends signed=false, so the JSON is encrypted with the static key inside
                // HttpPost.
                var respJson = HttpPost(dataReqJson, false);
                var dataResp = JsonConvert.DeserializeObject<Response<DataContent>>(respJson);
                return dataResp;
            }
            catch (Exception ex)
            {
                throw new LicHelperException("请求许可服务异常", ex);
            }
        }

        /// <summary>
        ///     请求服务对象
        /// </summary>
        /// <param name="dataReqJson">请求服务参数</param>
        /// <param name="signed">false:未加密，true:已加密</param>
        private string HttpPost(string dataReqJson, bool signed = false)
        {
            var cont = string.Empty;
            // signed=true means the text is already encrypted and is sent as is. Otherwise it is
            // AES-encrypted with the static key in GB2312.
            if (signed)
            {
                cont = dataReqJson;
            }
            else
            {
                cont = SignatureTool.AESEncrypt(dataReqJson, "GB2312", _BS_AESKEY, _BS_AESVOR);
            }
            // The encrypted text travels inside an envelope with Version "1.0.0" and a single
            // Content field, serialized once more as JSON.
            var reqMsg = new Request<Default>
            {
                Version = "1.0.0",
                Data = new Default
                {
                    Content = cont
                }
            };

            cont = JsonConvert.SerializeObject(reqMsg);
            string retMsg;
            try
            {
                // Any exception from the first post triggers exactly one retry with the same body.
                // A second failure propagates to LicenseV2Request, which wraps it.
                retMsg = LicenseHelperV2Common.Post(_url, cont);
            }
            catch
            {
                retMsg = LicenseHelperV2Common.Post(_url, cont);
            }
            return retMsg;
        }

        /// <summary>
        ///     已登录许可在线列表
        /// </summary>
        private Response<string> ListOnline(LicenseRequest dataReq)
        {
            // No signature check is made on this reply. A non-zero inner code throws with the
            // server message, so a returned response always has code 0.
            var dataResp = LicenseV2Request(dataReq);
            dataResp.Data.Content = SignatureTool.AESDecrypt(dataResp.Data.Content, "GB2312", _BS_AESKEY, _BS_AESVOR);
            var response = JsonConvert.DeserializeObject<Response<string>>(dataResp.Data.Content);
            if (response.Code != 0)
            {
                throw new LicHelperException(response.Message);
            }
            return response;
        }

        #endregion

        public LogInAppService()
        {
            // Two separate LoginService instances are created, one used as ILogInService and one
            // as ILogInAreaService.
            _logInSRV = new LoginService();
            _logInAreaSRV = new LoginService();
            _operSRV = new OperService();
            _operGrantSRV = new OperGrantService();
            _branchSRV = new BranchService();
        }

        public AuthResult CheckUIdAndPwd(string uId, string uPwd, bool IsMobile = false)
        {
            AuthResult authResult = _logInSRV.Authentication(uId, uPwd, IsMobile);
            return authResult;
        }

        public DCLogoDTO GetOperationTVLogo()
        {
            DCLogoDTO dto = new DCLogoDTO();

            // Missing settings come back as empty strings. Both branches return the same object,
            // filled or not.
            dto.LogoPath = GetSystemValByVarId("oper_cen_logo", "");
            dto.LogoName = GetSystemValByVarId("oper_cen_name", "");
            if (!String.IsNullOrEmpty(dto.LogoPath) && !String.IsNullOrEmpty(dto.LogoName))
            {
                return dto;
            }

            return dto;
        }

        /// <summary>
        /// 后台登录的权限检测
        /// </summary>
        public AuthResult CheckUIdAndPwdForAdmLogin(string uId, string uPwd)
        {
            AuthResult authResult = _logInSRV.AuthenticationForAdmLogin(uId, uPwd);
            return authResult;
        }

        public AuthResult CheckMac(AuthResult authResult, string mac)
        {
            return _logInSRV.CheckLocalMac(authResult, mac);
        }

        public bool NewMac(string macName, string macStr, string userId, string reMark)
        {
            // The MAC record is created with approval_flag -1, and a second row links it to the
            // operator. A single SaveChanges writes both. The method returns true whenever it
            // finishes; save errors propagate as exceptions.
            t_sys_mac mac = new t_sys_mac
            {
                approval_flag = -1,
                mac_addr = macStr,
                computer_name = macName,
                create_time = DateTime.Now,
                last_update_time = DateTime.Now,
                remark = reMark,
                oper_id = userId
            };

            t_sys_operator_mac oper_mac = new t_sys_operator_mac
            {
                oper_id = userId,
                mac_addr = macStr
            };

            _rep.Add(mac);

            _rep.Add(oper_mac);

            _rep.SaveChanges();

            return true;
        }


        /// <summary>
        /// 在线状态检测  前台门店与后台员工账号是否重复登录
        /// </summary>
        /// <param name="operid">只有POS登录才进行判断</param>
        /// <param name="qGuid">唯一编码</param>
        /// <param name="branchNo">当前登录门店</param>
        /// <param name="tradeV">交易标识</param>
        public bool CheckPOSLoginStatus(string operid, string qGuid, string branchNo, string tradeV, ref string errMsg, ref string customer, string status = "0")
        {
            // The return value is true when the login must be refused, with errMsg explaining why,
            // and false when it may proceed.
            bool b = false;
            errMsg = string.Empty;
            // Any failure of the online list only shows up in errMsg, and the grant lookup below
            // can overwrite that text.
            List<OnlineUser> listOnline = OnlineListSoftV2(tradeV, ref errMsg, branchNo, operid);
            var result = listOnline.Where(e => e.oper_id == operid);
            // Where never yields null, so this block always runs, even for an empty list.
            if (result != null)
            {
                try
                {
                    LockOperResult<LockGrantResultData> grantResult = null;
                    var ret = GrantInfoSoftV2(qGuid, operid, branchNo, 1, tradeV,
                  string.Empty, ref grantResult, ref errMsg);

                    string control_id = GetSystemValByVarId("login_control", "");
                    // status becomes "1" only when the grant lookup succeeded with a lock number,
                    // login_control is set, and its DES decryption equals that lock number. Every
                    // other outcome, including an exception, sets "0", replacing whatever status
                    // the caller passed.
                    if (ret == 0 && !string.IsNullOrEmpty(grantResult.Data.LockNo) && !String.IsNullOrEmpty(control_id))
                    {
                        var res = SIString.DESDecrypt(control_id);//控制标识不为空，且与加密狗一致
                        if (string.IsNullOrEmpty(res) || !res.Equals(grantResult.Data.LockNo))
                        {
                            status = "0";
                        }
                        else
                        {
                            status = "1";
                        }
                    }
                    else
                    {
                        status = "0";
                    }

                    // customer is overwritten only with a non-empty value; otherwise the caller's
                    // value stays.
                    if (!string.IsNullOrEmpty(grantResult.Data.Customer))
                        customer = grantResult.Data.Customer;
                }
                catch (Exception)
                {
                    status = "0";
                }

                // The POS row is the first one for this operator marked online. A web row counts
                // only if it is online in the same trimmed branch.
                var onlineUser = result.FirstOrDefault(e => "是".Equals(e.pos_online));
                var webOnlineUser =
                    result.FirstOrDefault(e => "是".Equals(e.web_online) && e.branch_no.Trim() == branchNo.Trim());
                switch (status)
                {
                    case "0":
                        // Only the characters after index 32 are compared. Two 36-character guids
                        // that share the first 32 characters but differ in the last four are
                        // refused. Guids that differ only within the first 32 characters pass. A
                        // guid shorter than 32 skips the check, and exactly 32 compares two empty
                        // tails.
                        if (onlineUser != null && onlineUser.guid != "" && qGuid != onlineUser.guid && qGuid.Length >= 32 && onlineUser.guid.Length >= 32)
                        {
                            if (qGuid.Substring(32) != onlineUser.guid.Substring(32))
                            {
                                errMsg = "该账号已登录，禁止再进行登录！";
                                b = true;
                                return b;
                            }
                        }
                        //判断后台是否登录
                        if (webOnlineUser != null)
                        {
                            errMsg = "该账号已在后台登录，禁止登录前台，如需同时进行登录，请先后台退出，登录前台后再通过前台一键登录功能进行后台登录！";
                            b = true;
                            return b;
                        }
                        break;
                    case "1":
                        if (onlineUser != null && onlineUser.guid != "" && qGuid != onlineUser.guid && qGuid.Length >= 32 && onlineUser.guid.Length >= 32)
                        {
                            if (qGuid.Substring(32) != onlineUser.guid.Substring(32))
                            {
                                errMsg = "该账号已登录，禁止再进行登录！";
                                b = true;
                                return b;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            return b;
        }

        public AuthResult AreaLoginAuth(string uId, string uPwd, string branch)
        {
            return _logInAreaSRV.Authentication(uId, uPwd, branch);
        }

        public GrantBranch GetAreaBranch(string operId)
        {
            // A null operator from GetOperator throws when area_no is read. Grants are looked up
            // under branch "0000" with the flag true and the operator's area.
            t_sys_operator oper = _operSRV.GetOperator(operId);

            GrantBranch gb = _operGrantSRV.GetGrantBranch(operId, "0000", true, oper.area_no);

            return gb;
        }



        public string GetLoginLogoPath(string tradeVersion)
        {
            string logoPath = this.GetSystemValByVarId("SysLoginPageLogo", "");

            if (!String.IsNullOrEmpty(logoPath))
            {
                // A configured logo wins. Every "~/" is removed, so "~/Images/a.png" becomes
                // "Images/a.png".
                return logoPath.Replace("~/", "");
            }
            else
            {
                // Versions "3", "4", "5" and any unknown code share the first image.
                switch (tradeVersion)
                {
                    case "1":
                        return "Images/eshop5_1.png";
                    case "2":
                        return "Images/eshop5_2.png";
                    case "3":
                    case "4":
                    case "5":
                        return "Images/eshop5_1.png";
                    case "6":
                        return "Images/eshop5_3.png";
                    case "8":
                        return "Images/eshop5_8.png";
                    case "A":
                        return "Images/eshop5_A.png";
                    case "B":
                        return "Images/eshop5_B.png";
                    default:
                        return "Images/eshop5_1.png";
                }
            }
        }

        public string GetTradeVersions()
        {
            // Defaults to "1" when the setting is missing or empty.
            return this.GetSystemValByVarId("TradeVersions", "1");
        }

        /// <summary>
        /// 后台登录是否允许强行登录种
        /// </summary>
        public string GetIsForceLogin()
        {
            // Defaults to "0" when the setting is missing or empty.
            return this.GetSystemValByVarId("isForceLogin", "0");
        }

        public string GetTradeName(string tradeVersion)
        {
            switch (tradeVersion)
            {
                case "1":
                    return "烘焙e家管理系统";
                case "2":
                    return "母婴管理系统";
                case "3":
                    return "化妆品管理系统";
                case "4":
                    return "休闲食品管理系统";
                case "5":
                    return "水果时蔬管理系统";
                case "6":
                    return "便利店管理系统";
                case "8":
                    return "新零售管理系统";
                case "A":
                    // "A" and unknown versions read the TradeName setting. GetSystemValByVarId
                    // appends "管理系统" to that value unless it already contains "平台", "系统" or "管理".
                    var trade = this.GetSystemValByVarId("TradeName", "小象称重管理系统5");
                    return trade;
                case "B":
                    return "美丽管家管理系统5.5";
                default:
                    return this.GetSystemValByVarId("TradeName", "烘焙e家管理系统");
            }
        }

        public bool GetProdPX()
        {
            lock (LOCKPX)
            {
                try
                {
                    List<string> sqlFieldDics = new List<string>();
                    // Ensures the change_price row exists and commits that at once, so the update
                    // below always has a row to match.
                    sqlFieldDics.Add(@"if NOT exists(select sys_var_value from t_sys_system with(nolock) where lower(sys_var_id)='change_price' )
                                    insert into t_sys_system(sys_var_id, sys_var_value, sys_var_name) values('change_price', '0', 'change_price') ");//增加参数
                    using (var dbcte = _rep.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                    {
                        foreach (string sql in sqlFieldDics)
                        {
                            _rep.Database.ExecuteSqlCommand(sql);
                        }
                        dbcte.Commit();
                    }

                    // Sets the flag to '1' only when it is not already '1' and is currently '0' or
                    // null. If it already reads '1', nothing is updated and the procedure is
                    // skipped.
                    string sqlGetProductPX = @" if not exists(select 1 from t_sys_system with(nolock) where lower(sys_var_id)='change_price' and sys_var_value = '1' )
                                                    update t_sys_system set sys_var_value = '1' where lower(sys_var_id)='change_price' and isnull(sys_var_value,'0') = '0'";
                    string sqlGetProductPXBranch = "pr_pc_price_flow_effect ";

                    using (var dbcte1 = _rep.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                    {
                        int efc = _rep.Database.ExecuteSqlCommand(sqlGetProductPX);
                        // The procedure runs on a second repository with its own committed
                        // transaction, so its work is kept even though the flag update is rolled
                        // back.
                        if (efc > 0)
                        {
                            EvmetorRepository repPX = new EvmetorRepository();
                            using (var dbcte2 = repPX.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                            {
                                repPX.Database.ExecuteSqlCommand(sqlGetProductPXBranch);
                                dbcte2.Commit();
                            }
                        }
                        // Rolling back restores the flag to '0' for the next call. While this
                        // transaction is open, another connection doing the nolock check reads the
                        // uncommitted '1' and skips the procedure.
                        dbcte1.Rollback();
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }
        public bool ValueCardAutoRebate(string oper_id, string loginBranchNo)
        {
            lock (LockRe)
            {
                // Declared outside the try so the catch can restore the same cards.
                List<string> cardList = new List<string>();
                try
                {
                    List<string> sqlFieldDics = new List<string>();
                    // The auto_rebate row is created and committed first, so the guarding update
                    // below always has a row to match.
                    sqlFieldDics.Add(@"if NOT exists(select sys_var_value from t_sys_system with(nolock) where lower(sys_var_id)='auto_rebate' )
                                    insert into t_sys_system(sys_var_id, sys_var_value, sys_var_name) values('auto_rebate', '0', 'auto_rebate') ");//增加参数
                    using (var dbcte = _rep.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                    {
                        foreach (string fieldSql in sqlFieldDics)
                        {
                            _rep.Database.ExecuteSqlCommand(fieldSql);
                        }
                        dbcte.Commit();
                    }
                    string sqlGetAutoRebate = @" if not exists(select 1 from t_sys_system with(nolock) where lower(sys_var_id)='auto_rebate' and sys_var_value = '1' )
                                                    update t_sys_system set sys_var_value = '1' where lower(sys_var_id)='auto_rebate' and isnull(sys_var_value,'0') = '0'";
                    #region 储值返利
                    // Each call gets its own parameter array, because ADO.NET refuses to add a
                    // SqlParameter already held by another command's parameter collection. The
                    // three calls differ only in rebate type: "A", "L" and "C".
                    SqlParameter[] paras = new SqlParameter[]{
                        new SqlParameter("@oper_type",SqlDbType.Char, 1),
                        new SqlParameter("@card_rebatecnt_list",SqlDbType.VarChar),
                        new SqlParameter("@oper_id",SqlDbType.VarChar,6),
                        new SqlParameter("@login_branch_no",SqlDbType.VarChar,8),
                         new SqlParameter("@rebate_type",SqlDbType.Char)
                    };
                    paras[0].Value = "0";
                    paras[1].Value = "";
                    paras[2].Value = oper_id;
                    paras[3].Value = loginBranchNo;
                    paras[4].Value = "A";
                    string sql = "exec dbo.pr_vip_save_rebate_cert @oper_type,@card_rebatecnt_list,@oper_id,@login_branch_no,@rebate_type";
                    #endregion
                    #region  税控储值返利
                    SqlParameter[] paras1 = new SqlParameter[]{
                        new SqlParameter("@oper_type",SqlDbType.Char, 1),
                        new SqlParameter("@card_rebatecnt_list",SqlDbType.VarChar),
                        new SqlParameter("@oper_id",SqlDbType.VarChar,6),
                        new SqlParameter("@login_branch_no",SqlDbType.VarChar,8),
                         new SqlParameter("@rebate_type",SqlDbType.Char)
                    };
                    paras1[0].Value = "0";
                    paras1[1].Value = "";
                    paras1[2].Value = oper_id;
                    paras1[3].Value = loginBranchNo;
                    paras1[4].Value = "L";
                    string sql1 = "exec dbo.pr_vip_save_rebate_cert @oper_type,@card_rebatecnt_list,@oper_id,@login_branch_no,@rebate_type";
                    #endregion
                    #region 订单返利
                    SqlParameter[] paras2 = new SqlParameter[]{
                        new SqlParameter("@oper_type",SqlDbType.Char, 1),
                        new SqlParameter("@card_rebatecnt_list",SqlDbType.VarChar),
                        new SqlParameter("@oper_id",SqlDbType.VarChar,6),
                        new SqlParameter("@login_branch_no",SqlDbType.VarChar,8),
                         new SqlParameter("@rebate_type",SqlDbType.Char)
                    };
                    paras2[0].Value = "0";
                    paras2[1].Value = "";
                    paras2[2].Value = oper_id;
                    paras2[3].Value = loginBranchNo;
                    paras2[4].Value = "C";
                    string sql2 = "exec dbo.pr_vip_save_rebate_cert @oper_type,@card_rebatecnt_list,@oper_id,@login_branch_no,@rebate_type";
                    #endregion
                    // Style 121 with VARCHAR(10) yields "yyyy-mm-dd", so the comparison works by
                    // calendar date. A row due at 10:30 today is included, one due tomorrow is
                    // not.
                    string sqlField = @"SELECT distinct card_id FROM dbo.t_rm_vip_rebate
			WHERE send_flag='0' AND ISNULL(inverse_flag,'0')='0' AND CONVERT(VARCHAR(10),send_date,121)<=CONVERT(VARCHAR(10),GETDATE(),121) AND oper_type='A'";
                    cardList = _rep.Database.SqlQuery<string>(sqlField).ToList();
                    if (cardList != null && cardList.Count() > 0)
                    {
                        foreach (string cd in cardList)
                        {
                            string cardid = cd;
                            if (String.IsNullOrEmpty(cardid))
                                continue;
                            // Each pending card is converted with CovertNewToOld before the
                            // procedures run. Every path out of the method, success or failure,
                            // converts it back with CovertOldToNew. Empty ids are skipped both
                            // ways.
                            EVMETOR.ISHOP4.BLL.EncryptionConvertBll.CovertNewToOld(cardid.ToString(), null);
                        }
                    }
                    using (var dbcte1 = _rep.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                    {
                        // Uses the same flag-and-rollback guard as GetProdPX. The three procedure
                        // calls commit together on the second repository, and the flag update is
                        // rolled back afterwards.
                        int efc = _rep.Database.ExecuteSqlCommand(sqlGetAutoRebate);
                        if (efc > 0)
                        {
                            EvmetorRepository repPX = new EvmetorRepository();
                            using (var dbcte2 = repPX.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted))
                            {
                                repPX.Database.ExecuteSqlCommand(sql, paras);
                                repPX.Database.ExecuteSqlCommand(sql1, paras1);
                                repPX.Database.ExecuteSqlCommand(sql2, paras2);
                                dbcte2.Commit();
                            }
                        }
                        dbcte1.Rollback();
                    }
                    if (cardList != null && cardList.Count() > 0)
                    {
                        foreach (string cd in cardList)
                        {
                            string cardid = cd;
                            if (String.IsNullOrEmpty(cardid))
                                continue;
                            // Converts the same cards back after the procedures have run, whether
                            // or not they were executed.
                            EVMETOR.ISHOP4.BLL.EncryptionConvertBll.CovertOldToNew(cardid.ToString(), null);
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // On failure every card is converted back. Each conversion is caught and
                    // logged on its own, so one bad card does not stop the rest, and the original
                    // exception is rethrown afterwards.
                    if (cardList != null && cardList.Count() > 0)
                    {
                        foreach (string cd in cardList)
                        {
                            try
                            {
                                string cardid = cd;
                                if (String.IsNullOrEmpty(cardid))
                                    continue;
                                EVMETOR.ISHOP4.BLL.EncryptionConvertBll.CovertOldToNew(cardid.ToString(), null);
                            }
                            catch (Exception exa)
                            {
                                Logger.Error("自动返利转换余额失败:" + cd + "\r\n" + exa.ToString());
                            }
                        }

                    }
                    throw ex;
                }
            }

        }
        public int QueryMenuRights(string currentOperId)
        {
            List<SqlParameter> pars = new List<SqlParameter>();
            StringBuilder SqlBuilder = new StringBuilder();
            StringBuilder sbMsg = new StringBuilder();
            // Counts menus whose id starts with "G1". Operator "1001" sees all of them.
            SqlBuilder.Append(@"
				select *
				from t_sys_menu
				where menu_id like 'G1%'
			");
            if (currentOperId != "1001")
            {
                // Other operators only count menus granted with grant0=1 through one of their
                // roles. The id is passed as a parameter, not concatenated into the SQL.
                SqlBuilder.AppendFormat(@" and menu_id in(
					select
						menu_id
					from t_sys_role_grant
					where grant0=1 and role_id in (select role_id from t_sys_oper_roles where oper_id=@oper_id)
				) ");
                pars.Add(new SqlParameter("@oper_id", currentOperId));
            }
            List<t_sys_menu> listMenu = _rep.Database.SqlQuery<t_sys_menu>(SqlBuilder.ToString(), pars.ToArray()).ToList();

            return listMenu.Count;
        }

        private string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            t_sys_system sys = GetSystemSettingByVarId(varId);
            // An empty stored value is treated the same as a missing row and falls back to the
            // default. A null or empty default yields "".
            if (sys != null && !String.IsNullOrEmpty(sys.sys_var_value))
            {
                // Only TradeName gets the suffix. For example, "甜品" becomes "甜品管理系统", while "零售平台"
                // is returned unchanged.
                if ((varId == "TradeName")
                    && (!sys.sys_var_value.Contains("平台") && !sys.sys_var_value.Contains("系统") && !sys.sys_var_value.Contains("管理")))
                {
                    sys.sys_var_value = sys.sys_var_value + "管理系统";
                }

                return sys.sys_var_value;
            }
            else if (String.IsNullOrEmpty(defaultVal))
                return "";
            else
                return defaultVal;
        }


        public void InsertLog(string OperId, string LoginBranchNo, string msgLogin, bool flag, ref string err)
        {
            ISysSettingService setService = new SysSettingService();
            // Nothing is written unless the open_sysfile_log setting is on. In that case err is
            // left untouched.
            bool ii = setService.ShowSysVarId("open_sysfile_log");
            if (!ii)
                return;
            string trans_no = string.Format("用户{0}，登录机构{1}在后台进行登录", OperId, LoginBranchNo);
            string des = string.Format("登录:{0},{1}", flag ? "成功" : "失败", msgLogin);
            string tableName = "t_sys_operator";
            System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder();
            sqlBuilder.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            sqlBuilder.AppendFormat(
                @") values (");
            sqlBuilder.AppendFormat(
                "@oper_date,@oper_id,@computer_name,@trans_no,@branch_no,@description,@memo,@modify_type,@modify_values,@table_name");
            sqlBuilder.AppendFormat(
                @") ");
            // The date is sent as DateTime.Now.ToString(), so its text follows the server's
            // current culture. The outcome text is cut to a width of 30 by GetSubString.
            SqlParameter[] logParas = new SqlParameter[]{
                new SqlParameter("@oper_date", DateTime.Now.ToString()),
                new SqlParameter("@oper_id", OperId ?? string.Empty),
                new SqlParameter("@computer_name", Environment.MachineName.ToUpper()),
                new SqlParameter("@trans_no", "系统后台-登录"),
                new SqlParameter("@branch_no", LoginBranchNo ?? string.Empty),
                new SqlParameter("@description", trans_no),
                new SqlParameter("@memo", "后台数据库日志"),
                new SqlParameter("@modify_type", "U"),
                new SqlParameter("@modify_values", GetSubString(des, 30)),
                new SqlParameter("@table_name", tableName)
            };
            // A failed insert is rolled back and its full exception text is returned through err
            // instead of being thrown.
            using (var dbctx = _rep.Database.BeginTransaction())
            {
                try
                {
                    _rep.Database.ExecuteSqlCommand(sqlBuilder.ToString(), logParas);
                    dbctx.Commit();
                }
                catch (Exception ex)
                {
                    err = ex.ToString();
                    dbctx.Rollback();
                }
            }
        }

        private string GetSubString(string str, int length)
        {
            string temp = str;
            int j = 0;
            int k = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                if (Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))//判断是否是汉字
                {
                    j = j + 2;
                }
                else
                {
                    j++;
                }
                if (j <= length)
                {
                    k++;
                }
                // With length 30 and sixteen Chinese characters, fifteen reach width 30 and the
                // sixteenth pushes it to 32. The result is the first fifteen characters plus "..",
                // which is longer than the limit by those two dots.
                if (j > length)
                {
                    return temp.Substring(0, k) + "..";
                }
            }
            // Text whose total width fits is returned unchanged, without the dots.
            return temp;
        }


    }
}
