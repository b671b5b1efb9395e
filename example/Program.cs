// The start: does the host's part. Loads WorkListApplicationModule, then reads commands from standard input:
//   login <userName> [permission ...]  |  logout  |  [name =] <Service>.<Method> <json object of the method's parameters>
// and prints one line per answer (the result as JSON, or "error: <message>"). An answer kept as `name` is used later
// as "$name" (its Id) or "$name.Path" (any JSON path of it), so an input can go on with the ids it created.
using System.Reflection;
using System.Text.RegularExpressions;
using Jalrinix.WorkList;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Volo.Abp;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

var provider = AbpApplicationFactory.Create<ExampleModule>();
var isService = provider.GetRequiredService<IServiceProviderIsService>();
var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).Where(x => isService.IsService(x)).ToList();
var serializer = JsonSerializer.Create(new JsonSerializerSettings
{
    ContractResolver = new WritableContractResolver(),
    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
});

var answers = new Dictionary<string, JToken>();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0 || line.TrimStart().StartsWith('#'))
    {
        continue;
    }

    try
    {
        var name = Regex.Match(line, @"^\s*(\w+)\s*=\s*");
        var words = Regex.Replace(line[name.Length..], @"\$(\w+)((\.\w+|\[\d+\])*)",
                x => answers[x.Groups[1].Value].SelectToken(x.Groups[2].Length > 0 ? x.Groups[2].Value.TrimStart('.') : "Id")!.ToString())
            .Trim().Split(' ', 2);
        var answer = await RunAsync(words[0], words.Length > 1 ? words[1] : "");
        if (name.Success)
        {
            answers[name.Groups[1].Value] = JToken.Parse(answer);
        }

        Console.WriteLine(answer);
    }
    catch (Exception e)
    {
        while (e is TargetInvocationException or AggregateException && e.InnerException != null)
        {
            e = e.InnerException;
        }

        Console.WriteLine("error: " + e.Message);
    }
}

async Task<string> RunAsync(string command, string rest)
{
    var signIn = provider.GetRequiredService<SignIn>();
    if (command == "login")
    {
        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return "signed in as " + words[0] + " " + signIn.Login(words[0], words.Skip(1).ToArray());
    }

    if (command == "logout")
    {
        signIn.Logout();
        return "signed out";
    }

    var (serviceName, methodName) = (command[..command.LastIndexOf('.')], command[(command.LastIndexOf('.') + 1)..]);
    var serviceType = types.FirstOrDefault(x => x.Name == "I" + serviceName) ?? types.First(x => x.Name == serviceName);
    var arguments = rest.Length == 0 ? new JObject() : JObject.Parse(rest);
    var method = serviceType.GetInterfaces().Append(serviceType).SelectMany(x => x.GetMethods())
        .Where(x => x.Name == methodName && !x.IsGenericMethodDefinition
                    && arguments.Properties().All(a => x.GetParameters().Any(p => p.Name!.Equals(a.Name, StringComparison.OrdinalIgnoreCase))))
        .OrderByDescending(x => x.GetParameters().Count(p => arguments.GetValue(p.Name!, StringComparison.OrdinalIgnoreCase) != null))
        .First();
    var values = method.GetParameters().Select(p => arguments.GetValue(p.Name!, StringComparison.OrdinalIgnoreCase) is { } token
        ? token.ToObject(p.ParameterType, serializer)
        : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
    var task = (Task)method.Invoke(provider.GetRequiredService(serviceType), values)!;
    await task;
    return method.ReturnType.IsGenericType ? JsonConvert.SerializeObject(task.GetType().GetProperty("Result")!.GetValue(task)) : "ok";
}

[DependsOn(typeof(WorkListApplicationModule))]
public class ExampleModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // 日志写到标准错误, 标准输出只留答案
        context.Services.AddLogging(x => x.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace));
    }
}

/// <summary>Lets JSON fill entities' non-public setters, so an entity can be handed in as the host's data would be.</summary>
public class WritableContractResolver : DefaultContractResolver
{
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        property.Writable |= member is PropertyInfo { SetMethod: not null };
        return property;
    }
}
