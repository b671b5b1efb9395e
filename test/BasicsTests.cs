/*
 * Exercises the work-list application layer through service interfaces resolved from the test
 * container by the base class's Get helper. The tests cover module startup and resolution of each
 * application service, then sign-in and permission checks, then the create, read, list and delete
 * rules for tags, categories and list options. Each test sets up its own data through the services
 * and asserts on what they return or throw. A few steps write an entity field straight through a
 * repository to reach a state that no shown service call sets. Login and SignIn switch the current
 * user between steps, so results depend on the order of those calls.
 */
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.ListCategories;
using Jalrinix.WorkList.ListDefine;
using Jalrinix.WorkList.ListOptions;
using Jalrinix.WorkList.ListOptions.Dtos;
using Jalrinix.WorkList.ListResult;
using Jalrinix.WorkList.ListSharePool;
using Jalrinix.WorkList.ListSharePool.Dtos;
using Jalrinix.WorkList.Samples;
using Jalrinix.WorkList.Tags;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;
using Xunit;

namespace Jalrinix.WorkList.Tests;

/// <summary>
/// Relies on Get, Login, SignIn and AllPermissions inherited from WorkListTestBase.
/// </summary>
public class BasicsTests : WorkListTestBase
{
    [Fact]
    public void Module_starts_with_valid_maps_and_every_app_service_resolves()
    {
        // Scans the application assembly for every interface deriving from IApplicationService, so
        // a newly added service interface is covered without editing this test.
        var interfaces = typeof(WorkListApplicationModule).Assembly.GetTypes()
            .Where(x => x.IsInterface && typeof(IApplicationService).IsAssignableFrom(x)).ToList();

        // A floor rather than an exact count: adding services does not break the test, but an
        // empty or near-empty scan still fails.
        Assert.True(interfaces.Count >= 12);
        // Get must return a non-null instance for each interface, so a missing registration fails
        // on that interface.
        Assert.All(interfaces, x => Assert.NotNull(Get(x)));
    }

    [Fact]
    public async Task Sample_get_is_open_and_authorized_get_needs_a_signed_in_user()
    {
        var samples = Get<ISampleAppService>();
        // Signs out first so the anonymous call below really runs without a user, whatever state
        // was left before.
        Get<SignIn>().Logout();

        // GetAsync answers 42 with no user, while GetAuthorizedAsync must throw
        // AbpAuthorizationException in the same signed-out state.
        Assert.Equal(42, (await samples.GetAsync()).Value);
        await Assert.ThrowsAsync<AbpAuthorizationException>(samples.GetAuthorizedAsync);

        // Signs in holding only the permission name "nothing", so success here shows that
        // GetAuthorizedAsync needs a signed-in user but none of the permissions checked elsewhere.
        Login("bob", "nothing");
        Assert.Equal(42, (await samples.GetAuthorizedAsync()).Value);
    }

