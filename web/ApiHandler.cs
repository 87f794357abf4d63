/*
 * Dispatches HTTP POSTs to application service methods found by reflection. ProcessRequest checks
 * the path and the verb; Invoke then finds the service type in the Application assembly, picks an
 * overload by the JSON argument names, binds each argument, sets the login context, calls the
 * method on a new instance and serializes the result, the by-ref values and the object arguments.
 * Bind turns JSON into parameter types, with special forms for free-form dictionaries, expression
 * filter lists and grouped report mappings. Every outcome, success or error, is a JSON string with
 * a status code that ProcessRequest writes out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace EVMETOR.ESHOP5.Web
{
    /// <summary>
    /// POST /api/&lt;Module&gt;/&lt;Service&gt;/&lt;Method&gt; with a JSON object of named arguments:
    /// creates EVMETOR.ESHOP5.Application.&lt;Module&gt;.&lt;Service&gt;, calls that public method and answers
    /// {"result": ..., "out": {ref and out values by name}, "args": {the object arguments as the call left them}};
    /// errors answer {"error": ...} with a non-200 status.
    /// The logged-in context (GlobalContext.Gvar) comes from the headers X-Oper-Id and X-Branch-No, else from the
    /// arguments currentOperId/operId and currentBranchNo/branchNo, completed from the branch and the operator's rights.
    /// </summary>
    public class ApiHandler : IHttpHandler
    {
        /// <summary>
        /// Service types are looked up only in the assembly that defines ReferenceColumnDTO.
        /// </summary>
        private static readonly Assembly Application = typeof(EVMETOR.ESHOP5.Application.ReferenceColumnDTO).Assembly;

        /// <summary>Arguments and results carry every public property, also on DTOs marked [DataContract] without [DataMember].</summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new AllPropertiesResolver() });

        /// <summary>
        /// The handler has no instance fields and all its helpers are static, so one instance can
        /// serve every request.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            // For "/api/Sales/Order/Get/" the trim gives "api/Sales/Order/Get", which splits into
            // four parts; a fifth segment or a missing one yields 404.
            string[] parts = context.Request.Path.Trim('/').Split('/');
            int status;
            string answer;
            if (parts.Length != 4 || !string.Equals(parts[0], "api", StringComparison.OrdinalIgnoreCase))
            {
                status = 404;
                answer = Error("expected /api/<Module>/<Service>/<Method>");
            }
            else if (context.Request.HttpMethod != "POST")
            {
                status = 405;
                answer = Error("use POST");
            }
            else
            {
                // Header values are null when the headers are absent, and LoginContext then falls
                // back to the arguments.
                answer = Invoke(parts[1], parts[2], parts[3], body, out status,
                    context.Request.Headers["X-Oper-Id"], context.Request.Headers["X-Branch-No"]);
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.Write(answer);
        }

        /// <summary>Calls Application.&lt;module&gt;.&lt;service&gt;.&lt;method&gt; with the named arguments of <paramref name="json"/>.</summary>
        public static string Invoke(string module, string service, string method, string json, out int status,
            string operId = null, string branchNo = null)
        {
            Type type = FindService(module, service);
            if (type == null)
            {
                status = 404;
                return Error(string.Format("unknown service {0}/{1}", module, service));
            }
            JObject args;
            try
            {
                // An empty or whitespace body counts as no arguments; a JSON array or a scalar
                // body fails to parse as an object and gives 400.
                args = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
            }
            catch (JsonException ex)
            {
                status = 400;
                return Error("the body is not a JSON object: " + ex.Message);
            }
            // The overload is chosen only from argument names, before any value is converted, so a
            // wrongly typed value shows up later as a 400 from Bind.
            MethodInfo target = FindMethod(type, method, args);
            if (target == null)
            {
                status = 404;
                return Error(string.Format("{0} has no public method {1} taking ({2})", type.FullName, method,
                    string.Join(", ", args.Properties().Select(p => p.Name))));
            }
            ParameterInfo[] pars = target.GetParameters();
            object[] values;
            bool freeForm;
            try
            {
                // Any conversion failure, including an unknown filter property or a non-numeric
                // report key, is reported as 400 here, before the login context is set or the
                // service is created.
                values = Bind(type, pars, args, true, out freeForm);
            }
            catch (Exception ex)
            {
                status = 400;
                return Error("bad argument: " + ex.Message);
            }
            try
            {
                // Set before the call so the service can read who is calling; it becomes null when
                // neither an operator nor a branch is given.
                GlobalContext.Gvar = LoginContext(args, operId, branchNo);
                object result;
                try
                {
                    // Each call gets a new service instance from its parameterless constructor.
                    result = target.Invoke(Activator.CreateInstance(type), values);
                }
                catch (TargetInvocationException ex) when (freeForm && (ex.InnerException is InvalidCastException
                    || ex.InnerException is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException))
                {
                    // Some services read their free-form arguments as JTokens (ToObject<T>()), others cast them to plain
                    // values: a service that failed reading one way is called again with the other.
                    values = Bind(type, pars, args, false, out freeForm);
                    // The retry binds again with plain values and uses another new instance; any
                    // failure from it falls to the outer catch as 500.
                    result = target.Invoke(Activator.CreateInstance(type), values);
                }
                var outs = new JObject();
                // MethodInfo.Invoke writes ref and out results back into the values array, which
                // is why they are read from values[i] after the call.
                for (int i = 0; i < pars.Length; i++)
                    if (pars[i].ParameterType.IsByRef)
                        outs[pars[i].Name] = values[i] == null ? JValue.CreateNull() : JToken.FromObject(values[i], Serializer);
                // Objects the method fills in (a print DTO's content, an export DataTable) come back as they are after the call.
                var filled = new JObject();
                // Only reference-type, non-string arguments that are not dictionaries or filter
                // lists are echoed back; strings, numbers, free-form maps and filters are left
                // out.
                for (int i = 0; i < pars.Length; i++)
                    if (!pars[i].ParameterType.IsByRef && values[i] != null && !pars[i].ParameterType.IsValueType
                        && pars[i].ParameterType != typeof(string) && !(values[i] is System.Collections.IDictionary)
                        && !(values[i] is IEnumerable<LambdaExpression>))
                        filled[pars[i].Name] = JToken.FromObject(values[i], Serializer);
                var answer = new JObject();
                // A void method or a null result both answer "result": null.
                answer["result"] = target.ReturnType == typeof(void) || result == null ? JValue.CreateNull() : JToken.FromObject(result, Serializer);
                answer["out"] = outs;
                answer["args"] = filled;
                status = 200;
                return answer.ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                // Exceptions are unwrapped through every TargetInvocationException layer, so the
                // answer names the service's own exception type, for example
                // "InvalidOperationException: ...".
                status = 500;
                return Error(ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// The method's arguments from the JSON object by parameter name. Free-form arguments (Dictionary&lt;string, object&gt;)
        /// keep the client's values as JTokens, or, with <paramref name="tokens"/> false, as plain values. A filter
        /// (List&lt;Expression&lt;Func&lt;T, bool&gt;&gt;&gt;) is written {"property": value, ...}: x.property == value for each. A grouped
        /// report's mapping (Dictionary&lt;int, object&gt;) takes its whole numbers as int and its objects as the report's row type.
        /// </summary>
        private static object[] Bind(Type service, ParameterInfo[] pars, JObject args, bool tokens, out bool freeForm)
        {
            // Each slot matches the parameter at the same index, which is the order
            // MethodInfo.Invoke needs.
            var values = new object[pars.Length];
            freeForm = false;
            for (int i = 0; i < pars.Length; i++)
            {
                // A ref or out parameter type such as Decimal& is reduced to Decimal so that it
                // can be converted and defaulted like a plain one.
                Type pt = pars[i].ParameterType.IsByRef ? pars[i].ParameterType.GetElementType() : pars[i].ParameterType;
                // Names match without regard to case; if two properties differ only in case, the
                // first one in the body wins.
                JToken token = args.Properties().Where(p => string.Equals(p.Name, pars[i].Name, StringComparison.OrdinalIgnoreCase))
                    .Select(p => p.Value).FirstOrDefault();
                // The branches are tried in order: free-form map, filter list, report mapping,
                // plain conversion, declared default, then zero or null. Out parameters never read
                // JSON and always take their default or zero.
                if (token != null && !pars[i].IsOut && pt == typeof(Dictionary<string, object>) && token is JObject)
                {
                    freeForm = true;
                    values[i] = tokens ? ((JObject)token).Properties().ToDictionary(p => p.Name, p => (object)p.Value)
                        : ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                }
                else if (token is JObject && !pars[i].IsOut && FilterRow(pt) != null)
                    values[i] = Filters(pt, FilterRow(pt), (JObject)token);
                else if (token is JObject && !pars[i].IsOut && pt == typeof(Dictionary<int, object>) && ReportRow(service) != null)
                    values[i] = ((JObject)token).Properties().ToDictionary(p => int.Parse(p.Name), p => p.Value.Type == JTokenType.Integer
                        ? p.Value.ToObject<int>() : p.Value.ToObject(p.Value is JObject ? ReportRow(service) : typeof(object), Serializer));
                else if (token != null && !pars[i].IsOut)
                    values[i] = token.ToObject(pt, Serializer);
                else if (pars[i].HasDefaultValue)
                    values[i] = pars[i].DefaultValue;
                else
                    values[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
            }
            // freeForm is true when at least one free-form map was bound, which is what allows
            // Invoke to retry.
            return values;
        }

        /// <summary>T of a filter list List&lt;Expression&lt;Func&lt;T, bool&gt;&gt;&gt;, else null.</summary>
        private static Type FilterRow(Type type)
        {
            // For List<Expression<Func<Item, bool>>> this takes Expression<Func<Item, bool>>, then
            // the generic arguments of Func, giving Item and bool.
            Type lambda = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            Type[] func = lambda != null && lambda.IsGenericType && lambda.GetGenericTypeDefinition() == typeof(Expression<>)
                ? lambda.GetGenericArguments()[0].GetGenericArguments() : null;
            // Only a two-argument Func whose last type is bool counts, so Func<Item, int> or a
            // plain list gives null.
            return func != null && func.Length == 2 && func[1] == typeof(bool) ? func[0] : null;
        }

        /// <summary>x =&gt; x.property == value for each property of the object (its most derived declaration), the value as a parameter.</summary>
        private static object Filters(Type listType, Type row, JObject filter)
        {
            // One lambda is added per JSON property, so an empty object gives an empty list.
            var list = (System.Collections.IList)Activator.CreateInstance(listType);
            foreach (JProperty p in filter.Properties())
            {
                // Walking up from the row type with DeclaredOnly finds the most derived
                // declaration first, so a property that hides a base one is not ambiguous.
                PropertyInfo property = null;
                for (Type t = row; property == null && t != null; t = t.BaseType)
                    property = t.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property == null) throw new ArgumentException(string.Format("{0} has no property {1}", row.Name, p.Name));
                ParameterExpression x = Expression.Parameter(row, "x");
                // The JSON value is converted to the property's exact type, so {"status": 1}
                // against a string property compares with "1".
                object box = Activator.CreateInstance(typeof(System.Runtime.CompilerServices.StrongBox<>).MakeGenericType(property.PropertyType),
                    p.Value.ToObject(property.PropertyType, Serializer));
                // The value is read as a field of a boxed object rather than put in as a constant,
                // the shape a captured local variable gives, e.g. x => x.status == box.Value.
                list.Add(Expression.Lambda(Expression.Equal(Expression.Property(x, property), Expression.Field(Expression.Constant(box), "Value")), x));
            }
            return list;
        }

        /// <summary>T of the BaseGroupReportAppService&lt;T&gt; the service derives from, else null.</summary>
        private static Type ReportRow(Type service)
        {
            // Walks the whole base chain, so a service deriving from BaseGroupReportAppService<T>
            // through other classes still yields T.
            for (Type t = service; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EVMETOR.ESHOP5.Application.Core.BaseGroupReportAppService<>))
                    return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>A free-form value as the services cast it: a number as decimal, a list of values as List&lt;string&gt;.</summary>
        private static object Plain(JToken token)
        {
            // Every JSON number, integer or not, becomes decimal: 3 gives 3m and 2.5 gives 2.5m.
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float) return token.ToObject<decimal>();
            // An array of scalars becomes strings: ["a", 1] gives a List<string> holding "a" and
            // "1"; an array holding objects stays a JToken.
            if (token is JArray && token.All(t => t is JValue)) return token.Select(t => (string)t).ToList();
            // Other scalars give their raw value, and JSON null gives null; objects stay as
            // JTokens.
            return token is JValue ? ((JValue)token).Value : token;
        }

        /// <summary>Who calls: the operator and login branch, the branch's trade type and head, the operator's item data rights.</summary>
        private static GlobalVariable LoginContext(JObject args, string operId, string branchNo)
        {
            // Headers take precedence; currentOperId is accepted as well as operId, whichever
            // appears first in the body.
            operId = operId ?? Arg(args, "currentOperId", "operId");
            branchNo = branchNo ?? Arg(args, "currentBranchNo", "branchNo");
            // With neither value there is no logged-in context and Gvar is set to null.
            if (operId == null && branchNo == null) return null;
            var gvar = new GlobalVariable { OperId = operId, LoginBranchNo = branchNo, IsAreaOper = Arg(args, "isAreaLogin") == "true" };
            if (branchNo != null)
            {
                using (var repository = new EvmetorRepository())
                {
                    // An unknown branch number leaves TradeType and BranchHeader unset instead of
                    // failing.
                    var branch = repository.t_bd_branch_info.FirstOrDefault(b => b.branch_no == branchNo);
                    if (branch != null)
                    {
                        gvar.TradeType = branch.trade_type;
                        gvar.BranchHeader = branch.branch_header;
                    }
                }
            }
            if (operId != null)
            {
                // Class rights and brand rights are gathered separately from every matching
                // DataRight entry.
                List<DataRight> rights = new OperGrantService().GetDataRights(operId);
                List<string> classes = rights.Where(r => r.dataRightType == DataRightType.Class).SelectMany(r => r.typeList).ToList();
                List<string> brands = rights.Where(r => r.dataRightType == DataRightType.Brand).SelectMany(r => r.typeList).ToList();
                // Class rights take precedence: with any class the type is "0", with only brands
                // it is "1", with neither it is null.
                gvar.DataGrantType = classes.Count > 0 ? "0" : brands.Count > 0 ? "1" : null;
                // Each code is wrapped in single quotes with inner quotes doubled: codes 01 and
                // A'B give "'01','A''B'"; no rights give an empty string.
                gvar.ItemClsDataGrant = string.Join(",", classes.Select(c => "'" + c.Replace("'", "''") + "'"));
                gvar.ItemBrandDataGrant = string.Join(",", brands.Select(b => "'" + b.Replace("'", "''") + "'"));
            }
            return gvar;
        }

        /// <summary>
        /// Returns the first property matching any of the names, without regard to case; an absent
        /// value or a JSON null gives null.
        /// </summary>
        private static string Arg(JObject args, params string[] names)
        {
            JProperty found = args.Properties().FirstOrDefault(p => names.Any(n => string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase)));
            // The text form comes from JToken.ToString, so a string comes back without JSON
            // quotes.
            return found == null || found.Value.Type == JTokenType.Null ? null : found.Value.ToString();
        }

        private static Type FindService(string module, string service)
        {
            // Services of no module (GridCommonAppService) stand directly in EVMETOR.ESHOP5.Application: /api/Application/<Service>/...
            string name = "EVMETOR.ESHOP5.Application." + (module == "Application" ? "" : module + ".") + service;
            // An exact-case match is tried first and a case-insensitive one second, so "order"
            // still finds OrderAppService only if that spelling exists apart from case.
            return Application.GetType(name, false, false) ?? Application.GetType(name, false, true);
        }

        /// <summary>The public instance method of that name whose parameters take every given argument and lack none without a default.</summary>
        private static MethodInfo FindMethod(Type type, string name, JObject args)
        {
            // Argument names are compared without regard to case throughout the search.
            var given = new HashSet<string>(args.Properties().Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
            // Among candidates the one that uses the most given names wins, and ties go to the
            // fewest parameters: for {a, b}, M(a, b) beats M(a, b, c = 1).
            return type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == name && !m.IsGenericMethodDefinition)
                .Where(m => given.All(g => m.GetParameters().Any(p => string.Equals(p.Name, g, StringComparison.OrdinalIgnoreCase))))
                .Where(m => m.GetParameters().All(p => p.IsOut || p.HasDefaultValue || given.Contains(p.Name)))
                .OrderByDescending(m => m.GetParameters().Count(p => given.Contains(p.Name)))
                .ThenBy(m => m.GetParameters().Length)
                .FirstOrDefault();
        }

        /// <summary>
        /// Used both to read arguments and to write answers, so DataContract DTOs round-trip with
        /// all their properties.
        /// </summary>
        private sealed class AllPropertiesResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Types without [DataContract] keep the default member selection.
                if (objectType.GetCustomAttribute<System.Runtime.Serialization.DataContractAttribute>() == null)
                    return base.GetSerializableMembers(objectType);
                // Indexers are skipped because they cannot be serialized as named values;
                // [JsonIgnore] is still honoured.
                return objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<JsonIgnoreAttribute>() == null)
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // For DataContract types the base marks members without [DataMember] as ignored;
                // this clears that flag unless [JsonIgnore] is present.
                if (member.GetCustomAttribute<JsonIgnoreAttribute>() == null)
                    property.Ignored = false;
                return property;
            }
        }

        /// <summary>
        /// Building the error through JObject escapes quotes and other special characters in the
        /// message.
        /// </summary>
        private static string Error(string message)
        {
            return new JObject { ["error"] = message }.ToString(Formatting.None);
        }
    }
}
