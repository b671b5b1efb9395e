/*
 * Tests company lists and their items: name uniqueness, attachment replacement, entity-scoped
 * filtering, rewriting of sort order, and choice items that must point at an existing list option.
 * It also covers per-item extend properties and the lookup service that turns a company list into
 * a work list. Lists and items come from the base-class helpers CreateCompanyListAsync and
 * CreateCompanyItemAsync. The assertions show that these helpers bind each list to
 * EntityType.ProductTemplateTree and Pump, and turn any extra string arguments into attachment
 * tokens.
 */
using Jalrinix.AbpExtensions.Core.EntityExtensions;
using Jalrinix.WorkList.CompanyListDatas;
using Jalrinix.WorkList.CompanyListDatas.Dtos;
using Jalrinix.WorkList.CompanyListDatas.ExtendPropertyDtos;
using Jalrinix.WorkList.ListOptions;
using Jalrinix.WorkList.ListOptions.Dtos;
using Jalrinix.WorkList.ListResult;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Xunit;

namespace Jalrinix.WorkList.Tests;

public class CompanyListTests : WorkListTestBase
{
    [Fact]
    public async Task Company_lists_are_unique_and_keep_their_attachments_through_update_get_list_and_delete()
    {
        var lists = Get<ICompanyListDataAppService>();
        var pump = await CreateCompanyListAsync("Pump check", "t1", "t2");
        await CreateCompanyListAsync("Valve check");
        // The extra token arguments become the list's attachments, and the list is bound to the
        // ProductTemplateTree entity Pump.
        Assert.Equal(["t1", "t2"], pump.Attachments.Select(x => x.FileToken));
        Assert.Equal((EntityType.ProductTemplateTree, Pump), (pump.EntityType!.Value, pump.EntityId!.Value));
        // A second list with an existing name throws with the exact message checked.
        var error = await Assert.ThrowsAsync<UserFriendlyException>(() => CreateCompanyListAsync("Pump check"));
        Assert.Equal("A company list with this name already exists.", error.Message);

        var updated = await lists.UpdateAsync(pump.Id, new CompanyListDataUpdateDto
        {
            Name = "Pump check", Level = 2, EntityType = EntityType.ProductTemplateTree, EntityId = Pump, Attachments = Files("t2", "t3")
        });
        // Update replaces attachments, dropping t1 and adding t3. Order() keeps the assertion
        // independent of the returned order.
        Assert.Equal(["t2", "t3"], updated.Attachments.Select(x => x.FileToken).Order());
        // Renaming to Valve check clashes with the other list, and the failed update leaves Level
        // at the 2 set just before.
        await Assert.ThrowsAsync<UserFriendlyException>(() => lists.UpdateAsync(pump.Id, new CompanyListDataUpdateDto
        {
            Name = "Valve check", Level = 3, EntityType = EntityType.ProductTemplateTree, EntityId = Pump
        }));
        Assert.Equal(2, (await lists.GetAsync(pump.Id)).Level);

        await CreateCompanyItemAsync(pump.Id, "Pressure", "x1");
        // Entity type, entity id and the name filter combine, and only Pump check passes Filter
        // "Pump".
        var page = await lists.GetListAsync(new GetCompanyListDataRequestDto { EntityType = EntityType.ProductTemplateTree, EntityId = Pump, Filter = "Pump" });
        Assert.Equal(["Pump check"], page.Items.Select(x => x.Name));
        // With one item per page sorted by Name, TotalCount is still 2, and the single row, Pump
        // check, carries its one item with the x1 attachment.
        var details = await lists.GetListWithDetailsAsync(new GetCompanyListDataRequestDto { MaxResultCount = 1, Sorting = "Name" });
        Assert.Equal(2, details.TotalCount);
        Assert.Equal(["x1"], details.Items.Single().Items.Single().Attachments.Select(x => x.FileToken));

        await lists.DeleteAsync(pump.Id);
        // After delete, GetAsync throws EntityNotFoundException, not a user-facing error.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => lists.GetAsync(pump.Id));
    }

