/*
 * Runs the chat module end to end through the test host. Each test binds an Adapter, and for
 * sending also a Content, to a page, then steps through loading, scrolling, new messages, sending,
 * clicks and visibility changes. A gate task holds a load or send open so the test can act while
 * it runs, and UIThread.WaitIdle lets the released work finish before the asserts. The adapter's
 * events, such as load 0 3, show which skip and count the module asked for and in what order.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolmeTix.Device.Core;
using SolmeTix.Trimming;
using Xunit;
using static SolmeTix.Chat.Tests.Host;

namespace SolmeTix.Chat.Tests
{
    public class ChatJobTests
    {
        [Fact]
        public void AdapterBindsFirstThenTheModuleControllers()
        {
            var adapter = new Adapter();
            // A second adapter is passed too, yet the page keeps the first one as its adapter.
            var page = Bind(adapter, second: new Adapter());

            Assert.Same(adapter, page.GetChatAdapter());
            Assert.NotNull(page.Manager);
            Assert.NotNull(page.Chat.ItemClick);
            // The empty view hides once items exist, and the input view stays hidden while the
            // chat is not opened.
            Assert.False(page.EmptyMessage.IsVisible);
            Assert.False(page.InputViewVisibility.IsVisible);
            // Binding loads one first page of three from skip zero and nothing else.
            Assert.Equal(new[] { "load 0 3" }, adapter.Events);
        }

        [Fact]
        public void FirstPageLoadsOnBind()
        {
            var gate = new TaskCompletionSource();
            var adapter = new Adapter { Gate = gate.Task };
            var page = Bind(adapter);
            // The held first load keeps the loading indicator shown.
            Assert.True(page.LoadingIndicator.IsShown);

            // The adapter's time moves on before the load is released, yet the next check gets the
            // earlier time, so the check time is taken when the first load starts.
            adapter.Now = new DateTime(2026, 2, 2);
            gate.SetResult();
            UIThread.WaitIdle();
            Assert.Equal(new[] { "m0", "m1", "m2" }, page.Texts);
            // The style is the item's layout name.
            Assert.Equal("text", page.Chat.GetItemStyleType(page.Items[0]));
            Assert.False(page.LoadingIndicator.IsShown);
            Run(() => page.Manager.LoadNewMessages());
            Assert.Equal(new DateTime(2026, 1, 1), adapter.LastCheck);
        }

        [Fact]
        public void NextPagesAppendUntilAnEmptyPage()
        {
            var adapter = new Adapter();
            var page = Bind(adapter);
            var gate = new TaskCompletionSource();
            adapter.Gate = gate.Task;
            // The second scroll comes while the first next page is held, and the events show only
            // one load for both.
            Scroll(page);
            Scroll(page);
            Assert.True(page.NextPageLoadingIndicator.IsShown);
            gate.SetResult();
            UIThread.WaitIdle();
            // Three more scrolls: load 6 3 brings the single last message, so the next skip is 7.
            // That page comes back empty and turns virtual scrolling off, so the third scroll
            // loads nothing.
            for (int i = 0; i < 3; i++)
            {
                Scroll(page);
                UIThread.WaitIdle();
            }

            Assert.Equal(adapter.History, page.Texts);
            Assert.Equal(new[] { "load 0 3", "load 3 3", "load 6 3", "load 7 3" }, adapter.Events);
            Assert.False(page.Chat.AsVirtuallyScrollable().Enabled);
        }

        [Fact]
        public void VirtualScrollingTurnedOnLaterRequestsPages()
        {
            var adapter = new Adapter(scrollOnStart: false);
            var page = Bind(adapter);
            // Without scrollOnStart, the list gets no scrolling frame on bind.
            Assert.Null(page.Chat.AsVirtuallyScrollable());

            // Adding and enabling the frame after binding is enough for a scroll to load the next
            // page of three.
            Run(() => page.Chat.WithVirtualScrolling().AsVirtuallyScrollable().Enabled = true);
            Scroll(page);
            UIThread.WaitIdle();
            Assert.Equal(6, page.Texts.Length);
        }

        [Fact]
        public void NewMessagesArePrependedInOrder()
        {
            var adapter = new Adapter(startOnBind: false) { NewMessages = new[] { "n0", "n1" } };
            var page = Bind(adapter);
            Run(() => page.Manager.LoadNewMessages());
            // With nothing loaded, a new-messages request loads the first page instead and records
            // no new event.
            Assert.Equal(new[] { "load 0 3" }, adapter.Events);

            // A second request while one runs is skipped; the next check starts from when the
            // finished one started.
            var gate = new TaskCompletionSource();
            adapter.Gate = gate.Task;
            adapter.Now = new DateTime(2026, 1, 5);
            Ui(() => page.Manager.LoadNewMessages());
            Ui(() => page.Manager.LoadNewMessages());
            adapter.Now = new DateTime(2026, 2, 2);
            gate.SetResult();
            UIThread.WaitIdle();
            // Both new messages sit above the loaded page in the order the adapter gave them.
            Assert.Equal(new[] { "n0", "n1", "m0", "m1", "m2" }, page.Texts);
            Assert.False(page.NewMessagesLoadingIndicator.IsShown);
            adapter.NewMessages = new string[0];
            Run(() => page.Manager.LoadNewMessages());
            Assert.Equal(new DateTime(2026, 1, 5), adapter.LastCheck);
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 0)]
        public void BecomingActiveLoadsNewMessagesOnlyWhenEnabled(bool enabled, int loads)
        {
            var adapter = new Adapter(loadOnActive: enabled);
            var page = Bind(adapter);
            Run(() => page.Active = false);
            Run(() => page.Active = true);
            // Only the return to active counts; going inactive loads nothing.
            Assert.Equal(loads, adapter.Events.Count(e => e == "new"));
        }

        [Fact]
        public void RegisteredMessageIsPrependedAndLeavesTheNextCheck()
        {
            var adapter = new Adapter();
            var page = Bind(adapter);
            adapter.Now = new DateTime(2026, 2, 2);
            // Registered after the adapter's time has moved on.
            Run(() => page.Manager.RegisterNewMessage("pushed"));
            Run(() => page.Manager.LoadNewMessages());

            Assert.Equal("pushed", page.Texts[0]);
            // The check still gets the first load's time, so registering a message does not move
            // it.
            Assert.Equal(new DateTime(2026, 1, 1), adapter.LastCheck);
        }

        [Fact]
        public void ReloadDuringALoadShowsOnlyTheFreshFirstPage()
        {
            var adapter = new Adapter();
            var page = Bind(adapter);
            var gate = new TaskCompletionSource();
            adapter.Gate = gate.Task;
            // This next page stays held while the history changes and the reload runs.
            Scroll(page);
            adapter.History = new[] { "a", "b", "c", "d" }.ToList();
            adapter.Gate = Task.CompletedTask;
            Ui(() => page.Manager.Reload());
            // Polls for up to five seconds for the reloaded first page while the earlier load is
            // still held.
            Assert.True(SpinWait.SpinUntil(() => page.Texts.SequenceEqual(new[] { "a", "b", "c" }), 5000));

            gate.SetResult();
            UIThread.WaitIdle();
            // Releasing the held page afterwards adds nothing, so a reload drops the result of a
            // load it overtook.
            Assert.Equal(new[] { "a", "b", "c" }, page.Texts);
        }

        [Fact]
        public void CancelledLoadKeepsItsResultOut()
        {
            var adapter = new Adapter();
            var page = Bind(adapter);
            var gate = new TaskCompletionSource();
            adapter.Gate = gate.Task;
            Scroll(page);
            // Cancelling while the page is held drops its result and hides the indicator, leaving
            // the first three items.
            Ui(() => page.Manager.CancelLoading());
            gate.SetResult();
            UIThread.WaitIdle();

            Assert.Equal(3, page.Texts.Length);
            Assert.False(page.NextPageLoadingIndicator.IsShown);
        }

        [Fact]
        public void SentContentShowsAtOnceAndMovesToTheStartWhenSent()
        {
            var adapter = new Adapter();
            var content = new Content();
            var page = Bind(adapter, content);
            var gate = new TaskCompletionSource();
            // One draft makes two items, which are placed above the loaded page at once and show
            // as sending.
            Ui(() => content.SendDraft(new Draft("hi") { ItemCount = 2, Gate = gate.Task }));
            var sent = page.Items.Take(2).ToArray();
            Assert.Equal(new[] { "hi0", "hi1", "m0" }, page.Texts.Take(3));
            Assert.True(sent[0].LoadingIndicator.IsShown);

            // x is registered while the send is held.
            Ui(() => page.Manager.RegisterNewMessage("x"));
            gate.SetResult();
            UIThread.WaitIdle();
            // Once sent, both items move to the start ahead of x in their own order and show the
            // text their sent update gives them.
            Assert.Equal(new[] { "hi0 sent", "hi1 sent", "x", "m0" }, page.Texts.Take(4));
            Assert.All(sent, item => Assert.True(item.SendedIndicator.IsShown && !item.LoadingIndicator.IsShown));
            // A send that succeeds leaves no retry action on its items.
            Assert.Null(sent[0].ErrorRetryCommand.Execute);
            // The adapter hears of the send once before and once after its completion.
            Assert.Equal(new[] { "before hi", "after hi" }, adapter.Events.Where(e => e.Contains("hi")));
        }

        [Fact]
        public void FailedSendShowsRetryAndEqualContentRetriesIt()
        {
            var adapter = new Adapter();
            var content = new Content();
            var page = Bind(adapter, content);
            var draft = new Draft("oops") { Fail = true };
            // A failing send leaves its item at the top with retry visible and reports the fault
            // to the adapter.
            Run(() => content.SendDraft(draft));
            var item = page.Items[0];
            Assert.Contains("send fault", adapter.Events);
            Assert.True(item.ErrorRetryCommand.IsVisible);

            // Retry sends the same content a second time.
            Run(() => item.ErrorRetryCommand.Execute());
            Assert.Equal(2, draft.Sends);
            draft.Fail = false;
            // A new draft with equal content retries the pending one instead: the first draft's
            // count rises to three and no item is added, leaving one sent item and the three
            // loaded ones.
            Run(() => content.SendDraft(new Draft("oops")));
            Assert.Equal(3, draft.Sends);
            Assert.Equal(4, page.Texts.Length);
            Assert.True(item.SendedIndicator.IsShown);
            Assert.False(item.ErrorRetryCommand.IsVisible);

            // Content that makes no items throws.
            Assert.Throws<Exception>(() => Ui(() => content.SendDraft(new Draft("none") { ItemCount = 0 })));
        }

        [Fact]
        public void ItemClickRunsTheItemsCommand()
        {
            var page = Bind(new Adapter());
            var clicked = 0;
            // Only the first item gets a command here, so clicking the second leaves the count at
            // one.
            page.Items[0].ClickCommand.Execute = () => clicked++;
            Ui(() => page.Chat.ItemClick(page.Items[0]));
            Ui(() => page.Chat.ItemClick(page.Items[1]));
            Assert.Equal(1, clicked);
        }

        [Fact]
        public void EmptyViewFollowsTheList()
        {
            var adapter = new Adapter(startOnBind: false);
            var page = Bind(adapter);
            // Nothing loads on bind, so the empty view shows.
            Assert.True(page.EmptyMessage.IsVisible);
            Run(() => page.Manager.LoadNextPage());
            Assert.False(page.EmptyMessage.IsVisible);
            adapter.History.Clear();
            // A reload after the history is cleared empties the list and shows the empty view
            // again.
            Run(() => page.Manager.Reload());
            Assert.True(page.EmptyMessage.IsVisible);
        }

        /// <summary>
        /// On both devices an opened, active chat shows the input view and closing hides it; only a
        /// phone also hides it while inactive.
        /// </summary>
        [Theory]
        [InlineData(DeviceType.Phone, true, false)]
        [InlineData(DeviceType.Tablet, true, true)]
        public void InputViewShowsWhenOpenedAndOnPhonesActive(DeviceType device, bool openedActive, bool openedInactive)
        {
            var page = Bind(new Adapter(), device: device);
            Run(() => page.IsChatOpened.Value = true);
            Assert.Equal(openedActive, page.InputViewVisibility.IsVisible);
            Run(() => page.Active = false);
            Assert.Equal(openedInactive, page.InputViewVisibility.IsVisible);
            Run(() => page.IsChatOpened.Value = false);
            Assert.False(page.InputViewVisibility.IsVisible);
        }

        [Fact]
        public void InputViewIsLeftAloneWhenTheAdapterTurnsHidingOff()
        {
            var page = Bind(new Adapter(hideInput: false));
            // With hiding turned off, the input view stays visible even though the chat is not
            // opened.
            Assert.True(page.InputViewVisibility.IsVisible);
        }

        [Fact]
        public void FailedLoadsReachTheAdapterAndTheNextRequestLoadsAgain()
        {
            var adapter = new Adapter { Fail = true };
            var page = Bind(adapter);
            Run(() => page.Manager.LoadNewMessages());
            // The failed first page leaves nothing loaded, so the new-messages request tries the
            // first page again and fails the same way.
            Assert.Equal(new[] { "load 0 3", "page fault", "load 0 3", "page fault" }, adapter.Events);
            // Both indicators are hidden after the faults.
            Assert.False(page.LoadingIndicator.IsShown || page.NextPageLoadingIndicator.IsShown);

            adapter.Fail = false;
            Run(() => page.Manager.LoadNextPage());
            adapter.Fail = true;
            adapter.Now = new DateTime(2026, 3, 3);
            // A failing check after a good page reaches the adapter as new fault and hides its
            // indicator.
            Run(() => page.Manager.LoadNewMessages());
            Assert.Equal("new fault", adapter.Events.Last());
            Assert.False(page.NewMessagesLoadingIndicator.IsShown);
            adapter.Fail = false;
            adapter.NewMessages = new[] { "n" };
            Run(() => page.Manager.LoadNewMessages());
            Assert.Equal("n", page.Texts[0]);
            // The later good check gets the first page's time, so a failed check leaves the check
            // time as it was.
            Assert.Equal(new DateTime(2026, 1, 1), adapter.LastCheck);
        }

        [Fact]
        public void ModuleTypesAreRegisteredForReflection()
        {
            // ChatContentController is registered as the open type with three type parameters.
            Assert.Contains(typeof(ChatManagerController), ReflectionTypes.Types);
            Assert.Contains(typeof(ChatContentController<,,>), ReflectionTypes.Types);
            Assert.Contains(typeof(IChatMessageItemVM), ReflectionTypes.Types);
        }
    }
}
