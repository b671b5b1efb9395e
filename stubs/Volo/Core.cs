// Stand-in for ABP's core (Volo.Abp modularity, dependency injection, authorization, users, tenants), which no registry serves here.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.MemoryDb;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

namespace Volo.Abp.Modularity
{
    public class ServiceConfigurationContext(IServiceCollection services)
    {
        public IServiceCollection Services { get; } = services;
    }

    public abstract class AbpModule
    {
        internal ServiceConfigurationContext ServiceConfigurationContext { get; set; }

        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        protected void Configure<TOptions>(Action<TOptions> configureOptions) where TOptions : class
        {
            ServiceConfigurationContext.Services.Configure(configureOptions);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
    {
        public Type[] DependedTypes { get; } = dependedTypes;
    }
}

namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency;

    public interface ISingletonDependency;
}

namespace Volo.Abp
{
    /// <summary>Builds the application: modules depth first, conventional registration, ConfigureServices, the provider.</summary>
    public static class AbpApplicationFactory
    {
        /// <summary>
        /// Returns the built provider directly, and each module's ConfigureServices is its only
        /// hook; ABP's factory instead returns an application object whose Initialize call runs the
        /// modules' initialization stages.
        /// </summary>
        public static ServiceProvider Create<TStartupModule>() where TStartupModule : AbpModule
        {
            var services = new ServiceCollection().AddLogging().AddOptions().AddDistributedMemoryCache();
            services.AddTransient(typeof(IRepository<,>), typeof(MemoryDbRepository<,>));
            services.AddTransient(typeof(IDistributedCache<>), typeof(DistributedCache<>));
            var modules = new List<Type>();
            AddModule(typeof(TStartupModule), modules);
            foreach (var assembly in modules.Select(x => x.Assembly).Distinct())
            {
                RegisterConventionalTypes(services, assembly);
            }

            var context = new ServiceConfigurationContext(services);
            foreach (var module in modules.Select(x => (AbpModule)Activator.CreateInstance(x)))
            {
                module.ServiceConfigurationContext = context;
                module.ConfigureServices(context);
            }

            var provider = services.BuildServiceProvider();
            provider.GetService<IObjectMapper>(); // 启动时校验映射
            return provider;
        }

        private static void AddModule(Type moduleType, List<Type> modules)
        {
            if (modules.Contains(moduleType))
            {
                return;
            }

            foreach (var dependency in moduleType.GetCustomAttributes<DependsOnAttribute>().SelectMany(x => x.DependedTypes))
            {
                AddModule(dependency, modules);
            }

            modules.Add(moduleType);
        }

        private static void RegisterConventionalTypes(IServiceCollection services, Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(x => x.IsClass && !x.IsAbstract && !x.IsGenericTypeDefinition))
            {
                var lifetime = typeof(ISingletonDependency).IsAssignableFrom(type) ? ServiceLifetime.Singleton
                    : typeof(ITransientDependency).IsAssignableFrom(type) ? ServiceLifetime.Transient
                    : (ServiceLifetime?)null;
                if (lifetime == null)
                {
                    continue;
                }

                services.Add(new ServiceDescriptor(type, sp => InjectProperties(sp, ActivatorUtilities.CreateInstance(sp, type)), lifetime.Value));
                foreach (var serviceType in type.GetInterfaces().Where(x => x != typeof(ITransientDependency) && x != typeof(ISingletonDependency)))
                {
                    var authorized = serviceType != typeof(IApplicationService) && typeof(IApplicationService).IsAssignableFrom(serviceType);
                    services.Add(new ServiceDescriptor(serviceType,
                        sp => authorized ? AuthorizationProxy.Create(serviceType, sp.GetRequiredService(type), sp) : sp.GetRequiredService(type),
                        lifetime.Value));
                }
            }
        }

        private static object InjectProperties(IServiceProvider serviceProvider, object instance)
        {
            var isService = serviceProvider.GetRequiredService<IServiceProviderIsService>();
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(x => x.GetSetMethod() != null && x.GetIndexParameters().Length == 0 && isService.IsService(x.PropertyType)))
            {
                property.SetValue(instance, serviceProvider.GetService(property.PropertyType));
            }