    [Fact]
    public async Task Company_list_items_are_reordered_before_or_after_the_target()
    {
        var lists = Get<ICompanyListDataAppService>();
        var pump = await CreateCompanyListAsync("Pump check");
        var valve = await CreateCompanyListAsync("Valve check");
        // Inserts items through the repository so each keeps the exact Sort given. The item
        // service would number items itself, as the next test shows with 0 and 1.
        async Task<Guid> StoreAsync(Guid listId, string name, int sort) =>
            (await Get<ICompanyListDataItemRepository>().InsertAsync(new CompanyListDataItem(Guid.NewGuid(), listId, null, name, null, sort, null))).Id;
        // stored A, B, C; in sort order B, A, C
        var a = await StoreAsync(pump.Id, "A", 5);
        await StoreAsync(pump.Id, "B", 2);
        var c = await StoreAsync(pump.Id, "C", 9);

        // Sort order is B(2), A(5), C(9). Moving C with -1 relative to A places it before A,
        // giving B, C, A.
        Assert.Equal(["B", "C", "A"], (await lists.ReOrderAsync(c, a, -1)).Select(x => x.Name));
        // Moving C with 1 places it after A, giving B, A, C.
        Assert.Equal(["B", "A", "C"], (await lists.ReOrderAsync(c, a, 1)).Select(x => x.Name));
        // Direction 0 behaves like 1 here.
        Assert.Equal(["B", "A", "C"], (await lists.ReOrderAsync(c, a, 0)).Select(x => x.Name));
        // Each reorder rewrites the list's Sort values to 0, 1, 2 instead of keeping gaps like 2,
        // 5, 9.
        Assert.Equal([0, 1, 2], (await lists.GetItemsAsync(pump.Id)).Items.Select(x => x.Sort));

        foreach (var (name, sort) in new[] { ("X", 5), ("Y", 2), ("Z", 9) })
            await StoreAsync(valve.Id, name, sort);
        // ReOrderAllAsync renumbers the valve items to X, Y, Z with Sort 0, 1, 2. Ordering by the
        // old Sort values would have given Y, X, Z, so those values are not followed.
        await lists.ReOrderAllAsync();
        var items = (await lists.GetItemsAsync(valve.Id)).Items;
        Assert.Equal(["X", "Y", "Z"], items.Select(x => x.Name));
        Assert.Equal([0, 1, 2], items.Select(x => x.Sort));
    }

    [Fact]
    public async Task Company_list_items_are_unique_need_an_existing_option_for_choices_and_replace_attachments()
    {
        var items = Get<ICompanyListDataItemAppService>();
        var list = await CreateCompanyListAsync("Pump check");
        var pressure = await CreateCompanyItemAsync(list.Id, "Pressure", "x1");
        var noise = await CreateCompanyItemAsync(list.Id, "Noise");
        // The service numbers new items from 0 in creation order.
        Assert.Equal((0, 1), (pressure.Sort, noise.Sort));
        Assert.Equal(["x1"], pressure.Attachments.Select(x => x.FileToken));
        // A duplicate item name within the same list throws.
        await Assert.ThrowsAsync<UserFriendlyException>(() => CreateCompanyItemAsync(list.Id, "Pressure"));

        var choice = new CompanyListDataItemCreateDto
        {
            CompanyListDataId = list.Id, Name = "Grade", ResultDataType = ResultDataType.SingleSelect, EntityType = EntityType.ProductTemplateTree
        };
        // A SingleSelect item needs a ListOptionId. Leaving it out throws, a random id throws, and
        // only an existing option's id succeeds.
        await Assert.ThrowsAsync<UserFriendlyException>(() => items.CreateAsync(choice));
        choice.ListOptionId = Guid.NewGuid();
        await Assert.ThrowsAsync<UserFriendlyException>(() => items.CreateAsync(choice));
        choice.ListOptionId = (await Get<IListOptionAppService>().CreateAsync(new ListOptionCreateDto { Name = "Grades" })).Id;
        Assert.Equal(choice.ListOptionId, (await items.CreateAsync(choice)).ListOptionId);

        var update = new CompanyListDataItemUpdateDto { Name = "Noise", Sort = 5, EntityType = EntityType.ProductTemplateTree, Attachments = Files("x1", "x2") };
        // Renaming Pressure to Noise clashes with the existing item, so uniqueness is checked on
        // update too.
        await Assert.ThrowsAsync<UserFriendlyException>(() => items.UpdateAsync(pressure.Id, update));
        update.Name = "Pressure max";
        var updated = await items.UpdateAsync(pressure.Id, update);
        Assert.Equal(("Pressure max", 5), (updated.Name, updated.Sort));
        update.Attachments = Files("x3");
        // A second update with x3 replaces x1 and x2 entirely.
        Assert.Equal(["x3"], (await items.UpdateAsync(pressure.Id, update)).Attachments.Select(x => x.FileToken));

        await items.DeleteAsync(noise.Id);
        // After Noise is deleted, two items remain: Pressure max and Grade.
        Assert.Equal(2, (await Get<ICompanyListDataAppService>().GetItemsAsync(list.Id)).Items.Count);
    }

