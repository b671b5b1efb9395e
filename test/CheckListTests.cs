/*
 * Tests the personal check-list services end to end, from lists and their items with attachments
 * through sending, sharing and auditing. It creates, edits, filters, releases and deletes lists,
 * then sends a list to produce a work list and a calendar task. It also shares a list to the
 * company and runs the share-pool audit both by hand and through the automatic audit job. Lists
 * come from the base-class helper CreateCheckListAsync, which takes a name, optional tags and item
 * names. Several assertions depend on which user is signed in, because only the creator may share
 * and the sent work list's executor is bob.
 */
using Jalrinix.AttachmentManagement.Attachments;
using Jalrinix.TaskSchedule.TaskInstances;
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.ListDefine;
using Jalrinix.WorkList.ListSharePool;
using Jalrinix.WorkList.ListSharePool.Dtos;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Jalrinix.WorkList.Tests;

public class CheckListTests : WorkListTestBase
{
    private IListDataAppService Lists => Get<IListDataAppService>();

    /// <summary>
    /// Reads the company list by name only, so the share and audit tests can see which lists have
    /// been published there.
    /// </summary>
    private async Task<List<string>> CompanyListNamesAsync() =>
        (await Get<ICompanyListDataAppService>().GetListAsync(new GetCompanyListDataRequestDto())).Items.Select(x => x.Name).ToList();

    [Fact]
    public async Task Check_lists_are_created_read_updated_filtered_released_and_deleted_with_their_items()
    {
        var daily = await CreateCheckListAsync("Daily check", ["safety", "daily"], "Door", "Window");
        var weekly = await CreateCheckListAsync("Weekly check", ["weekly"]);
        // Null tags must be accepted. This third list, Audit, is the one the name filter below has
        // to exclude.
        await CreateCheckListAsync("Audit", null);
        Assert.Equal(["safety", "daily"], (await Lists.GetAsync(daily.Id)).Tags);

        var updated = await Lists.UpdateAsync(weekly.Id, new ListDataUpdateDto { Name = "Weekly round", Tags = ["safety"] });
        Assert.Equal("Weekly round", (await Lists.GetAsync(weekly.Id)).Name);
        Assert.Equal(["safety"], updated.Tags);

        // Tag "safety" matches Daily check and, after the update, Weekly round, so changed tags
        // take effect in filtering.
        Assert.Equal(2, (await Lists.GetListAsync(new GetListDatasInput { Tags = ["safety"] })).TotalCount);
        // "ly" matches Daily check and Weekly round but not Audit. With sorting by Name and one
        // item per page, TotalCount still counts both while the page holds Daily check, first by
        // name.
        var page = await Lists.GetListAsync(new GetListDatasInput { FilterText = "ly", Sorting = "Name", MaxResultCount = 1, SkipCount = 0 });
        Assert.Equal((2L, "Daily check"), (page.TotalCount, page.Items.Single().Name));

        await Lists.ReleaseAsync(daily.Id);
        // Only the released list matches IsRelease true.
        Assert.Equal(["Daily check"], (await Lists.GetListAsync(new GetListDatasInput { IsRelease = true })).Items.Select(x => x.Name));

        await Lists.DeleteAsync(daily.Id);
        // Deleting a list also removes its items and their attachments. The attachment check can
        // scan the whole table because this test's other lists were created without items.
        Assert.Empty(await Get<IListDataItemRepository>().GetListAsync(x => x.ListDataId == daily.Id));
        Assert.Empty(await Get<IRepository<Attachment, Guid>>().GetListAsync(x => true));
    }

    [Fact]
    public async Task Check_lists_are_updated_with_their_items_in_one_call()
    {
        var list = await CreateCheckListAsync("Daily check", null, "Door", "Window", "Roof");
        var items = (await Get<IListDataItemAppService>().GetListAllAsync(list.Id)).Items;

        var details = await Lists.UpdateWithDetailsAsync(list.Id, new ListDataUpdateWithDetailsDto
        {
            ListData = new ListDataUpdateDto { Name = "Daily round" },
            CreateItems = [new ListDataItemCreateDto { ListDataId = list.Id, Name = "Light", Sort = 3 }],
            UpdateItems = [new ListDataItemUpdateDto { Id = items[1].Id, Name = "Window frame", Sort = 1 }],
            DeletedItems = [items[2].Id]
        });

        Assert.Equal("Daily round", details.List.Name);
        // The order Door, Window frame, Light is consistent with ordering by Sort. Door's
        // attachment is untouched because Door appears in none of the three item collections.
        Assert.Equal(["Door", "Window frame", "Light"], details.Items.Select(x => x.Name));
        Assert.Equal(["Door"], details.Items[0].Attachments.Select(x => x.FileToken));
    }