            return instance;
        }
    }

    /// <summary>Enforces [Authorize] of the implementing class and method for calls made through an app service interface.</summary>
    public class AuthorizationProxy : DispatchProxy
    {
        private object _target;
        private IServiceProvider _serviceProvider;

        public static object Create(Type serviceType, object target, IServiceProvider serviceProvider)
        {
            var proxy = DispatchProxy.Create(serviceType, typeof(AuthorizationProxy));
            ((AuthorizationProxy)proxy)._target = target;
            ((AuthorizationProxy)proxy)._serviceProvider = serviceProvider;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var map = _target.GetType().GetInterfaceMap(targetMethod.DeclaringType);
            var method = map.TargetMethods[Array.IndexOf(map.InterfaceMethods, targetMethod)];
            var user = _serviceProvider.GetRequiredService<SignIn>();
            // Only each attribute's Policy counts, and an attribute without a policy requires just
            // a signed-in user; Roles and AuthenticationSchemes are ignored in this stub, whereas
            // ABP evaluates the attribute through ASP.NET Core authorization.
            foreach (var attribute in _target.GetType().GetCustomAttributes<AuthorizeAttribute>(true)
                         .Concat(method.GetCustomAttributes<AuthorizeAttribute>(true)))
            {
                if (!user.IsAuthenticated || (attribute.Policy != null && !user.IsGranted(attribute.Policy)))
                {
                    throw new AbpAuthorizationException("Authorization failed! Given policy has not granted: " + (attribute.Policy ?? "authenticated user"));
                }
            }

            try
            {
                return method.Invoke(_target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException!);
                throw;
            }
        }
    }

    public class UserFriendlyException(string message, LogLevel logLevel = LogLevel.Warning) : Exception(message)
    {
        public LogLevel LogLevel { get; } = logLevel;
    }

    public static class Check
    {
        public static T NotNull<T>(T value, string parameterName)
        {
            return value ?? throw new ArgumentNullException(parameterName);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public class RemoteServiceAttribute : Attribute
    {
        public bool IsEnabled { get; set; } = true;
    }
}

namespace Volo.Abp.Authorization
{
    public class AbpAuthorizationException(string message) : Exception(message);
}

namespace Volo.Abp.Users
{
    public interface ICurrentUser
    {
        Guid? Id { get; }
        string UserName { get; }
    }

    /// <summary>Stand-in for sign-in: the host (example, tests) signs a user in with the permissions granted to it.</summary>
    public class SignIn : ICurrentUser, ISingletonDependency
    {
        private readonly Dictionary<string, Guid> _userIds = new();
        private HashSet<string> _permissions = new();

        public Guid? Id { get; private set; }
        public string UserName { get; private set; }
        public bool IsAuthenticated => Id.HasValue;

        public Guid Login(string userName, params string[] permissions)
        {
            if (!_userIds.TryGetValue(userName, out var id))
            {
                _userIds[userName] = id = Guid.NewGuid();
            }

            (Id, UserName, _permissions) = (id, userName, permissions.ToHashSet());
            return id;
        }

        public void Logout()
        {
            (Id, UserName, _permissions) = (null, null, new HashSet<string>());
        }

        public bool IsGranted(string permission)
        {
            return IsAuthenticated && _permissions.Contains(permission);
        }
    }

    public static class CurrentUserExtensions
    {
        public static Guid GetId(this ICurrentUser currentUser)
        {
            // Throws AbpAuthorizationException when no user is signed in; ABP's GetId instead
            // fails on the missing Id value with an InvalidOperationException.
            return currentUser.Id ?? throw new AbpAuthorizationException("No user is signed in.");
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }
        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        public Guid? Id { get; private set; }

        /// <summary>
        /// Id is a plain property of a singleton, so a change is seen by every thread and async
        /// flow until the returned object is disposed; ABP keeps the current tenant in async-local
        /// storage.
        /// </summary>
        public IDisposable Change(Guid? id)
        {
            var previous = Id;
            Id = id;
            return new TenantRestorer(() => Id = previous);
        }

        private class TenantRestorer(Action restore) : IDisposable
        {
            public void Dispose() => restore();
        }
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class GuidGenerator : IGuidGenerator, ISingletonDependency
    {
        /// <summary>
        /// Gives random GUIDs, whereas ABP's default generator produces sequential ones.
        /// </summary>
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock, ISingletonDependency
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace System
{
    public static class AbpStringExtensions
    {
        public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);
    }
}

namespace System.Collections.Generic
{
    public static class AbpCollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> source) => source == null || source.Count == 0;
    }
}

namespace System.Linq
{
    using System.Linq.Expressions;

    public static class AbpQueryableExtensions
    {
        public static IQueryable<T> WhereIf<T>(this IQueryable<T> query, bool condition, Expression<Func<T, bool>> predicate)
        {
            return condition ? query.Where(predicate) : query;
        }

        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, int skipCount, int maxResultCount)
        {
            return query.Skip(skipCount).Take(maxResultCount);
        }
    }
}

namespace Microsoft.Extensions.Logging
{
    public static class AbpLoggerExtensions
    {
        public static void LogException(this ILogger logger, Exception ex)
        {
            // Always logs at Error with only the message, so a UserFriendlyException's LogLevel
            // has no effect here, unlike ABP, which logs at the exception's own level.
            logger.LogError(ex, ex.Message);
        }
    }
}
