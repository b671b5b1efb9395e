/*
 * Tests two side effects of saving work lists: the cached copy of a sent work list, and the submit
 * events raised when item results are saved. Each test first sends a one-item check list through
 * the base-class helpers, then uses that work list and its item.
 */
using Jalrinix.WorkList.Works;
using Microsoft.Extensions.Caching.Distributed;
using Newtonsoft.Json;
using Xunit;

namespace Jalrinix.WorkList.Tests;

public class WorkListHandlerTests : WorkListTestBase
{
    [Fact]
    public async Task A_new_work_list_is_cached_under_its_id_until_deleted()
    {
        var workList = await SendAsync((await CreateCheckListAsync("Daily check", null, "Door")).Id);

        // The key the test expects is the work list type's full name, a colon, then the list id.
        var key = typeof(Works.WorkList).FullName + ":" + workList.List.Id;

        // Deserializing the cached string and checking Name proves the entry holds the work list's
        // JSON, not just any value.
        Assert.Equal("Daily check", JsonConvert.DeserializeObject<Works.WorkList>((await Get<IDistributedCache>().GetStringAsync(key))!)!.Name);
        await Get<IWorkListRepository>().DeleteAsync(workList.List.Id);
        // Reading the same key after the repository delete proves the delete also removed the
        // cache entry.
        Assert.Null(await Get<IDistributedCache>().GetStringAsync(key));
    }

    [Fact]
    public async Task Item_results_created_or_updated_publish_the_submit_event_with_files_and_co_executors()
    {
        var workList = await SendAsync((await CreateCheckListAsync("Daily check", null, "Door")).Id);
        var item = workList.Items.Single();
        var results = Get<IWorkListItemResultRepository>();
        var events = Get<SubmitEventRecorder>().Events;

        // FileId is the id of the attachment that CreateCheckListAsync put on the first item,
        // named "Door" plus ".png".
        var result = await results.InsertAsync(new WorkListItemResult
        {
            WorkListId = workList.List.Id, WorkListItemId = item.Id,
            Attachments = [new WorkListItemResultAttachment { FileId = item.Attachments.Single().Id }],
            CoExecutors = [new WorkListUser { UserId = Pump, UserName = "bob" }]
        });
        await results.UpdateAsync(result);

        // One event is expected for the insert and one for the update.
        Assert.Equal(2, events.Count);
        Assert.All(events, x => Assert.Equal((workList.List.Id, item.Id, result.Id), (x.WorkList.Id, x.WorkListItem.Id, x.Result.Id)));
        // The recorder keeps events in arrival order, so index 0 is the insert and index 1 is the
        // update.
        Assert.Equal(["Door.png"], events[0].Result.Attachments.Select(x => x.FileName));
        Assert.Equal(["bob"], events[1].Result.CoExecutors.Select(x => x.UserName));
    }
}
