// Stand-in for ABP's application layer (Volo.Abp.Ddd.Application, AutoMapper integration, localization, virtual files,
// caching, background jobs), which no registry serves here.
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Volo.Abp.AutoMapper;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Timing;
using Volo.Abp.Uow;
using Volo.Abp.Users;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.Application
{
    public class AbpDddApplicationModule : AbpModule;
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class ListResultDto<T>
    {
        public IReadOnlyList<T> Items { get; set; } = new List<T>();

        public ListResultDto()
        {
        }

        public ListResultDto(IReadOnlyList<T> items)
        {
            Items = items;
        }
    }

    public class PagedResultDto<T> : ListResultDto<T>
    {
        public long TotalCount { get; set; }

        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items)
        {
            TotalCount = totalCount;
        }
    }

    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }
        /// <summary>
        /// This stub checks no ranges. ABP's version validates MaxResultCount to lie between 1 and
        /// its MaxMaxResultCount (1000 by default), and SkipCount to be non-negative.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;
        public string Sorting { get; set; }
    }
}

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService;

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        public IServiceProvider ServiceProvider { get; set; }

        protected Type LocalizationResource { get; set; }
        /// <summary>
        /// ObjectMapperContext is never read in this stub, while ABP resolves
        /// IObjectMapper&lt;TContext&gt; for it when it is set.
        /// </summary>
        protected Type ObjectMapperContext { get; set; }

        protected IObjectMapper ObjectMapper => ServiceProvider.GetRequiredService<IObjectMapper>();
        protected IGuidGenerator GuidGenerator => ServiceProvider.GetRequiredService<IGuidGenerator>();
        protected ICurrentTenant CurrentTenant => ServiceProvider.GetRequiredService<ICurrentTenant>();
        protected ICurrentUser CurrentUser => ServiceProvider.GetRequiredService<ICurrentUser>();
        protected IClock Clock => ServiceProvider.GetRequiredService<IClock>();
        protected IAsyncQueryableExecuter AsyncExecuter => ServiceProvider.GetRequiredService<IAsyncQueryableExecuter>();
        protected IUnitOfWork CurrentUnitOfWork => ServiceProvider.GetRequiredService<IUnitOfWork>();
        /// <summary>
        /// In this stub, a null LocalizationResource reads the texts of every recorded assembly,
        /// and each access builds a new localizer. ABP falls back to the default resource instead,
        /// and throws if none is defined.
        /// </summary>
        protected IStringLocalizer L => ServiceProvider.GetRequiredService<JsonLocalizationProvider>().Create(LocalizationResource);
    }
}

namespace Volo.Abp.ObjectMapping
{
    public interface IObjectMapper
    {
        TDestination Map<TSource, TDestination>(TSource source);
        TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
    }
}

namespace Volo.Abp.AutoMapper
{
    public class AbpAutoMapperModule : AbpModule;

    public class AbpAutoMapperOptions
    {
        public List<(Assembly Assembly, bool Validate)> Assemblies { get; } = new();

        public void AddMaps<TModule>(bool validate = false)
        {
            Assemblies.Add((typeof(TModule).Assembly, validate));
        }
    }

    /// <summary>One AutoMapper configuration of all added profiles; those of validated assemblies are asserted valid.</summary>
    public class AutoMapperObjectMapper : IObjectMapper
    {
        private readonly IMapper _mapper;

        public AutoMapperObjectMapper(IOptions<AbpAutoMapperOptions> options)
        {
            var assemblies = options.Value.Assemblies;
            var configuration = new MapperConfiguration(cfg => cfg.AddMaps(assemblies.Select(x => x.Assembly).Distinct()));
            foreach (var profile in assemblies.Where(x => x.Validate).SelectMany(x => x.Assembly.GetTypes())
                         .Where(x => typeof(Profile).IsAssignableFrom(x) && !x.IsAbstract))
            {
                ((IGlobalConfiguration)configuration).AssertConfigurationIsValid(profile.FullName);
            }

            _mapper = configuration.CreateMapper();
        }

        public TDestination Map<TSource, TDestination>(TSource source) => _mapper.Map<TSource, TDestination>(source);

