using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {
        /// <summary>客户资料 for the printed sheet: the customer's address and phone (the mobile when it has one); empty when no customer (flag "C") has that number.</summary>
        public Dictionary<string, string> clientDetail(string custNo)
        {
            return WsmPrintInfo.Customer(Repository, custNo);
        }

        /// <summary>仓库资料 for the printed sheet: the branch's address and phone; empty when no branch has that number.</summary>
        public Dictionary<string, string> branchDetail(string branchNo)
        {
            return WsmPrintInfo.Branch(Repository, branchNo);
        }
    }
}