    [Fact]
    public async Task Extend_properties_of_company_list_items_are_created_updated_read_and_deleted()
    {
        var items = Get<ICompanyListDataItemAppService>();
        var list = await CreateCompanyListAsync("Pump check");
        var item = await CreateCompanyItemAsync(list.Id, "Pressure");
        await CreateCompanyItemAsync(list.Id, "Noise");
        // EntityId holds the item id as a string.
        var input = new CompanyListExtendPropertyCreateDto { EntityId = item.Id.ToString(), FieldName = "max", Value = "10" };

        var property = await items.CreateExtendPropertyAsync(input);
        input.Value = "12";
        await items.UpdateExtendPropertyAsync(property.Id, input);

        Assert.Equal("12", (await items.GetExtendPropertyAsync(item.Id)).Value);
        // Returns one entry per item of the list in item order, with null for an item that has no
        // property: Pressure has 12, Noise none.
        Assert.Equal(["12", null], (await items.GetExtendPropertiesAsync(list.Id)).Select(x => x?.Value));
        await items.DeleteExtendPropertyAsync(property.Id);
        // After the delete, the item lookup returns null instead of throwing.
        Assert.Null(await items.GetExtendPropertyAsync(item.Id));
    }

    [Fact]
    public async Task Lookup_creates_a_work_list_from_a_company_list_and_lists_an_entitys_lists_with_extend_properties()
    {
        var lookup = Get<ICompanyListDataLookupAppService>();
        var list = await CreateCompanyListAsync("Pump check");
        var pressure = await CreateCompanyItemAsync(list.Id, "Pressure", "x1");
        var noise = await CreateCompanyItemAsync(list.Id, "Noise");
        // Moves Noise before Pressure, so the work-list order below shows the items are copied by
        // Sort.
        await Get<ICompanyListDataAppService>().ReOrderAsync(noise.Id, pressure.Id, -1);
        await Get<ICompanyListDataItemAppService>().CreateExtendPropertyAsync(new CompanyListExtendPropertyCreateDto { EntityId = pressure.Id.ToString(), FieldName = "max" });

        // CreateWorkListAsync finds the company list by its name; alice is the executor here.
        var workList = await lookup.CreateWorkListAsync("Pump check");
        Assert.Equal(("Pump check", "alice"), (workList.List.Name, workList.List.ExecutorName));
        Assert.Equal(["Noise", "Pressure"], workList.Items.Select(x => x.Name));
        Assert.Equal(["x1"], workList.Items[1].Attachments.Select(x => x.FileToken));
        // An unknown name throws UserFriendlyException.
        await Assert.ThrowsAsync<UserFriendlyException>(() => lookup.CreateWorkListAsync("Missing"));

        // An empty id array returns every item, each with its extend property or null.
        var all = (await lookup.GetCompanyListDataListAsync(EntityType.ProductTemplateTree, Pump, null, [])).Items.Single();
        Assert.Equal(["Noise", "Pressure"], all.Items.Select(x => x.Name));
        Assert.Equal([null, "max"], all.Items.Select(x => x.ExtendProperty?.FieldName));
        // A non-empty id array restricts the items to those ids.
        var some = (await lookup.GetCompanyListDataListAsync(EntityType.ProductTemplateTree, Pump, null, [pressure.Id])).Items.Single();
        Assert.Equal(["Pressure"], some.Items.Select(x => x.Name));
        // An entity id with no lists gives an empty result rather than an error.
        Assert.Empty((await lookup.GetCompanyListDataListAsync(EntityType.ProductTemplateTree, Guid.NewGuid(), null, [])).Items);
    }
}
