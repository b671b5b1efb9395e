/*
 * Builds a full application for each test instance and logs in a user with every listed
 * permission. A recorder captures submit events so tests can inspect them. Helpers create company
 * lists, company items and check lists, and send a check list as a work list. They all resolve
 * application services from that instance's provider.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.ListDefine;
using Jalrinix.WorkList.Works;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Jalrinix.WorkList.Tests;

/// <summary>
/// The module adds nothing of its own. Its dependency loads the application module and everything
/// that module depends on.
/// </summary>
[DependsOn(typeof(WorkListApplicationModule))]
public class WorkListTestModule : AbpModule;

/// <summary>Records the distributed submit events, which have no handler in the module itself.</summary>
public class SubmitEventRecorder : ILocalEventHandler<SubmitWorkListItemResultEventData>, ISingletonDependency
{
    /// <summary>
    /// The recorder is a singleton inside each test's own application, so every test starts with an
    /// empty list.
    /// </summary>
    public List<SubmitWorkListItemResultEventData> Events { get; } = [];

    public Task HandleEventAsync(SubmitWorkListItemResultEventData eventData)
    {
        // Events are appended in the order they arrive, which lets tests tell the insert event
        // from the update event.
        Events.Add(eventData);
        return Task.CompletedTask;
    }
}

/// <summary>Each test starts the application as the example does, with its own empty in-memory store.</summary>
public abstract class WorkListTestBase
{
    /// <summary>
    /// Pump is used as the entity id, the execution user's id and the co-executor's id.
    /// </summary>
    protected static readonly Guid Pump = Guid.Parse("11111111-1111-1111-1111-111111111111");

    protected static readonly string[] AllPermissions =
    [
        "WorkList.ListDatas", "WorkList.ListDatas.Create", "WorkList.ListDatas.Edit", "WorkList.ListDatas.Delete",
        "WorkList.ListDataItems", "WorkList.ListDataItems.Create", "WorkList.ListDataItems.Edit", "WorkList.ListDataItems.Delete",
        "WorkList.CompanyListDatas", "WorkList.CompanyListDatas.Create", "WorkList.CompanyListDatas.Edit", "WorkList.CompanyListDatas.Delete",
        "WorkList.CompanyListDataItems.Create", "WorkList.CompanyListDataItems.Edit", "WorkList.CompanyListDataItems.Delete"
    ];

    /// <summary>
    /// Field initializers run before the constructor body, so the provider already exists when
    /// Login resolves SignIn.
    /// </summary>
    private readonly IServiceProvider _services = AbpApplicationFactory.Create<WorkListTestModule>();

    protected WorkListTestBase()
    {
        // Tests can call Login again to switch to another user or a narrower set of permissions.
        Login("alice");
    }

    /// <summary>
    /// GetRequiredService throws if the type is not registered, so a missing registration fails the
    /// test right away.
    /// </summary>
    protected object Get(Type serviceType) => _services.GetRequiredService(serviceType);

    protected T Get<T>() => (T)Get(typeof(T));

    /// <summary>
    /// Passing no permissions grants AllPermissions, not none.
    /// </summary>
    protected Guid Login(string userName, params string[] permissions) =>
        Get<SignIn>().Login(userName, permissions.Length == 0 ? AllPermissions : permissions);

    /// <summary>
    /// For example, Files("Door") yields one attachment with token "Door" and file name "Door.png".
    /// </summary>
    protected static List<CreateAttachmentDto> Files(params string[] tokens) =>
        tokens.Select(x => new CreateAttachmentDto { FileToken = x, FileName = x + ".png" }).ToList();

    protected Task<CompanyListDataDto> CreateCompanyListAsync(string name, params string[] files) =>
        Get<ICompanyListDataAppService>().CreateAsync(new CompanyListDataCreateDto
        {
            Name = name, Level = 1, EntityType = EntityType.ProductTemplateTree, EntityId = Pump, Attachments = Files(files)
        });

    /// <summary>
    /// This helper uses the same fixed entity type and entity id as CreateCompanyListAsync.
    /// </summary>
    protected Task<CompanyListDataItemDto> CreateCompanyItemAsync(Guid listId, string name, params string[] files) =>
        Get<ICompanyListDataItemAppService>().CreateAsync(new CompanyListDataItemCreateDto
        {
            CompanyListDataId = listId, Name = name, EntityType = EntityType.ProductTemplateTree, EntityId = Pump, Attachments = Files(files)
        });

    /// <summary>A check list with one item per name; the first item carries an attachment.</summary>
    protected Task<ListDataDto> CreateCheckListAsync(string name, List<string> tags, params string[] items) =>
        Get<IListDataAppService>().CreateWithDetailsAsync(new CreateWithDetailsDto
        {
            List = new ListDataCreateDto { Name = name, Tags = tags },
            Items = items.Select((x, i) => new ListDataItemCreateWithoutListIdDto { Name = x, Sort = i, Attachments = Files(i == 0 ? [x] : []) }).ToList()
        });

    /// <summary>
    /// The list data id is passed as WorkListId, and the execution user is always bob with the Pump
    /// id.
    /// </summary>
    protected Task<WorkListWithDetailsDto> SendAsync(Guid listDataId) =>
        Get<IListDataAppService>().SendAsync(new SendListDataRequestDto
        {
            WorkListId = listDataId, ExecUser = new WorkListUserDto { UserId = Pump, UserName = "bob" }
        });
}
