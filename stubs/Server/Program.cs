// Stand-in for the app's API server and for the novel site that Comic.Modols' WuxiaworldCo_Translator reads:
// one host. Settings: --urls (default http://localhost:5000), COMIC_DATA (the data file, default
// novels.json beside the program), WUXIAWORLDCO_URL and WUXIAWORLDCO_MOBILE_URL (default: this server).
// An API call x.Method(a, b) on interface IName is POST /api/IName/Method with the JSON body
// { "a": ..., "b": ... }; the answer is JSON. Every call but IDbController.Authenticate needs
// "Authorization: Bearer {token}" with the token Authenticate gave, else 401.
using Comic.Modols;
using Comic.Modols.Interface.API;
using Comic.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
Data.Path = app.Configuration["COMIC_DATA"] ?? Path.Combine(AppContext.BaseDirectory, "novels.json");
var self = (app.Configuration["urls"] ?? "http://localhost:5000").Split(';')[0].TrimEnd('/');
foreach (var name in new[] { "WUXIAWORLDCO_URL", "WUXIAWORLDCO_MOBILE_URL" })
    if (Environment.GetEnvironmentVariable(name) == null) Environment.SetEnvironmentVariable(name, self);

var store = new Store();
var controllers = new Dictionary<string, (Type Interface, Func<Context, object> Create)>
{
    [nameof(IDbController)] = (typeof(IDbController), c => new DbApi(c)),
    [nameof(IBoxNovelController)] = (typeof(IBoxNovelController), c => new DataSourceApi(c, Translator.BoxNovelDotCom)),
    [nameof(INovelOverController)] = (typeof(INovelOverController), c => new DataSourceApi(c, Translator.NovelOver)),
    [nameof(IWuxiaworldController)] = (typeof(IWuxiaworldController), c => new DataSourceApi(c, Translator.ReadLightNovel)),
    [nameof(IFullNovelController)] = (typeof(IFullNovelController), c => new DataSourceApi(c, Translator.FullNovelTranslator)),
    [nameof(IWuxiaworldCoController)] = (typeof(IWuxiaworldCoController), c => new NoveLiveApi(c)),
};

Site.Map(app);
app.MapPost("/api/{controller}/{method}", async (HttpContext http, string controller, string method) =>
{
    if (!controllers.TryGetValue(controller, out var target)) return Results.NotFound();
    var info = target.Interface.GetInterfaces().Prepend(target.Interface).SelectMany(i => i.GetMethods()).FirstOrDefault(m => m.Name == method);
    if (info == null) return Results.NotFound();
    var text = await new StreamReader(http.Request.Body).ReadToEndAsync();
    var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
    var header = http.Request.Headers.Authorization.ToString();
    object result;
    lock (store)
    {
        var account = store.ByToken(header.StartsWith("Bearer ") ? header[7..] : null);
        if (account == null && !(controller == nameof(IDbController) && method == nameof(IDbController.Authenticate)))
            return Results.Unauthorized();
        var args = info.GetParameters().Select(p => body[p.Name] is { } value && value.Type != JTokenType.Null
            ? value.ToObject(p.ParameterType)
            : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
        result = info.Invoke(target.Create(new Context(store, account, $"{http.Request.Scheme}://{http.Request.Host}")), args);
    }
    return Results.Content(JsonConvert.SerializeObject(result), "application/json");
});

app.Run();
