// Stand-in for the Rest.API.Translator package (not served here): the members the project calls.
// A call on an interface named I...Controller is one POST to {base}/api/{interface}/{method} with
// the arguments as JSON, by parameter name; a call on any other interface reads one page of a
// site: a GET of its URL argument, or of the base address when it has none.
// JSON answers are read as JSON, any other answer is given back as its text.
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Rest.API.Translator
{
    public class APIController<T> : IDisposable
    {
        private readonly HttpClient _client = new HttpClient();
        private readonly string _baseUrl;
        private readonly Action<HttpRequestHeaders> _auth;

        /// <param name="auth">Runs when the server answers 401; the call is then tried once more.</param>
        public APIController(string baseUrl, Action<HttpRequestHeaders> auth = null)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            _auth = auth;
        }

        public TResult Execute<TResult>(Expression<Func<T, TResult>> call) => ExecuteAsync(call).GetAwaiter().GetResult();

        public async Task<TResult> ExecuteAsync<TResult>(Expression<Func<T, TResult>> call)
        {
            var body = (MethodCallExpression)call.Body;
            var args = body.Arguments.Select(a => Expression.Lambda(a).Compile().DynamicInvoke()).ToArray();
            var response = await Send(body.Method, args).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized && _auth != null)
            {
                _auth(_client.DefaultRequestHeaders);
                response = await Send(body.Method, args).ConfigureAwait(false);
            }
            response.EnsureSuccessStatusCode();
            var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.Content.Headers.ContentType?.MediaType == "application/json")
                return JsonConvert.DeserializeObject<TResult>(text);
            return (TResult)(object)text;
        }

        private Task<HttpResponseMessage> Send(MethodInfo method, object[] args)
        {
            if (!typeof(T).Name.EndsWith("Controller"))
                return _client.GetAsync(args.OfType<string>().FirstOrDefault() ?? _baseUrl);
            var json = JsonConvert.SerializeObject(method.GetParameters().Select((p, i) => new { p.Name, Value = args[i] }).ToDictionary(x => x.Name, x => x.Value));
            return _client.PostAsync($"{_baseUrl}/api/{typeof(T).Name}/{method.Name}", new StringContent(json, Encoding.UTF8, "application/json"));
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