        public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) => _mapper.Map(source, destination);
    }

    public static class AbpAutoMapperExtensions
    {
        public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services)
        {
            // TContext is ignored here and one shared mapper is registered, whereas ABP registers
            // the AutoMapper provider for that context.
            services.AddSingleton<IObjectMapper, AutoMapperObjectMapper>();
            return services;
        }

        public static IMappingExpression<TSource, TDestination> Ignore<TSource, TDestination, TMember>(
            this IMappingExpression<TSource, TDestination> mappingExpression, Expression<Func<TDestination, TMember>> destinationMember)
        {
            return mappingExpression.ForMember(destinationMember, x => x.Ignore());
        }
    }
}

namespace Volo.Abp.VirtualFileSystem
{
    public class AbpVirtualFileSystemOptions
    {
        public VirtualFileSetList FileSets { get; } = new();
    }

    public class VirtualFileSetList : List<Assembly>
    {
        public void AddEmbedded<T>() => Add(typeof(T).Assembly);
    }
}

namespace Volo.Abp.Localization
{
    /// <summary>Reads Localization/&lt;resource&gt;/*.json embedded in the recorded assemblies; no resource means all of them.</summary>
    public class JsonLocalizationProvider(IOptions<AbpVirtualFileSystemOptions> options) : ISingletonDependency
    {
        public IStringLocalizer Create(Type resource)
        {
            var folder = ".Localization." + (resource == null ? "" : resource.Name.Replace("Resource", "") + ".");
            var texts = new Dictionary<string, string>();
            foreach (var assembly in options.Value.FileSets.Distinct())
            {
                foreach (var name in assembly.GetManifestResourceNames().Where(x => x.Contains(folder) && x.EndsWith(".json")))
                {
                    using var document = JsonDocument.Parse(assembly.GetManifestResourceStream(name)!);
                    foreach (var text in document.RootElement.GetProperty("texts").EnumerateObject())
                    {
                        // This stub merges every matching JSON file into one table with no choice
                        // of culture, so a key found in several files keeps the value read last.
                        // ABP picks texts by the current UI culture.
                        texts[text.Name] = text.Value.GetString();
                    }
                }
            }

            return new JsonStringLocalizer(texts);
        }
    }

    public class JsonStringLocalizer(Dictionary<string, string> texts) : IStringLocalizer
    {
        public LocalizedString this[string name] => this[name, []];

        public LocalizedString this[string name, params object[] arguments] => texts.TryGetValue(name, out var value)
            ? new LocalizedString(name, string.Format(value, arguments))
            : new LocalizedString(name, name, resourceNotFound: true);

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => texts.Select(x => this[x.Key]);
    }
}

namespace Volo.Abp.Caching
{
    public interface IDistributedCache<TCacheItem>
    {
        Task SetAsync(string key, TCacheItem value);
        Task RemoveAsync(string key);
    }

    /// <summary>Items are stored as JSON in the framework's distributed cache, under the item type's name and the key.</summary>
    public class DistributedCache<TCacheItem>(IDistributedCache cache) : IDistributedCache<TCacheItem>
    {
        public Task SetAsync(string key, TCacheItem value)
        {
            return cache.SetStringAsync(typeof(TCacheItem).FullName + ":" + key, JsonConvert.SerializeObject(value));
        }

        public Task RemoveAsync(string key) => cache.RemoveAsync(typeof(TCacheItem).FullName + ":" + key);
    }
}

namespace Volo.Abp.BackgroundJobs
{
    public class AbpBackgroundJobsAbstractionsModule : AbpModule;

    /// <summary>
    /// This interface has no EnqueueAsync, unlike ABP's, so no job can be queued through it.
    /// </summary>
    public interface IBackgroundJobManager;

    public class BackgroundJobManager : IBackgroundJobManager, ISingletonDependency;

    public abstract class AsyncBackgroundJob<TArgs>
    {
        public ILogger<AsyncBackgroundJob<TArgs>> Logger { get; set; } = NullLogger<AsyncBackgroundJob<TArgs>>.Instance;

        public abstract Task ExecuteAsync(TArgs args);
    }
}
