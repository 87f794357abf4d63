/*
 * Records a batch recharge of stored-value cards. It turns the requested recharges into
 * parameterised SQL and runs all of it in one transaction, together with the queries that look up
 * the gift amount, the points and the instalment count for a recharge. BatchRecharge gets a flow
 * number and has Convert2VipSavelistAndPayflow fill the card, save-detail, payment and points
 * entities. BatchGenerateRebate then adds instalment rebates and changes the same card and
 * save-detail lists in place. The sqlJoin2* helpers turn each list into (sql, parameters) pairs,
 * and these run in a fixed order: card balances first, then save detail, payment flow, points and
 * rebates. Each card update only succeeds if the stored balance still equals the prior value kept
 * in a per-card dictionary, so a balance that changed meanwhile rolls back the whole batch. The
 * rule lookups all read t_rm_vip_saveset filtered by branch, card type, minimum amount and active
 * date window.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class ValueCardBatchRechargeAppService : BaseGridAppService   
    {
        /// <summary>
        /// System-setting service, created in the constructor; it is not read by the code here.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Operator-permission service, created in the constructor; it is not read by the code
        /// here.
        /// </summary>
        private IOperGrantService _operGrant;
        /// <summary>
        /// Sheet-number service; BatchRecharge and GenerateFlowNo use it to get new "PT" flow
        /// numbers per branch.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Each instance builds its own concrete services instead of receiving them, so every
        /// service instance has its own set.
        /// </summary>
        public ValueCardBatchRechargeAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }
        #region sql拼接函数

        /// <summary>
        /// 2vip表的 余额 sql
        /// </summary>
        /// <param name="tb_vipinfo"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        private List<KeyValuePair<string, object[]>> sqlJoin2Vip(  List<t_rm_vip_info> tb_vipinfo, Dictionary<string, string> dic)
        {
            // Builds one guarded UPDATE per card. Each statement sets the new saved and remaining
            // amounts and the visit date, but only where the row's residual_amt still matches the
            // expected prior value from dic.
            var sqlList = new List<KeyValuePair<string,object[]>>();
            int vipinfoCnt = tb_vipinfo.Count;
            // Taken once before the loop, so every card updated in one batch gets the same
            // vip_date.
            DateTime curDt = DateTime.Now;
            for (int k = 0; k < vipinfoCnt; k++)
            {
                // The index suffix gives each statement's parameter names a distinct tail
                // (@save_amt0, @save_amt1, ...), matching the names written into that statement's
                // SQL text.
                string sLct2VipSaveAmt = "@save_amt" + k;
                string sLct2VipReaAmt = "@residual_amt" + k;
                string sLct2VipCardId = "@card_id" + k;
                string sLct2VipReaAmtL = "@residual_amt_" + k;
                // The WHERE clause is an optimistic check: SQL "=" is never true against NULL, so
                // the extra "is null and ... is null" branch lets a card whose stored and expected
                // balances are both NULL still match.
                string sLctVipSql = string.Format(@"update t_rm_vip_info set save_amt="+sLct2VipSaveAmt+",residual_amt="+sLct2VipReaAmt+",vip_date= '"+curDt+"' where card_id="+sLct2VipCardId
                  +" and (residual_amt="+sLct2VipReaAmtL +" or (residual_amt is null and "+sLct2VipReaAmtL+" is null)) ");
                // dic must hold every card_id in tb_vipinfo, or the indexer throws
                // KeyNotFoundException. A null expected balance is sent as DBNull so that the
                // is-null branch of the WHERE clause can match.
                object[] sLctVipPmt = new SqlParameter[]{new SqlParameter(sLct2VipSaveAmt, tb_vipinfo[k].save_amt)
                      ,new SqlParameter(sLct2VipReaAmt, tb_vipinfo[k].residual_amt)
                     ,new SqlParameter(sLct2VipCardId, tb_vipinfo[k].card_id)
                     ,new SqlParameter(sLct2VipReaAmtL, (object)dic[tb_vipinfo[k].card_id] ?? DBNull.Value)
                    
                };
                 // Each pair holds the SQL text as key and its own parameter array as value;
                 // BatchRecharge runs them one by one on a shared command.
                 sqlList.Add(new KeyValuePair<string, object[]>(sLctVipSql, sLctVipPmt));
            }
            // Empty input gives an empty list, and then no card rows are updated.
            return sqlList ;
        }

        /// <summary>
        /// 2savelist 储值表 sql
        /// </summary>
        /// <param name="tb_savelist"></param>
        /// <returns></returns>
        private List<KeyValuePair<string, object[]>> sqlJoin2SaveList(  List<t_rm_vip_savelist> tb_savelist)
        {
            // Builds one INSERT into t_rm_vip_savelist per save-detail entity, with 17 columns
            // bound by suffixed parameter names.
            int savelistCnt = tb_savelist.Count;
           var sqlList = new List<KeyValuePair<string, object[]>>();
            // Entries include the gift rows that GenerateSaveRebate appends, so the count can
            // exceed the number of cards in the batch.
            for (int k = 0; k < savelistCnt; k++)
            {
                 
                string  sLdtSavelCardId="@card_id"+k;

                 
                string sLdtSavelCardNo="@card_no"+k;
                string sLdtSavelCardType="@card_type"+k;

                 
                string sLdtSavelBranch="@branch_no"+k;

                 
                string sLdtSavelFlowNo="@flow_no"+k;

                 
                string sLdtSavelDbFlag="@db_flag"+k;
                 

                string sLdtSavelConsumAmt="@consum_amt"+k;
                string sLdtSavelRemainAmt="@remain_amt"+k;
                string sLdtSavelOperDes="@oper_des"+k;
                string sLdtSavelOperType="@oper_type"+k;
                string sLdtSavelOperId="@oper_id"+k;
                string sLdtSavelOpeDate="@ope_date"+k;
                string sLdtSavelMemo="@memo"+k;
                string sLdtSavelSaleQty="@sale_qty"+k;
                string sLdtSavelRealAmt="@real_amt"+k;
                string sLdtSavelComFlag="@com_flag"+k;
                string sLdtSavelPayNum="@pay_num"+k;
                
                // Column order in the INSERT must match the placeholder order in the VALUES list;
                // the parameters themselves are bound by name, so their order in the array is
                // free.
                string sLdtSavelSql=string.Format(@"INSERT INTO t_rm_vip_savelist( card_id ,card_no ,card_type ,branch_no ,flow_no  ,db_flag ,consum_amt ,remain_amt ,oper_des ,oper_type ,oper_id ,ope_date ,memo ,sale_qty  ,real_amt ,com_flag ,pay_num) VALUES  ("+sLdtSavelCardId+","+sLdtSavelCardNo+","+sLdtSavelCardType+","+sLdtSavelBranch+","+sLdtSavelFlowNo+","+
                    sLdtSavelDbFlag+","+sLdtSavelConsumAmt+","+sLdtSavelRemainAmt+","+sLdtSavelOperDes+","+sLdtSavelOperType+","+sLdtSavelOperId+","+
                    sLdtSavelOpeDate+","+sLdtSavelMemo+","+sLdtSavelSaleQty+","+sLdtSavelRealAmt+","+sLdtSavelComFlag+","+sLdtSavelPayNum
                    +")");
                

                // Nulls in consum_amt and send_amt count as 0 and are summed into the one
                // consum_amt column, e.g. 100 recharged plus 20 gift is stored as 120; a null
                // remain_amt is stored as 0.
                object[] val = new SqlParameter[]{new SqlParameter(sLdtSavelCardId, tb_savelist[k].card_id)
                        
                        ,new SqlParameter(sLdtSavelCardNo, tb_savelist[k].card_no) 
                        ,new SqlParameter(sLdtSavelCardType, tb_savelist[k].card_type) 
                        ,new SqlParameter(sLdtSavelBranch, tb_savelist[k].branch_no)
                        ,new SqlParameter(sLdtSavelFlowNo, tb_savelist[k].flow_no)
                        ,new SqlParameter(sLdtSavelDbFlag, tb_savelist[k].db_flag) 
                        ,new SqlParameter(sLdtSavelConsumAmt, (tb_savelist[k].consum_amt??0)+(tb_savelist[k].send_amt??0)) 
                        ,new SqlParameter(sLdtSavelRemainAmt, tb_savelist[k].remain_amt??0) 
                        ,new SqlParameter(sLdtSavelOperDes, tb_savelist[k].oper_des) 
                        ,new SqlParameter(sLdtSavelOperType, tb_savelist[k].oper_type)
                        ,new SqlParameter(sLdtSavelOperId, tb_savelist[k].oper_id)
                        ,new SqlParameter(sLdtSavelOpeDate, tb_savelist[k].ope_date)
                        ,new SqlParameter(sLdtSavelMemo, tb_savelist[k].memo)
                        ,new SqlParameter(sLdtSavelSaleQty, tb_savelist[k].sale_qty) 
                        ,new SqlParameter(sLdtSavelRealAmt, tb_savelist[k].real_amt) 
                        ,new SqlParameter(sLdtSavelComFlag, tb_savelist[k].com_flag)
                        ,new SqlParameter(sLdtSavelPayNum, tb_savelist[k].pay_num)
                    
                };
                 
                 
                // The parameter array is kept per statement because a SqlParameter can belong to
                // only one command's collection at a time; the caller clears the collection after
                // each run.
                sqlList.Add(new KeyValuePair<string, object[]>(sLdtSavelSql, val));
                
            }
            return sqlList;
        }

        /// <summary>
        /// 2payflow支付流水 sql
        /// </summary>
        /// <param name="tb_payflow"></param>
        /// <returns></returns>
        private KeyValuePair<string, object[]> sqlJoin2PayFlow( t_rm_payflow tb_payflow)
        {
            // Builds the single payment-flow INSERT for the whole batch; it has only one
            // statement, so no index suffix is needed on the parameter names.
            KeyValuePair<string, object[]> sqlPrm = new KeyValuePair<string, object[]>();
            
               
                string sLfPayFlowNo = "@flow_no";

                string sLfPayFlowPId = "@flow_id";
                 

                string sLfPayFlowBranch = "@branch_no";

                string sLfPayFlowSellWay = "@sell_way";
                string sLfPayFlowSaleAmt = "@sale_amount";
                string sLfPayFlowPayWay = "@pay_way";
                string sLfPayFlowPayCard = "@pay_card";
                string sLfPayFlowCoinNo = "@coin_no";
                string sLfPayFlowCoinRate = "@coin_rate";

                string sLfPayFlowPayAmt = "@pay_amount";
                string sLfPayFlowOperDate = "@oper_date";
                string sLfPayFlowOperId = "@oper_id";

                string sLfPayFlowMemo = "@memo";
                string sLfPayFlowVouNo = "@voucher_no";
                string sLfPayFlowShiftNo = "@shift_no";

                string sLfPayFlowPayFlag = "@pay_flag";
                string sLfPayFlowComFlag = "@com_flag";
                string sLfPayFlowSaleMan = "@sale_man";
                
                // Eighteen columns; each placeholder name here must match a parameter name in the
                // array below.
                string sLfPayFlowSql = string.Format(@"INSERT INTO dbo.t_rm_payflow( flow_no ,flow_id ,branch_no ,sell_way ,sale_amount ,pay_way ,pay_card ,coin_no ,coin_rate ,pay_amount ,oper_date ,oper_id,memo ,voucher_no ,shift_no ,pay_flag ,com_flag,sale_man)VALUES  ("
                    +sLfPayFlowNo+","+sLfPayFlowPId+","+sLfPayFlowBranch+","+sLfPayFlowSellWay+","+sLfPayFlowSaleAmt+","+sLfPayFlowPayWay+","+sLfPayFlowPayCard+","+sLfPayFlowCoinNo+","+sLfPayFlowCoinRate+","+sLfPayFlowPayAmt+","+sLfPayFlowOperDate+","+sLfPayFlowOperId+","+sLfPayFlowMemo+","+sLfPayFlowVouNo+","+sLfPayFlowShiftNo+","+sLfPayFlowPayFlag+","+sLfPayFlowComFlag+","+sLfPayFlowSaleMan
                    +")");


                // Values are copied straight from the entity with no null handling.
                object[] val = new SqlParameter[]{new SqlParameter(sLfPayFlowNo, tb_payflow.flow_no)

                        ,new SqlParameter(sLfPayFlowPId, tb_payflow.flow_id) 
                        ,new SqlParameter(sLfPayFlowBranch, tb_payflow.branch_no) 
                        ,new SqlParameter(sLfPayFlowSellWay, tb_payflow.sell_way)
                        ,new SqlParameter(sLfPayFlowSaleAmt, tb_payflow.sale_amount)
                        ,new SqlParameter(sLfPayFlowPayWay, tb_payflow.pay_way) 
                        ,new SqlParameter(sLfPayFlowPayCard, tb_payflow.pay_card) 
                        ,new SqlParameter(sLfPayFlowCoinNo, tb_payflow.coin_no) 
                        ,new SqlParameter(sLfPayFlowCoinRate, tb_payflow.coin_rate)
                        ,new SqlParameter(sLfPayFlowPayAmt, tb_payflow.pay_amount)
                        ,new SqlParameter(sLfPayFlowOperDate, tb_payflow.oper_date)
                        ,new SqlParameter(sLfPayFlowOperId, tb_payflow.oper_id)
                        ,new SqlParameter(sLfPayFlowMemo, tb_payflow.memo) 
                        ,new SqlParameter(sLfPayFlowVouNo, tb_payflow.voucher_no) 
                        ,new SqlParameter(sLfPayFlowShiftNo, tb_payflow.shift_no) 
                        ,new SqlParameter(sLfPayFlowPayFlag, tb_payflow.pay_flag)
                        ,new SqlParameter(sLfPayFlowComFlag, tb_payflow.com_flag)
                        ,new SqlParameter(sLfPayFlowSaleMan, tb_payflow.sale_man)
                    
                };
                 
                // Replaces the default pair created above; the method always returns a filled
                // pair.
                sqlPrm = new KeyValuePair<string, object[]>(sLfPayFlowSql, val);
            
            return sqlPrm;
        }

        /// <summary>
        /// 2acclist 积分表 sql
        /// </summary>
        /// <param name="acclist"></param>
        /// <returns></returns>
        private List<KeyValuePair<string, object[]>> sqlJoin2AccList(  List<t_rm_vip_acclist> acclist)
        {
            
            // Builds one INSERT into t_rm_vip_acclist per points entity, 12 columns each.
            var sqlList = new List<KeyValuePair<string, object[]>>();
            int acclistCnt = acclist.Count;
            for (int k = 0; k < acclistCnt; k++)
            {
                string sLgtAccCardId="@card_id"+k;

                string sLgtAccCardNo="@card_no"+k;
                string sLgtAccCardType="@card_type"+k;

                string sLgtAccBranch="@branch_no"+k;

                string sLgtAccDbFlag="@db_flag"+k;

                string sLgtAccAccNum="@acc_num"+k;
                string sLgtAccRemainAcc="@remain_acc"+k;
                string sLgtAccOperDes="@oper_des"+k;
                string sLgtAccOperType="@oper_type"+k;
                string sLgtAccOperId="@oper_id"+k;
                string sLgtAccOpeDate="@ope_date"+k;
                string sLgtAccMemo="@memo"+k;
                     
                // Each statement's parameter names carry that entry's index k, matching the array
                // built next.
                string sLgtAccSql = string.Format(@" insert into t_rm_vip_acclist (card_id, card_no, card_type, branch_no,db_flag, acc_num, remain_acc, oper_des,oper_type, oper_id, ope_date,memo) values("+sLgtAccCardId+","+sLgtAccCardNo+","+sLgtAccCardType+","+sLgtAccBranch+", "+ sLgtAccDbFlag+", "+ sLgtAccAccNum+", "+ sLgtAccRemainAcc+", "+sLgtAccOperDes+","+ sLgtAccOperType+", "+ sLgtAccOperId+", "+sLgtAccOpeDate+", "+ sLgtAccMemo+")");

                object[] val = new SqlParameter[]{new SqlParameter(sLgtAccCardId, acclist[k].card_id)
                        ,new SqlParameter(sLgtAccCardNo, acclist[k].card_no) 
                        ,new SqlParameter(sLgtAccCardType, acclist[k].card_type) 
                        ,new SqlParameter(sLgtAccBranch, acclist[k].branch_no)
                        ,new SqlParameter(sLgtAccDbFlag, acclist[k].db_flag)
                        ,new SqlParameter(sLgtAccAccNum, acclist[k].acc_num) 
                        ,new SqlParameter(sLgtAccRemainAcc, acclist[k].remain_acc) 
                        ,new SqlParameter(sLgtAccOperDes, acclist[k].oper_des) 
                        ,new SqlParameter(sLgtAccOperType, acclist[k].oper_type)
                        ,new SqlParameter(sLgtAccOperId, acclist[k].oper_id)
                        ,new SqlParameter(sLgtAccOpeDate, acclist[k].ope_date)
                        ,new SqlParameter(sLgtAccMemo, acclist[k].memo)
                    
                };
                // Empty input gives an empty list, so no points rows are written.
                sqlList.Add(new KeyValuePair<string, object[]>(sLgtAccSql, val));
            }
            return sqlList;
        }

        /// <summary>
        /// Builds one INSERT per rebate instalment. oper_type is fixed to 'A' and flow_no to an
        /// empty string in the SQL text, whatever the entity holds.
        /// </summary>
        private List<KeyValuePair<string, object[]>> sqlJoin2Rebate(List<t_rm_vip_rebate> rebateList)
        {
            var sqlList = new List<KeyValuePair<string, object[]>>();
             int rebateCnt = rebateList.Count;
            for (int k = 0; k < rebateCnt; k++)
            { 
                string sLhtRebVoucherNo="@voucher_no"+k;
                
                string sLhtRebCardPid="@card_id"+k;



                string sLhtRebSendCnt="@send_cnt"+k;
                string sLhtRebSendAmt="@send_amt"+k;
                string sLhtRebSendDate="@send_date"+k;
                string sLhtRebOperId="@oper_id"+k;
                string sLhtRebSendFlag="@send_flag"+k;
                string sLhtRebOperDate="@oper_date"+k;
                string sLhtRebMemo="@memo"+k;
                

                // Only nine parameters are bound; the two literal columns need none.
                string sLhtRebSql = string.Format(@" INSERT INTO dbo.t_rm_vip_rebate( voucher_no ,card_id ,oper_type ,send_cnt ,send_amt ,send_date ,send_flag ,oper_id ,oper_date ,flow_no ,memo)  values("
                                                   + sLhtRebVoucherNo + "," + sLhtRebCardPid + ",'A'," + sLhtRebSendCnt + "," + sLhtRebSendAmt + "," + sLhtRebSendDate + "," + sLhtRebSendFlag+ "," + sLhtRebOperId + "," + sLhtRebOperDate + ",''," + sLhtRebMemo+ ")");
                // Later instalments built by GenerateSaveRebate leave oper_date unset, so it is
                // sent as DBNull; only the first, already paid instalment carries a time.
                object oDate = rebateList[k].oper_date == null ? System.DBNull.Value : (object)rebateList[k].oper_date ;

                // Parameter order here differs from the column order in the SQL, which is fine
                // because binding is by name; it does fix the array index used below.
                SqlParameter[] val = new SqlParameter[]{new SqlParameter(sLhtRebVoucherNo, rebateList[k].voucher_no)
                         
                        ,new SqlParameter(sLhtRebCardPid, rebateList[k].card_id)
                        ,new SqlParameter(sLhtRebSendCnt, rebateList[k].send_cnt)
                        ,new SqlParameter(sLhtRebSendAmt, rebateList[k].send_amt)
                        ,new SqlParameter(sLhtRebSendFlag, rebateList[k].send_flag) 
                        ,new SqlParameter(sLhtRebSendDate, rebateList[k].send_date) 
                        ,new SqlParameter(sLhtRebOperId, rebateList[k].oper_id) 
                        ,new SqlParameter(sLhtRebOperDate, oDate) 
                        ,new SqlParameter(sLhtRebMemo, rebateList[k].memo) 
                    
                };
                // Index 7 is the oper_date parameter, which may hold DBNull.
                val[7].IsNullable = true;
                sqlList.Add(new KeyValuePair<string, object[]>(sLhtRebSql, val));

            }
            return sqlList;
        }

         
        #endregion

        /// <summary>
        /// 批量充值
        /// </summary>
        /// <param name="oper_id">操作人</param>
        /// <param name="loginBranchNo">当前登录门店</param>
        /// <param name="pay_way">支付方式 比如：rmb</param>
        /// <param name="rechargeLst">ValueCardBatchRechargeDto集合</param>
        /// <param name="memo">备注</param>
        /// <param name="flowno">household_card表的flow_no接收过来的值null</param>
        /// <param name="errorMsg">错误时携带的信息</param>
        /// <param name="saleId">营业员</param>
        /// <returns>充值是否成功</returns>
        public bool BatchRecharge(string oper_id, string loginBranchNo, string pay_way
            , List<ValueCardBatchRechargeDTO> rechargeLst, string memo, string flowno,
         ref string errorMsg,string saleId)
        {
            // Starts true and turns false on any failure; errorMsg carries the exception or
            // validation text back to the caller.
            bool flg = true;
            // A separate ADO.NET connection built from the repository's connection string, so the
            // batch writes are not part of the repository's own unit of work.
            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    #region  解密，生成sql语句提交数据库

                    // These four containers are filled by Convert2VipSavelistAndPayflow through
                    // ref parameters; the card and save-detail lists are then changed again by
                    // BatchGenerateRebate.
                    var tb_savelist = new List<t_rm_vip_savelist>();
                    var tb_payflow = new t_rm_payflow();
                    var vip = new List<t_rm_vip_info>();
                    var tb_vipacc = new List<t_rm_vip_acclist>();

                       //明细交易流水或重新生成交易流水

                        string flow_no = flowno;
                    // For the pay ways RMB, CRD and CHQ a new "PT" sheet number replaces the
                    // caller's flowno; other pay ways keep flowno as passed. The comparison is
                    // case-sensitive, so "rmb" keeps flowno.
                    if ("RMB".Equals(pay_way) || "CRD".Equals(pay_way) || "CHQ".Equals(pay_way))  
                    {
                            flow_no = _sheetNoSrv.GetSheetNo("PT", loginBranchNo);
                       }
                    // Handed to the conversion call by ref; sqlJoin2Vip later reads it as the
                    // expected prior balance of each card, keyed by card_id.
                    Dictionary<string, string > dic = new Dictionary<string, string >();
                    Convert2VipSavelistAndPayflow(oper_id, loginBranchNo, flow_no, pay_way, rechargeLst, memo,
                        ref tb_savelist, ref tb_payflow, ref vip, ref tb_vipacc,ref dic,saleId);
                    // Must run after the conversion, because it finds each card's card and
                    // save-detail entities by card_id in those lists, adds the first instalment to
                    // the balance and appends a gift save-detail row. The flow number becomes
                    // every rebate's voucher_no.
                    var tb_vipReb = BatchGenerateRebate(rechargeLst, oper_id, flow_no, ref vip, ref tb_savelist);
                    // With no save-detail rows nothing is written and the method returns true.
                    if (tb_savelist.Any())
                    {
                        //提交数据到数据库
                        int rowCount = 0;
                        int vipinfoCnt = vip.Count;

                        #region sql拼接
                        //vip表更新金额
                        List<KeyValuePair<string, object[]>> rtData2vip = sqlJoin2Vip( vip,   dic);

                        //savelist 储值消费明细sql
                        List<KeyValuePair<string, object[]>> rtData2savelist = sqlJoin2SaveList( tb_savelist);

                        //支付方式
                        KeyValuePair<string, object[]> rtData2payFlow= sqlJoin2PayFlow(tb_payflow); 
                        
                        //积分表
                        List<KeyValuePair<string, object[]>> rtData2acclist = sqlJoin2AccList(  tb_vipacc);

                        //返利表
                        List<KeyValuePair<string, object[]>> rtData2rebate = sqlJoin2Rebate(tb_vipReb);
                        #endregion

                        // The connection is opened only after all SQL has been built, so a failure
                        // while building lands in the outer catch before any database work.
                        dbConn.Open();
                        // All five groups of statements share this transaction; nothing becomes
                        // visible unless every one of them succeeds.
                        SqlTransaction dbTrans = dbConn.BeginTransaction();
                        try
                        {
                            // One command is reused for every statement by swapping CommandText
                            // and clearing Parameters between runs.
                            SqlCommand cmd = dbConn.CreateCommand();
                            cmd.Transaction = dbTrans;
                            // Card balance updates run first, so a balance changed by someone else
                            // stops the batch before any detail row is inserted.
                            foreach (KeyValuePair<string, object[]> kv in rtData2vip)
                            { 
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                int affected = cmd.ExecuteNonQuery();
                                // Zero rows means the card row is missing or its residual_amt no
                                // longer equals the value in dic; throwing here jumps to the
                                // rollback below.
                                if (affected == 0)
                                {
                                    throw new Exception("储值卡余额已变更，请重新充值");
                                }
                                rowCount += affected;
                                // Cleared after each run because the next statement brings its own
                                // parameter objects and names.
                                cmd.Parameters.Clear();
                            }
                            
                            cmd.Parameters.Clear();
                            
                            // Save-detail inserts, including gift rows for first-instalment
                            // rebates; their row counts are not checked.
                            foreach (KeyValuePair<string, object[]> kv in rtData2savelist)
                            {
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
 
                            cmd.Parameters.Clear(); 
                            //支付方式
                            cmd.CommandText = rtData2payFlow.Key;
                            // Exactly one payment-flow row is written per batch, whatever the
                            // number of cards.
                            cmd.Parameters.AddRange(rtData2payFlow.Value);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            
                            //积分表
                            foreach (KeyValuePair<string, object[]> kv in rtData2acclist)
                            {
                                // Points rows run inside the same transaction; an exception here
                                // also rolls back the balance updates above.
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
 
                            cmd.Parameters.Clear();
                            //返利表
                            foreach (KeyValuePair<string, object[]> kv in rtData2rebate)
                            {
                                // Rebate instalments are written last; an empty list, e.g. when no
                                // card had more than one instalment, skips this loop.
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            
                            // Commit happens only after every group has run without an exception.
                            dbTrans.Commit();
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes all statements already run in this batch; the
                            // message of the first exception becomes errorMsg.
                            dbTrans.Rollback();
                            errorMsg = ex.Message;
                            flg = false;
                        }
                    }
                    #endregion
                }
                catch (Exception e1)
                {
                    // Catches failures outside the transaction, such as getting the sheet number,
                    // conversion, rebate generation, building the SQL or opening the connection.
                    dbConn.Close();
                    errorMsg = e1.Message;
                    flg = false;
                }
            }
            // False if any validation, conversion or database step failed; true also when there
            // was nothing to write.
            return flg;
        }
        /// <summary>
        /// 批量充值
        /// </summary>
        /// <param name="oper_id">操作人</param>
        /// <param name="loginBranchNo">当前登录门店</param>
        /// <param name="pay_way">支付方式 比如：rmb</param>
        /// <param name="rechargeLst">ValueCardBatchRechargeDto集合</param>
        /// <param name="memo">备注</param>
        /// <param name="flowno">household_card表的flow_no接收过来的值null</param>
        /// <param name="errorMsg">错误时携带的信息</param>
        /// <param name="loginTradeType">当前登录门店交易类型</param>
        /// <param name="saleId">营业员</param>
        /// <returns>充值是否成功</returns>
        public bool BatchRecharge(string oper_id, string loginBranchNo, string pay_way
            , List<ValueCardBatchRechargeDTO> rechargeLst, string memo, string flowno,
         ref string errorMsg, string loginTradeType,string saleId)
        {
            // This overload adds a franchise stored-value grant check before anything is built or
            // written; the rest follows the other BatchRecharge.
            bool flg = true;
            // Opened later, only after the grant check passes and the SQL is built.
            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                try
                {
                    #region  解密，生成sql语句提交数据库

                    var tb_savelist = new List<t_rm_vip_savelist>();
                    var tb_payflow = new t_rm_payflow();
                    var vip = new List<t_rm_vip_info>();
                    var tb_vipacc = new List<t_rm_vip_acclist>();

                       //明细交易流水或重新生成交易流水

                        string flow_no = flowno;

                            //校验加盟储值授权
                            var jmdGrant = GetJMDGrant(loginBranchNo);
                            // With no grant found for the branch, the recharge is refused before
                            // any database write.
                            if (jmdGrant != null)
                            {
                                // Runs before the used-amount query, which uses the grant's
                                // begin_date and end_date as its period.
                                SetJMDGrantDate(jmdGrant);
                                var usedAmt = GetJMDUsedAmt(loginBranchNo, jmdGrant.begin_date, jmdGrant.end_date);
                                var grantAmt = jmdGrant.grant_amt;

                                // The grant limits the total recharged in its period. Example:
                                // grant 10000 with 8000 used leaves 2000; a batch totalling 2500
                                // is refused and one totalling exactly 2000 is allowed.
                                if (grantAmt > usedAmt)
                                {
                                    // The whole batch is checked as one sum, so one batch is
                                    // either fully inside the remaining grant or refused as a
                                    // whole.
                                    var recharegeAmt = rechargeLst.Sum(c => c.recharge_amt);
                                    if (recharegeAmt > grantAmt - usedAmt)
                                    {
                                        errorMsg = "当前门店储值卡充值金额超出加盟储值授权的授权金额了";
                                        flg = false;
                                    }
                                }
                                else
                                {
                                    // Used amount has reached or passed the grant, so even a
                                    // zero-amount batch is refused.
                                    errorMsg = "当前门店充值已经超出加盟储值授权的授权金额";
                                    flg = false;
                                }
                            }
                            else
                            {
                                errorMsg = "加盟储值授权未授权当前加盟店或者当前日期超出了加盟储值授权的门店日期";
                                flg = false;
                            }

                            // Validation failures return here with the connection never opened.
                            if (!flg)
                            {
                                return flg;
                            }

                        // Unlike the other overload, only RMB and CRD get a new "PT" sheet number
                        // here; CHQ keeps the caller's flowno.
                        if ("RMB".Equals(pay_way) || "CRD".Equals(pay_way))  
                        {
                          flow_no = _sheetNoSrv.GetSheetNo( "PT", loginBranchNo);
                       }

                     // Same prior-balance map as in the other overload, used by the guarded card
                     // update.
                     Dictionary<string, string > dic = new Dictionary<string, string >();
                   Convert2VipSavelistAndPayflow(oper_id, loginBranchNo, flow_no, pay_way, rechargeLst, memo,           ref tb_savelist, ref tb_payflow, ref vip, ref tb_vipacc,ref dic,saleId); 

                    // Changes vip and tb_savelist in place, so it must follow the conversion and
                    // come before the SQL is built.
                    var tb_vipReb = BatchGenerateRebate(rechargeLst, oper_id, flow_no, ref vip, ref tb_savelist);
                    // An empty save-detail list leaves flg true and writes nothing.
                    if (tb_savelist.Any())
                    { 
                    //提交数据到数据库
                    int rowCount = 0;
                        int vipinfoCnt = vip.Count;
                         
                        #region sql拼接
                        //vip表更新金额
                        List<KeyValuePair<string, object[]>> rtData2vip = sqlJoin2Vip( vip,   dic);

                        //savelist 储值消费明细sql
                        List<KeyValuePair<string, object[]>> rtData2savelist = sqlJoin2SaveList( tb_savelist);

                        //支付方式
                        KeyValuePair<string, object[]> rtData2payFlow= sqlJoin2PayFlow(tb_payflow); 
                        
                        //积分表
                        List<KeyValuePair<string, object[]>> rtData2acclist = sqlJoin2AccList(  tb_vipacc);

                        //返利表
                        List<KeyValuePair<string, object[]>> rtData2rebate = sqlJoin2Rebate(tb_vipReb);
                        #endregion

                        // Opened only after the grant check passed and all statements were built.
                        dbConn.Open();
                        // One transaction covers the card, save-detail, payment, points and rebate
                        // statements.
                        SqlTransaction dbTrans = dbConn.BeginTransaction();
                    try
                    {
                        SqlCommand cmd = dbConn.CreateCommand();
                        cmd.Transaction = dbTrans;
                        foreach (KeyValuePair<string, object[]> kv in rtData2vip)
                        {
                             cmd.CommandText = kv.Key;
                            cmd.Parameters.AddRange(kv.Value);
                            // As in the other overload, zero rows means the card's balance changed
                            // after dic was filled or the card row is missing.
                            int affected = cmd.ExecuteNonQuery();
                            if (affected == 0)
                            {
                                // Thrown so that the catch below rolls back every statement
                                // already run.
                                throw new Exception("储值卡余额已变更，请重新充值");
                            }
                            rowCount += affected;
                            cmd.Parameters.Clear();
                        }
                         cmd.Parameters.Clear();
                         
                        // Save-detail inserts, including gift rows added by first-instalment
                        // rebates.
                        foreach (KeyValuePair<string, object[]> kv in rtData2savelist)
                        {
                             cmd.CommandText = kv.Key;
                            cmd.Parameters.AddRange(kv.Value);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                        }
                        cmd.Parameters.Clear(); 

                            //支付方式
                            cmd.CommandText = rtData2payFlow.Key;
                            // One payment row for the whole batch.
                            cmd.Parameters.AddRange(rtData2payFlow.Value);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();

                            #region 积分表
                            // Points rows; an exception here also rolls back the balance updates.
                            foreach (KeyValuePair<string, object[]> kv in rtData2acclist)
                            {
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                          
                            #endregion

                            #region 返利表
                            cmd.Parameters.Clear();
                            // Rebate instalments go last; an empty list skips this loop.
                            foreach (KeyValuePair<string, object[]> kv in rtData2rebate)
                            {
                                cmd.CommandText = kv.Key;
                                cmd.Parameters.AddRange(kv.Value);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            #endregion
                             
                            // Commit only after every statement has run.
                            dbTrans.Commit();
                        }
                            catch (Exception ex)
                        {
                            // Rolls back the whole batch and returns the first error's message.
                            dbTrans.Rollback();
                            errorMsg = ex.Message;
                            flg = false;
                        }
                    }
                     #endregion
                }
                catch (Exception e1)
                {
                    // Failures before or outside the transaction, such as the grant lookups, sheet
                    // number, conversion or connection open.
                    dbConn.Close();
                    errorMsg = e1.Message;
                    flg = false;
                }
            }
            return flg;
        }

        /// <summary>
        /// Hands out a new "PT" sheet number for a branch, the same kind BatchRecharge gets for RMB
        /// or CRD payments.
        /// </summary>
        public string GenerateFlowNo(string loginBranchNo)
        {
            return _sheetNoSrv.GetSheetNo( "PT", loginBranchNo);
        }

        #region 生成返利
        /// <summary>
        /// 生成储值返利金记录(insert)
        /// 首期返利立即返还到储值余额，并生成一条充值赠送金额返利的储值明细；
        /// 其余各期按月生成未发放的返利记录，最后一期为总额减去前面各期之和
        /// </summary>
        /// <param name="card_id"></param>
        /// <param name="sendAmt"></param>
        /// <param name="sendCnt"></param>
        /// <param name="oper_id"></param>
        /// <returns></returns>
        public List<t_rm_vip_rebate> GenerateSaveRebate(string card_id, string voucher_no,decimal sendAmt, int sendCnt, string oper_id
            , ref List<t_rm_vip_info>vip, ref List<t_rm_vip_savelist>savelist)
        {
            // Returns one rebate per instalment, or an empty list when sendCnt is 1 or less, in
            // which case vip and savelist are left unchanged.
            List<t_rm_vip_rebate> lstReb = new List<t_rm_vip_rebate>();
            DateTime curDate = DateTime.Now;
            // A single instalment (or zero or a negative count) creates no rebate rows here.
            if (sendCnt > 1)
            {
                //首次返利金额，第1个月是除完取整，最后一个月为总额减去前面各月的返利
                decimal sendFirstAmt = (decimal)(int)(sendAmt / sendCnt * 100) / 100;
                // sendFirstAmt is sendAmt/sendCnt truncated to two decimals through an int cast:
                // 100/3 = 33.333... → 3333 → 33.33. The int cast throws OverflowException if
                // sendAmt/sendCnt*100 exceeds the int range. The last instalment takes the
                // remainder.
                t_rm_vip_rebate firstReb = new t_rm_vip_rebate();
                firstReb.card_id = card_id;
                firstReb.voucher_no = voucher_no;
                firstReb.oper_type = "A";
                firstReb.send_cnt = 1;
                firstReb.send_amt = sendFirstAmt;
                // Date only, with the time of day removed, for the instalment paid today.
                firstReb.send_date = new DateTime(curDate.Year, curDate.Month, curDate.Day);
                // "1" marks this first instalment as already paid out, since its amount is added
                // to the card at once below; later instalments get "0".
                firstReb.send_flag = "1";
                firstReb.oper_id = oper_id;
                // Only the first instalment gets an oper_date; later ones stay null and
                // sqlJoin2Rebate sends DBNull for them.
                firstReb.oper_date = curDate;
                firstReb.flow_no = "";
                firstReb.memo = "首次充值返利";
                lstReb.Add(firstReb);
                //增加返利金额到卡余额
                var vip0 = vip.FirstOrDefault(e => e.card_id == card_id.Trim());
                if (vip0 != null)
                {
                    // residual_amt is stored encrypted: it is decrypted (null counts as 0), the
                    // first instalment is added and the result is encrypted again before the
                    // guarded update writes it.
                    var residual_amt = vip0.residual_amt == null ? 0 : LockOper.AmountDecrypt(vip0.residual_amt);
                    vip0.residual_amt = LockOper.AmountEncrypt(residual_amt + sendFirstAmt);
                }
                // The first save-detail row for the card serves as the template for the gift row;
                // without one, no gift row is added.
                var savelst0 = savelist.FirstOrDefault(e => e.card_id == card_id.Trim());
                if (savelst0 != null)
                {
                    t_rm_vip_savelist save0 = new t_rm_vip_savelist();
                    save0.card_id = savelst0.card_id;
                    save0.card_no = savelst0.card_no;
                    save0.card_type = savelst0.card_type;
                    save0.branch_no = savelst0.branch_no;
                    save0.flow_no = savelst0.flow_no;
                    // db_flag 1 marks a stored-value entry, as the existing comment notes; 3 would
                    // be an authorised recharge.
                    save0.db_flag = 1; //db_flag=3 表示授权充值 ,db_flag=1 表示储值
                    // The gift row records the first instalment as its amount, e.g. 33.33 for 100
                    // over 3 instalments.
                    save0.consum_amt = sendFirstAmt;
                    // The balance after the gift is the template's remaining amount plus the first
                    // instalment.
                    save0.remain_amt = savelst0.remain_amt + sendFirstAmt;
                    save0.oper_des = "充值赠送金额返利";
                    save0.oper_type = "4"; //赠送
                    save0.oper_id = savelst0.oper_id;
                    save0.ope_date = savelst0.ope_date; //此处销售时间使用原vip_savelist表的ope_date字段数据
                    save0.memo = savelst0.memo ?? "";
                    save0.real_amt = sendFirstAmt;
                    save0.sale_qty = 0;
                    save0.memo = savelst0.memo;
                    save0.com_flag = "0";
                    save0.pay_num = 0;
                    // Appended to the shared list, so sqlJoin2SaveList writes it in the same
                    // transaction as the recharge rows.
                    savelist.Add(save0);
                }

                // Creates the not yet paid instalments 2..sendCnt, one month apart from today.
                for (int i = 1; i < sendCnt; i++)
                {
                    // Instalment i is dated i months after today; e.g. today plus 1, 2 months for
                    // instalments 2 and 3.
                    var forwareDate = curDate.AddMonths(i);
                    var nextMonthDays = DateTime.DaysInMonth(forwareDate.Year, forwareDate.Month);

                    //若当前日大于目标月的天数，取目标月最后一日
                    var fwdday = curDate;
                    // When today's day number exceeds the target month's days, the target
                    // month's last day is used. Example: the 31st mapped to a 28-day month gives
                    // the 28th; otherwise AddMonths keeps the day.
                    if (curDate.Day > nextMonthDays)
                    {
                        fwdday = new DateTime(forwareDate.Year, forwareDate.Month, nextMonthDays);
                    }
                    else
                    {
                        fwdday = forwareDate;
                    }
                    // The last instalment takes the remainder so that the instalments add up
                    // exactly to sendAmt: 100 - 33.33 × 2 = 33.34.
                    if (i == sendCnt -1)
                    {
                        sendFirstAmt = sendAmt - sendFirstAmt * (sendCnt - 1);
                    }

                    t_rm_vip_rebate reb = new t_rm_vip_rebate();
                    reb.card_id = card_id;
                    reb.voucher_no = voucher_no;
                    reb.oper_type = "A";
                    // Numbers the instalments 1..sendCnt; the first one above is 1.
                    reb.send_cnt = i + 1;
                    reb.send_amt = sendFirstAmt;
                    reb.send_date = new DateTime(fwdday.Year, fwdday.Month, fwdday.Day);
                    // "0" marks a pending instalment, which the code here never pays out; it has
                    // no operator, flow number, memo or oper_date.
                    reb.send_flag = "0";
                    reb.oper_id = "";
                    reb.flow_no = "";
                    reb.memo = "";
                    lstReb.Add(reb);
                }
               
            }
            // For sendCnt 3 the list holds three rows, one paid and two pending.
            return lstReb;
        }
        /// <summary>
        /// Collects rebate instalments for every recharge in the batch into one list; all of them
        /// share flow_no as voucher_no.
        /// </summary>
        public List<t_rm_vip_rebate> BatchGenerateRebate(List<ValueCardBatchRechargeDTO> rechargeLst, string oper_id, string flow_no
            , ref List<t_rm_vip_info> vip, ref List<t_rm_vip_savelist> savelist)
        {
            List<t_rm_vip_rebate> lst = new List<t_rm_vip_rebate>();
            foreach (var item in rechargeLst)
            {
                // Recharges without a gift amount get no rebate rows and their card and
                // save-detail entities are left unchanged.
                if (item.send_amt == null)
                {
                    continue;
                }
                // Passes the shared lists by ref so that first instalments change the same card
                // balances and save-detail list that BatchRecharge writes.
                var lstItem= GenerateSaveRebate(item.card_id, flow_no, (decimal)item.send_amt, item.send_cnt, oper_id, ref vip, ref savelist);
                if (lstItem.Any())
                {
                    lst.AddRange(lstItem);
                }
            }
            return lst;
        }
        #endregion
        /// <summary>
        /// Turns a two-column table into recharge DTOs: column 0 is the card number, column 1 the
        /// amount. Gift, payment and points amounts start at 0.
        /// </summary>
        private List<ValueCardBatchRechargeDTO> ConvertDt2RechargeDTO(DataTable dt)
        {
            List<ValueCardBatchRechargeDTO> lst = new List<ValueCardBatchRechargeDTO>();
            DataRowCollection rows = dt.Rows;
            foreach (DataRow item in rows )
            {
                ValueCardBatchRechargeDTO model = new ValueCardBatchRechargeDTO();
                model.send_amt = 0;
                model.pay_amt = 0;
                model.send_acc = 0;
                // Rows with an empty or blank card number are skipped rather than reported.
                var c1 = item[0];
                if (c1 == null || c1.ToString().Trim() == "")
                {
                    continue;
                }
                var cardno = c1.ToString().Trim();
                // A DBNull cell turns into an empty string, which TryParse rejects, so rows with
                // no amount are dropped as well.
                var price = item[1] == null ? "0" : item[1].ToString();
                decimal p = 0;
                // Parsed with the current culture, so a decimal separator that the culture does
                // not accept makes the row be skipped.
                bool isNumeric= decimal.TryParse( price, out p);
                if (!isNumeric)
                {
                    continue;
                }
                // card_id gets the trimmed card number from column 0.
                model.recharge_amt = p;
                model.card_id = cardno;
                lst.Add(model);
            }
            // Only rows with both a card number and a numeric amount are kept, in table order.
            return lst ;
        }
        /// <summary>
        /// Shorthand for TryInt with a default of 0.
        /// </summary>
        public int TryInt(object obj)
        {
            return TryInt(obj, 0);
        }
        /// <summary>
        /// Converts an object to int, returning defInt for null, DBNull, an empty string or a value
        /// that does not parse.
        /// </summary>
        public int TryInt(object obj, int defInt)
        {
            int ret = 0;
            if ((obj == null) || (obj == DBNull.Value) || (obj.Equals(string.Empty)))
                return defInt;

            // Removes the currency symbols ￥ and $ before parsing, e.g. "$12" becomes "12".
            obj = obj.ToString().Replace("￥", "").Replace("$", "");
            // A value with a dot goes through float first: "12.00" → 12 → "12" → 12. "12.5" gives
            // "12.5", which int.TryParse rejects, so defInt is returned. Text such as "a.b" makes
            // float.Parse throw.
            if (obj.ToString().Contains("."))
            {
                obj = float.Parse(obj.ToString());
            }
            if (int.TryParse(obj.ToString(), out ret))
                return ret;
            return defInt;
        }

        public void GetSavingGrant(string branch_no)
        {
        }
        #region 返回注入金额
        public decimal GetSendAmtByRechargeAmt(decimal? rechargeAmt, string branchno, bool isVip,string vip_type = "")
        {
            // Returns the largest gift amount among the active rules whose minimum recharge the
            // amount reaches, or 0 if no rule matches or the query fails.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"select max(send_amt) from [t_rm_vip_saveset] where 1=1 ");
            // With isVip only rules whose branch_no contains branchno match; otherwise rules for
            // 'ALL' branches match too.
            if (isVip)
                sql.Append(" and branch_no like @BranchNo ");
            else
                sql.Append(" and (branch_no='ALL' or branch_no like @BranchNo) ");

            // Without vip_type the card-type filter is left out and every card type matches.
            if (!string.IsNullOrEmpty(vip_type))
            {
                // viptype_list is a pipe-separated list; wrapping both sides in pipes matches
                // whole entries only, e.g. type "B2" matches "A1|B2" through "|A1|B2|" but does
                // not match "AB2".
                sql.Append(" and ( viptype_list='ALL' or charindex('|' + @VipType + '|','|'+rtrim(viptype_list)+'|') > 0 ) ");
            }
            // A rule applies once the recharge reaches its start_amt; taking MAX then picks the
            // largest gift of all rules that apply.
            sql.Append(" and start_amt <= @RechareAmt  ");
            // Keeps rules whose begin_date is on or before today and whose end_date is on or after
            // today, counting in whole days.
            sql.Append(@"  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");
            // @VipType is always added, even when the query text has no card-type filter.
            SqlParameter[] prams = new SqlParameter[]{
                 new SqlParameter("@RechareAmt",rechargeAmt),
                 new SqlParameter("@BranchNo","%"+branchno+"%"),
                 new SqlParameter("@VipType",(vip_type ?? "").Trim())
            };

            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                dbConn.Open();
                var dbTrans = dbConn.BeginTransaction();
                try
                {
                    var cmd = dbConn.CreateCommand();
                    cmd.Transaction = dbTrans;
                    cmd.CommandText = sql.ToString();
                    cmd.Parameters.AddRange(prams);
                    object obj = cmd.ExecuteScalar();
                    // MAX over no rows gives NULL, so no matching rule means 0 gift.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        return 0;
                    // Converted with the TryDec extension.
                    return obj.TryDec();
                }
                catch (Exception ex)
                {
                    // Any error also gives 0, the same as no matching rule.
                    return 0;
                }
            }
        }
        #endregion
        #region 返回加注金额
        public decimal? GetSendAcc(decimal? RechareAmt, decimal? SendAmt, bool isVip, string BranchNo, string vip_type)
        {
            // Like GetSendAmtByRechargeAmt, but it returns the largest points bonus among the
            // active rules whose gift amount equals SendAmt exactly; a null send_acc counts as 0.
            StringBuilder sql = new StringBuilder();
            sql.Append(@" select MAX(isnull(send_acc,0)) from [t_rm_vip_saveset] where 1=1 ");
            if (isVip)
                sql.Append(" and branch_no like @BranchNo ");
            else
                sql.Append(" and (branch_no='ALL' or branch_no like @BranchNo) ");

            if (!string.IsNullOrEmpty(vip_type))
            {
                sql.Append(" and ( viptype_list='ALL' or charindex('|' + @VipType + '|','|'+rtrim(viptype_list)+'|') > 0 ) ");
            }
            // Exact match on the gift amount ties the points bonus to the same rule tier that
            // produced SendAmt.
            sql.Append(" and send_amt=@SendAmt ");
            sql.Append(" and start_amt <= @RechareAmt  ");
            sql.Append(@"  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");
            SqlParameter[] prams = new SqlParameter[]{
                 new SqlParameter("@RechareAmt",RechareAmt),
                  new SqlParameter("@BranchNo","%"+BranchNo+"%"),
                  new SqlParameter("@SendAmt",SendAmt),
                  new SqlParameter("@VipType",(vip_type ?? "").Trim())
            };

            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                dbConn.Open();
                var dbTrans = dbConn.BeginTransaction();
                try
                {
                    var cmd = dbConn.CreateCommand();
                    cmd.Transaction = dbTrans;
                    cmd.CommandText = sql.ToString();
                    cmd.Parameters.AddRange(prams);
                    object obj = cmd.ExecuteScalar();
                    // No matching rule gives 0 points.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        return 0;
                    return obj.TryDec();
                }
                catch (Exception ex)
                {
                    // Errors also give 0 points.
                    return 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// 生成储值加注;
        /// 例如：权益充值10%加注,加赠金额按50-100，充值；
        /// 10%需要单独设置一行规则，返利方式：采用金额方式设置,
        /// 则加赠比例*充值金额与充值金额区间匹配时分摊，得到加赠（返利）金额
        /// </summary>
        /// <param name="RechareAmt"></param>
        /// <param name="SendAmt"></param>
        /// <param name="isVip"></param>
        /// <param name="BranchNo"></param>
        /// <returns></returns>
        public decimal? GetSendAccType(decimal? RechareAmt, decimal? SendAmt, bool isVip, string BranchNo, string vip_type)
        {
            // Returns the points bonus of the best matching rule: a fixed send_acc when acc_type
            // is '0', or recharge × send_acc when it is '1', e.g. 500 × 0.1 = 50; any other type
            // gives 0.
            StringBuilder sql = new StringBuilder();
            sql.Append(@" select (case when acc_type='0' 
	                                      then isnull(send_acc,0) 
	                                      when acc_type='1' 
	                                      then (@RechareAmt*isnull(send_acc,0)) else 0 end) as send_acc from [t_rm_vip_saveset] where 1=1 ");
            // Same branch filter as the other rule queries: only matching branches for VIP, plus
            // 'ALL' otherwise.
            if (isVip)
                sql.Append(" and branch_no like @BranchNo ");
            else
                sql.Append(" and (branch_no='ALL' or branch_no like @BranchNo) ");

            if (!string.IsNullOrEmpty(vip_type))
            {
                sql.Append(" and ( viptype_list='ALL' or charindex('|' + @VipType + '|','|'+rtrim(viptype_list)+'|') > 0 ) ");
            }
            // Only rules with exactly this gift amount take part.
            sql.Append(" and send_amt=@SendAmt ");
            sql.Append(" and start_amt <= @RechareAmt  ");
            // Sorted by highest start_amt, then gift, then bonus; ExecuteScalar reads only the
            // first row, so the highest tier that applies decides the result.
            sql.Append(@"  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0  order by start_amt desc  
                        ,send_amt desc
                        ,send_acc desc  ");
            SqlParameter[] prams = new SqlParameter[]{
                 new SqlParameter("@RechareAmt",RechareAmt),
                  new SqlParameter("@BranchNo","%"+BranchNo+"%"),
                  new SqlParameter("@SendAmt",SendAmt),
                  new SqlParameter("@VipType",(vip_type ?? "").Trim())
            };

            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                dbConn.Open();
                var dbTrans = dbConn.BeginTransaction();
                try
                {
                    var cmd = dbConn.CreateCommand();
                    cmd.Transaction = dbTrans;
                    cmd.CommandText = sql.ToString();
                    cmd.Parameters.AddRange(prams);
                    object obj = cmd.ExecuteScalar();
                    // No matching rule gives 0.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        return 0;

                    return obj.TryDec();
                }
                catch (Exception ex)
                {
                    // Errors also give 0.
                    return 0;
                }
            }
        }

        /// <summary>
        /// 返回赠送次数
        /// </summary>
        /// <param name="RechareAmt"></param>
        /// <param name="SendAmt"></param>
        /// <param name="isVip"></param>
        /// <param name="BranchNo"></param>
        /// <returns></returns>
        public decimal? GetSendCnt(decimal? RechareAmt, decimal? SendAmt, bool isVip, string BranchNo, string vip_type)
        {
            // Returns the largest instalment count among the active rules with this gift amount,
            // counting a null send_cnt as 1.
            StringBuilder sql = new StringBuilder();
            sql.Append(@" select MAX(isnull(send_cnt,1)) from [t_rm_vip_saveset] where 1=1 ");
            if (isVip)
                sql.Append(" and branch_no like @BranchNo ");
            else
                sql.Append(" and (branch_no='ALL' or branch_no like @BranchNo) ");

            if (!string.IsNullOrEmpty(vip_type))
            {
                sql.Append(" and ( viptype_list='ALL' or charindex('|' + @VipType + '|','|'+rtrim(viptype_list)+'|') > 0 ) ");
            }
            // Exact gift-amount match ties the count to the same rule tier as SendAmt.
            sql.Append(" and send_amt=@SendAmt ");
            sql.Append(" and start_amt <= @RechareAmt  ");
            sql.Append(@"  and datediff(day,getdate(),begin_date) <=0 and datediff(day,getdate(),end_date) >=0   ");
            SqlParameter[] prams = new SqlParameter[]{
                 new SqlParameter("@RechareAmt",RechareAmt),
                  new SqlParameter("@BranchNo","%"+BranchNo+"%"),
                  new SqlParameter("@SendAmt",SendAmt),
                  new SqlParameter("@VipType",(vip_type ?? "").Trim())
            };

            using (SqlConnection dbConn = new SqlConnection(this.Repository.Database.Connection.ConnectionString))
            {
                dbConn.Open();
                var dbTrans = dbConn.BeginTransaction();
                try
                {
                    var cmd = dbConn.CreateCommand();
                    cmd.Transaction = dbTrans;
                    cmd.CommandText = sql.ToString();
                    cmd.Parameters.AddRange(prams);
                    object obj = cmd.ExecuteScalar();
                    // No matching rule gives 1, which GenerateSaveRebate treats as no instalment
                    // rebates.
                    if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
                        return 1;
                    // Converted with the TryInt extension, with 1 as the fallback.
                    return obj.TryInt(1);
                }
                catch (Exception ex)
                {
                    // Errors also fall back to a single instalment.
                    return 1;
                }
            }
        }

        #region 系统参数设置
        /// <summary>
        /// 储值卡分区
        /// </summary>
        public string VipManageByArea
        {
            get
            {
                // Read from system settings on each access, with "0" as the default value.
                return base.SysSettingSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);
            }
        }
        /// <summary>
        /// 储值卡允许手工赠送 0-不允许，1-允许
        /// </summary>
        public string PosSavPlus
        {
            get
            {
                // Read on each access; "1" allows a manual gift, and the default "0" does not.
                return base.SysSettingSrv.GetSystemValByVarId("pos_sav_plus", "0", true);
            }
        }
        /// <summary>
        /// 储值卡返现余额比率
        /// </summary>
        public string VipsavAmtEqual
        {
            get
            {
                // Read on each access, with default "0".
                return base.SysSettingSrv.GetSystemValByVarId("vip_sav_amt_equal", "0", true);
            }
        }
        /// <summary>
        /// 当快速充值 0-不控制，1 -依据加盟储值授权控制
        /// </summary>
        public string SavingGrantSet
        {
            get
            {
                // Read on each access; "1" applies the franchise-grant limit that the second
                // BatchRecharge overload checks, and the default "0" does not.
                return base.SysSettingSrv.GetSystemValByVarId("saving_grant_set", "0", true);
            }
        }

        
        #endregion
         
    }
}