    [Fact]
    public async Task Each_authorize_refuses_a_user_without_its_permission_or_signed_out()
    {
        var (lists, items) = (Get<IListDataAppService>(), Get<IListDataItemAppService>());
        var (companyLists, companyItems) = (Get<ICompanyListDataAppService>(), Get<ICompanyListDataItemAppService>());
        // Pairs each guarded call with the one permission it needs, or with null where signing in
        // is enough. The random ids and empty DTOs point at nothing, so an entry passes only if
        // authorization rejects the call before any lookup or validation throws a different
        // exception.
        var calls = new (string Permission, Func<Task> Call)[]
        {
            ("WorkList.ListDatas", () => lists.GetListAsync(new GetListDatasInput())),
            ("WorkList.ListDatas.Create", () => lists.CreateAsync(new ListDataCreateDto())),
            ("WorkList.ListDatas.Edit", () => lists.UpdateAsync(Guid.NewGuid(), new ListDataUpdateDto())),
            ("WorkList.ListDatas.Delete", () => lists.DeleteAsync(Guid.NewGuid())),
            ("WorkList.ListDataItems", () => items.GetListAllAsync(Guid.NewGuid())),
            ("WorkList.ListDataItems.Create", () => items.CreateAsync(new ListDataItemCreateDto())),
            ("WorkList.ListDataItems.Edit", () => items.UpdateAsync(Guid.NewGuid(), new ListDataItemUpdateDto())),
            ("WorkList.ListDataItems.Delete", () => items.DeleteAsync(Guid.NewGuid())),
            ("WorkList.CompanyListDatas", () => companyLists.GetListAsync(new GetCompanyListDataRequestDto())),
            ("WorkList.CompanyListDatas.Create", () => companyLists.CreateAsync(new CompanyListDataCreateDto())),
            ("WorkList.CompanyListDatas.Edit", () => companyLists.UpdateAsync(Guid.NewGuid(), new CompanyListDataUpdateDto())),
            ("WorkList.CompanyListDatas.Delete", () => companyLists.DeleteAsync(Guid.NewGuid())),
            ("WorkList.CompanyListDataItems.Create", () => companyItems.CreateAsync(new CompanyListDataItemCreateDto())),
            ("WorkList.CompanyListDataItems.Edit", () => companyItems.UpdateAsync(Guid.NewGuid(), new CompanyListDataItemUpdateDto())),
            ("WorkList.CompanyListDataItems.Delete", () => companyItems.DeleteAsync(Guid.NewGuid())),
            // signed in only
            (null, () => Get<ITagAppService>().GetListAsync(new GetTagsInput())),
            (null, () => Get<IListCategoryAppService>().GetListAsync(new GetListCategoriesInput())),
            (null, () => Get<IListOptionAppService>().GetListAsync(new GetListOptionRequestDto())),
            (null, () => Get<IListSharePoolDataAppService>().GetListAsync(new GetListSharePoolDataInput())),
            (null, () => Get<ICompanyListDataLookupAppService>().CreateWorkListAsync("Pump check")),
            (null, () => Get<ISampleAppService>().GetAuthorizedAsync())
        };

        // Each call runs under a sign-in state set just before it, so one entry's state never
        // carries into the next.
        foreach (var (permission, call) in calls)
        {
            // For a named permission, bob gets every permission except that one, so a failure
            // isolates exactly that permission; a null entry signs the user out instead.
            if (permission == null) Get<SignIn>().Logout();
            else Login("bob", AllPermissions.Where(x => x != permission).ToArray());
            // ThrowsAsync requires exactly AbpAuthorizationException, so a not-found or validation
            // exception from the call fails the test.
            await Assert.ThrowsAsync<AbpAuthorizationException>(call);
        }
    }

    [Fact]
    public async Task Tags_are_created_read_listed_and_only_unused_ones_deleted()
    {
        var tags = Get<ITagAppService>();
        var safety = await tags.CreateAsync(new CreateTagDto { Text = "safety" });
        var used = await tags.CreateAsync(new CreateTagDto { Text = "used" });
        // Gives the second tag a non-zero UsageCount directly on the entity, the state that the
        // later DeleteAsync refuses.
        var repository = Get<IRepository<Tag, Guid>>();
        (await repository.GetAsync(used.Id)).UsageCount = 1;

        Assert.Equal("safety", (await tags.GetAsync(safety.Id)).Text);
        Assert.Equal(2, (await tags.GetListAsync(new GetTagsInput())).TotalCount);

        await tags.DeleteAsync(safety.Id);
        // Deleting a tag whose UsageCount is non-zero throws UserFriendlyException.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => tags.DeleteAsync(used.Id));
        Assert.Contains("used", error.Message);
        // Deleting an already-deleted tag also throws rather than succeeding silently.
        await Assert.ThrowsAsync<UserFriendlyException>(() => tags.DeleteAsync(safety.Id));
        // After the deletes, only the in-use tag remains.
        Assert.Equal(["used"], (await tags.GetListAsync(new GetTagsInput())).Items.Select(x => x.Text));
    }

