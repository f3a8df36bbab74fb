/*
 * Provides a page view model, message items, an adapter that pages through an in-memory history, a
 * content controller and a sending draft, plus helpers that bind them and drive the UI thread.
 * Host.Bind registers a device service and the chat module's services on a new composition, adds
 * the controllers, and binds an active page on the UI thread. Tests set the public fields on
 * Adapter and Draft (Gate, Fail, Now, NewMessages, ItemCount) to hold, fail or shape loads and
 * sends. Adapter records each load, fault and send hook in Events in the order they happen.
 * Parallel test runs are turned off for the whole assembly because Bind registers the device
 * service through a static call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolmeTix.Device.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolmeTix.Chat.Tests
{
    // The app's part in the tests: a page, its items, an adapter over an in-memory history and a
    // content controller, bound through the stand-in's composition as the framework would.
    public class Page : PageVM, IChatPageVM
    {
        public ListFrame<IChatMessageItemVM> Chat { get; } = new ListFrame<IChatMessageItemVM>();
        public CommandFrame EmptyMessage { get; } = new CommandFrame();
        public ValueFrame<bool> IsChatOpened { get; } = new ValueFrame<bool>();
        public CommandFrame InputViewVisibility { get; } = new CommandFrame();
        public IndicatorFrame LoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame NextPageLoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame NewMessagesLoadingIndicator { get; } = new IndicatorFrame();

        public IChatManager Manager => this.GetChatManager();
        /// <summary>
        /// Each read takes a fresh snapshot of the list. The cast throws if the data source holds
        /// any item that is not an Item.
        /// </summary>
        public Item[] Items => Chat.DataSource.Cast<Item>().ToArray();
        /// <summary>
        /// Shows the current text, so a sent draft item reads like "hi0 sent".
        /// </summary>
        public string[] Texts => Items.Select(item => item.Text).ToArray();
    }

    public class Item : IChatMessageItemVM
    {
        public Item(string text) => Text = text;

        /// <summary>
        /// Settable so that Draft.UpdateSendedVMs can append " sent".
        /// </summary>
        public string Text { get; set; }
        public IndicatorFrame LoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame SendedIndicator { get; } = new IndicatorFrame();
        public CommandFrame ErrorRetryCommand { get; } = new CommandFrame();
        public CommandFrame ClickCommand { get; } = new CommandFrame();

        public string GetLayoutViewName() => "text";
    }

    public class Adapter : ChatAdapterController<Page, string>
    {
        /// <summary>
        /// Holds "m0" to "m6". A load with skip 3 and count 3 returns m3, m4 and m5, skip 6 returns
        /// only m6, and skip 7 returns an empty array.
        /// </summary>
        public List<string> History = Enumerable.Range(0, 7).Select(i => "m" + i).ToList();
        public string[] NewMessages = new string[0];
        /// <summary>
        /// Already completed, so loads finish at once. Assigning an unfinished task holds every
        /// load until it completes or the token is cancelled.
        /// </summary>
        public Task Gate = Task.CompletedTask;
        public bool Fail;
        public DateTime? Now = new DateTime(2026, 1, 1);
        public DateTime LastCheck;
        public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();

        public Adapter(bool startOnBind = true, bool scrollOnStart = true, bool loadOnActive = false, bool hideInput = true)
        {
            InitialPageSize = 3;
            ShouldStartLoadingOnBind = startOnBind;
            ShouldEnableVirtualScrollingOnStart = scrollOnStart;
            AfterLoadingOnActiveEnabled = loadOnActive;
            InputViewHidingOnNotActiveOrClosedEnabled = hideInput;
        }

        protected override async Task<string[]> LoadMessages(CancellationToken token, int skip, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime? lastNewMessagesCheckTime)
        {
            // Logged before the gate, so a held load still shows up in Events.
            Events.Enqueue($"load {skip} {count}");
            await Gate.WaitAsync(token);
            // Checked after the gate, so the failure only surfaces once the gate is released.
            if (Fail) throw new TimeoutException();
            return History.Skip(skip).Take(count).ToArray();
        }

        protected override async Task<string[]> LoadNewMessages(CancellationToken token, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime lastNewMessagesCheckTime)
        {
            Events.Enqueue("new");
            // Recorded before the gate, so the value can be read while the load is held.
            LastCheck = lastNewMessagesCheckTime;
            await Gate.WaitAsync(token);
            if (Fail) throw new TimeoutException();
            // Returns the same array on every call without clearing it.
            return NewMessages;
        }

        protected override IEnumerable<IChatMessageItemVM> ToChatItems(string message, CancellationToken token) => new[] { new Item(message) };

        protected override DateTime? GetCurrentTime() => Now;
        /// <summary>
        /// The fault hooks log fixed strings, while the send hooks include the message text so
        /// their order can be checked.
        /// </summary>
        protected override void OnNextPageLoadingFault(Exception ex) => Events.Enqueue("page fault");
        protected override void OnNewMessagesLoadingFault(Exception ex) => Events.Enqueue("new fault");
        protected override void OnSendFault(Exception ex) => Events.Enqueue("send fault");
        protected override void BeforeSendCompleted(string message) => Events.Enqueue("before " + message);
        protected override void AfterSendCompleted(string message) => Events.Enqueue("after " + message);
    }

    public class Content : ChatContentController<Page, string>
    {
        public void SendDraft(Draft draft) => Send(draft);
    }

    public class Draft : ISendingContent<Page, string>
    {
        public Draft(string text) => Text = text;

        public string Text;
        /// <summary>
        /// Sets how many items CreateItemVMs makes: with text "hi" and a count of 2 the items are
        /// "hi0" and "hi1".
        /// </summary>
        public int ItemCount = 1;
        public bool Fail;
        public int Sends;
        public Task Gate = Task.CompletedTask;

        /// <summary>
        /// Drafts with equal text give equal codes.
        /// </summary>
        public int GetContentHashCode() => Text.GetHashCode();

        public IEnumerable<IChatMessageItemVM> CreateItemVMs(CancellationToken token, Page frame) => Enumerable.Range(0, ItemCount).Select(i => new Item(Text + i));

        public async Task<string> Send(CancellationToken token, Page frame)
        {
            // Counted atomically, and before the gate, so a send that is still held is already
            // counted.
            Interlocked.Increment(ref Sends);
            // Awaited without the token, so cancellation does not end a held send.
            await Gate;
            if (Fail) throw new TimeoutException();
            return Text;
        }

        public void UpdateSendedVMs(string message, IEnumerable<IChatMessageItemVM> items, Page frame)
        {
            foreach (Item item in items)
                item.Text += " sent";
        }
    }

    public static class Host
    {
        public static Page Bind(Adapter adapter, Content content = null, DeviceType device = DeviceType.Phone, Adapter second = null)
        {
            Service<IDeviceService>.Register(new DeviceService { DeviceType = device });
            var composition = new Composition();
            new ChatModule().RegisterServices(composition);
            composition.RegisterController(() => adapter);
            if (second != null)
                composition.RegisterController(() => second);
            if (content != null)
                composition.RegisterController(() => content);
            var page = new Page { Active = true };
            Ui(() => composition.Bind(page));
            // Waits for idle only when the gate is already open. With a held gate, the page is
            // returned while the first load is still pending.
            if (adapter.Gate.IsCompleted)
                UIThread.WaitIdle();
            return page;
        }

        /// <summary>
        /// Does not wait for the work the action starts. Use Run for that.
        /// </summary>
        public static void Ui(Action action) => UIThread.Invoke(action);

        /// <summary>
        /// Runs the action on the UI thread and waits for the work it starts.
        /// </summary>
        public static void Run(Action action)
        {
            UIThread.Invoke(action);
            UIThread.WaitIdle();
        }

        /// <summary>
        /// Only requests the next page. Callers wait separately, for example through Run.
        /// </summary>
        public static void Scroll(Page page) => Ui(() => page.Chat.AsVirtuallyScrollable().RequestNextPage());
    }
}