    [Fact]
    public async Task Check_list_items_are_created_updated_read_listed_and_deleted()
    {
        var service = Get<IListDataItemAppService>();
        var list = await CreateCheckListAsync("Daily check", null, "Door", "Window");
        var light = await service.CreateAsync(new ListDataItemCreateDto { ListDataId = list.Id, Name = "Light", Sort = 2, Attachments = Files("l1") });

        // Update replaces attachments as a set, so l1 is gone and only l2 and l3 remain.
        var updated = await service.UpdateAsync(light.Id, new ListDataItemUpdateDto { Name = "Lights", Sort = 2, Attachments = Files("l2", "l3") });
        Assert.Equal("Lights", updated.Name);
        Assert.Equal(["l2", "l3"], (await service.GetAsync(light.Id)).Attachments.Select(x => x.FileToken));
        var door = (await service.GetListAllAsync(list.Id)).Items[0];
        // An empty Attachments list clears every attachment on the item.
        await service.UpdateAsync(door.Id, new ListDataItemUpdateDto { Name = "Door", Attachments = [] });
        Assert.Empty((await service.GetAsync(door.Id)).Attachments);

        // "o" matches Door and Window but not Lights. Skipping one with a page size of one yields
        // Window, so Door comes first.
        var page = await service.GetListAsync(new GetListDataItemsInput { ListDataId = list.Id, FilterText = "o", MaxResultCount = 1, SkipCount = 1 });
        Assert.Equal((2L, "Window"), (page.TotalCount, page.Items.Single().Name));

        await service.DeleteAsync(light.Id);
        Assert.Equal(["Door", "Window"], (await service.GetListAllAsync(list.Id)).Items.Select(x => x.Name));
        // Deleting Lights removes its l2 and l3 attachments, and l1 was already dropped by the
        // update, so no token starting with l may remain.
        Assert.Empty(await Get<IRepository<Attachment, Guid>>().GetListAsync(x => x.FileToken.StartsWith('l')));
    }

    [Fact]
    public async Task Sending_a_check_list_makes_a_work_list_a_calendar_task_and_a_sent_list_for_lookup()
    {
        var daily = await CreateCheckListAsync("Daily check", ["safety"], "Door", "Window");
        var weekly = await CreateCheckListAsync("Weekly check", ["safety"], "Roof");
        var lookup = Get<IListDataLookupAppService>();
        // Search finds nothing even though two lists exist. Later, Weekly check still carries the
        // safety tag but stays out of the tag search, so search only sees lists that have been
        // sent.
        Assert.Equal(0, (await lookup.SearchAsync(new SearchInput())).TotalCount);

        var workList = await SendAsync(daily.Id);

        Assert.Equal(("Daily check", "bob"), (workList.List.Name, workList.List.ExecutorName));
        Assert.Equal(["Door", "Window"], workList.Items.Select(x => x.Name));
        Assert.Equal(["Door"], workList.Items[0].Attachments.Select(x => x.FileName.Replace(".png", "")));
        // Sending also marks the source list as released.
        Assert.True((await Lists.GetAsync(daily.Id)).IsRelease);
        var task = Assert.Single(await Get<IRepository<TaskInstance, Guid>>().GetListAsync(x => true));
        // The single task instance points back to the work list through SourceTaskInstanceId,
        // takes the list name as its title, and has Pump as its only user.
        Assert.Equal((workList.List.Id, "Daily check", Pump), (task.SourceTaskInstanceId, task.Title, task.UserIds.Single()));

        var found = await lookup.SearchAsync(new SearchInput { Tags = ["safety"] });
        Assert.Equal(["Daily check"], found.Items.Select(x => x.List.Name));
        Assert.Equal(["Door", "Window"], found.Items[0].Items.Select(x => x.Name));
        // FindByIdAsync reads any list by id, sent or not: Weekly check was never sent yet returns
        // its Roof item, and an unknown id gives null instead of throwing.
        Assert.Equal(["Roof"], (await lookup.FindByIdAsync(weekly.Id))!.Items.Select(x => x.Name));
        Assert.Null(await lookup.FindByIdAsync(Guid.NewGuid()));
        // Sending an unknown id throws UserFriendlyException, not the null that FindByIdAsync
        // returns.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => SendAsync(Guid.NewGuid()));
        Assert.StartsWith("No list was found with id", error.Message);
    }