    [Fact]
    public async Task Categories_are_coded_unique_per_parent_updated_listed_deleted_and_imported()
    {
        var categories = Get<IListCategoryAppService>();
        var tools = await categories.CreateAsync(new CreateListCategoryDto { Name = "Tools", Description = "hand tools" });
        var pumps = await categories.CreateAsync(new CreateListCategoryDto { Name = "Pumps" });
        var child = await categories.CreateAsync(new CreateListCategoryDto { Name = "Tools", ParentId = pumps.Id });

        // Codes are four-digit and assigned in creation order across the whole table. The child
        // under Pumps gets 0003, not 0001, so numbering does not restart per parent.
        Assert.Equal(["0001", "0002", "0003"], new[] { tools.Code, pumps.Code, child.Code });
        // A second root named Tools clashes with the first root, while the same name under Pumps
        // was accepted above, so uniqueness is checked per parent.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => categories.CreateAsync(new CreateListCategoryDto { Name = "Tools" }));
        Assert.Equal("The category Tools already exists.", error.Message);
        // Renaming Pumps to Tools also clashes, so the rule holds on update as well as create.
        await Assert.ThrowsAsync<UserFriendlyException>(() => categories.UpdateAsync(pumps.Id, new UpdateListCategoryDto { Name = "Tools" }));

        var renamed = await categories.UpdateAsync(pumps.Id, new UpdateListCategoryDto { Name = "Valves", Description = "all valves" });
        Assert.Equal("Valves", (await categories.GetAsync(pumps.Id)).Name);
        // The update changes name and description but keeps the existing code 0002.
        Assert.Equal("0002", renamed.Code);
        // No category name contains "all", so Valves matches through its description "all valves":
        // the filter searches description text as well as names.
        Assert.Equal(["Valves"], (await categories.GetListAsync(new GetListCategoriesInput { Filter = "all" })).Items.Select(x => x.Name));

        await categories.DeleteAsync(tools.Id);
        // AddTestDataAsync turns the nested TestDataDto tree into categories, with Alarm created
        // as a child of Fire.
        await categories.AddTestDataAsync([new TestDataDto { id = "a", name = "Fire", children = [new TestDataDto { id = "b", name = "Alarm" }] }]);
        // After Tools is deleted, four categories remain: Valves, the child Tools, Fire and Alarm.
        // Skipping two with a page size of two returns the imported pair, which matches ordering
        // by code.
        var page = await categories.GetListAsync(new GetListCategoriesInput { MaxResultCount = 2, SkipCount = 2 });
        Assert.Equal(4, page.TotalCount);
        Assert.Equal(["Fire", "Alarm"], page.Items.Select(x => x.Name));
        Assert.Equal(page.Items[0].Id, page.Items[1].ParentId);
        // Alarm gets 0005 although Tools' 0001 was freed by the delete, so codes are not reused.
        Assert.Equal("0005", page.Items[1].Code);
    }

    [Fact]
    public async Task List_options_keep_nested_items_add_update_list_and_delete_only_unused()
    {
        var options = Get<IListOptionAppService>();
        var option = await options.CreateAsync(new ListOptionCreateDto
        {
            Name = "Result",
            Items = [new() { Label = "Good", Value = "1" }, new() { Label = "Bad", Value = "0", Children = [new() { Label = "Why", Value = "w" }] }]
        });
        // Nested Children come back flattened into Items and linked to their parent through
        // ParentId.
        var bad = option.Items.Single(x => x.Label == "Bad");
        Assert.Equal(bad.Id, option.Items.Single(x => x.Label == "Why").ParentId);

        // The item count stays at four (Good, Bad, Why, Fair) and Why now reads "reason", so
        // adding an item with the same label under the same parent replaces the existing one
        // instead of inserting a duplicate.
        option = await options.AddItemAsync(option.Id, new ListOptionItemCreateDto { Label = "Why", Value = "reason", ParentId = bad.Id });
        // A DataType set on a new item is kept, since Fair reads back as Date.
        option = await options.AddItemAsync(option.Id, new ListOptionItemCreateDto { Label = "Fair", Value = "2", DataType = ResultDataType.Date });
        Assert.Equal(4, option.Items.Count);
        Assert.Equal("reason", option.Items.Single(x => x.Label == "Why").Value);
        Assert.Equal(ResultDataType.Date, option.Items.Single(x => x.Label == "Fair").DataType);

        // Update replaces the whole item set: Bad and its Why disappear, Good and Fair take new
        // values, and a new Why is created under Good.
        option = await options.UpdateAsync(option.Id, new ListOptionUpdateDto { Name = "Grade", Items = [new() { Label = "Good", Value = "A", Children = [new() { Label = "Why", Value = "w" }] }, new() { Label = "Fair", Value = "B" }] });
        // Values read back as A, B, w: the parents in input order, then the child.
        Assert.Equal(["A", "B", "w"], (await options.GetAsync(option.Id)).Items.Select(x => x.Value));

        var used = await options.CreateAsync(new ListOptionCreateDto { Name = "Used" });
        (await Get<IListOptionRepository>().GetAsync(used.Id)).IsUsed = true;
        // Filter "Gr" matches only the renamed option Grade.
        Assert.Equal(["Grade"], (await options.GetListAsync(new GetListOptionRequestDto { Filter = "Gr" })).Items.Select(x => x.Name));
        await options.DeleteAsync(option.Id);
        // Deleting the option marked IsUsed does not throw, yet the final list still holds Used,
        // so a used option is silently kept instead of being refused.
        await options.DeleteAsync(used.Id);
        Assert.Equal(["Used"], (await options.GetListAsync(new GetListOptionRequestDto())).Items.Select(x => x.Name));
    }
}
