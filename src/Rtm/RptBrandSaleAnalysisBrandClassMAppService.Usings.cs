using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
}