    [Fact]
    public async Task Sharing_publishes_only_your_own_list_under_a_free_name_as_a_company_list()
    {
        var daily = await CreateCheckListAsync("Daily check", null, "Door", "Window");
        var share = new ListDataShareDto { ListDataId = daily.Id, ListDataTitle = "Daily check", ShareRange = "company" };

        Login("bob");
        // Bob is refused because only the creator may share. Alice succeeds next, so the list
        // belongs to alice.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => Lists.SharedAsync(share));
        Assert.Equal("You can only share a list that you created.", error.Message);
        Login("alice");
        await Lists.SharedAsync(share);

        Assert.True((await Lists.GetAsync(daily.Id)).IsShared);
        var company = (await Get<ICompanyListDataAppService>().GetListWithDetailsAsync(new GetCompanyListDataRequestDto())).Items.Single();
        Assert.Equal(("Daily check", daily.Id), (company.List.Name, company.List.SourceListDataId));
        Assert.Equal(["Door", "Window"], company.Items.Select(x => x.Name));
        // Sharing through the app service with range "company" publishes at once: the company list
        // already holds the copied items and the pool record reads Passed.
        Assert.Equal(AuditListShareResultState.Passed, (await Get<IListSharePoolDataAppService>().GetListAsync(new GetListSharePoolDataInput())).Items.Single().State);
        // Sharing the same list a second time throws.
        await Assert.ThrowsAsync<UserFriendlyException>(() => Lists.SharedAsync(share));
    }

    [Fact]
    public async Task Share_pool_audit_publishes_on_approval_only_and_keeps_its_records()
    {
        var pool = Get<IListSharePoolDataAppService>();
        var daily = await CreateCheckListAsync("Daily check", null, "Door");
        // Puts the list into the share pool through the manager instead of the app service,
        // leaving it for the manual audits below.
        await Get<IListSharePoolManager>().SharedAsync(await Get<IListDataRepository>().GetAsync(daily.Id), "company");

        var rejected = await pool.AuditAsync(new AuditListSharePoolDataDto { ListDataId = daily.Id, Reason = "too short", Result = AuditListShareResultState.Rejected });
        Assert.Equal(AuditListShareResultState.Rejected, rejected.State);
        // A rejected audit publishes nothing, and the pool entry keeps the Rejected state.
        Assert.Empty(await CompanyListNamesAsync());
        Assert.Equal(AuditListShareResultState.Rejected, (await pool.GetListAsync(new GetListSharePoolDataInput { Filter = "Daily" })).Items.Single().State);

        await pool.AuditAsync(new AuditListSharePoolDataDto { ListDataId = daily.Id, Reason = "fine", Result = AuditListShareResultState.Approved });
        Assert.Equal(["Daily check"], await CompanyListNamesAsync());
        // Approval publishes the list, and both audits stay as separate records, two in total.
        Assert.Equal(2, (await pool.GetAuditRecordsAsync(new GetAuditRecordsInput())).TotalCount);
        // The audit-record filter matches the Reason text.
        Assert.Equal(["fine"], (await pool.GetAuditRecordsAsync(new GetAuditRecordsInput { Filter = "fine" })).Items.Select(x => x.Reason));
    }

    [Fact]
    public async Task Auto_audit_job_approves_the_list_of_its_creator_in_the_tenant_given()
    {
        var daily = await CreateCheckListAsync("Daily check", null, "Door");
        var job = Get<AutoAuditSharedListDataJob>();

        // Runs the job directly with only the list id in its arguments.
        await job.ExecuteAsync(new AutoAuditSharedListDataJobArgs { ListDataId = daily.Id });

        Assert.Equal(["Daily check"], await CompanyListNamesAsync());
        var record = (await Get<IListSharePoolDataAppService>().GetAuditRecordsAsync(new GetAuditRecordsInput())).Items.Single();
        // The job audits as the list's creator: the single record is Approved and its AuditorId
        // equals CreatorId.
        Assert.Equal((AuditListShareResultState.Approved, daily.CreatorId!.Value), (record.State, record.AuditorId));
        // An unknown list id makes the job throw. ThrowsAsync<Exception> requires exactly
        // System.Exception, not a subclass.
        await Assert.ThrowsAsync<Exception>(() => job.ExecuteAsync(new AutoAuditSharedListDataJobArgs { ListDataId = Guid.NewGuid() }));
    }
}
