/*
 * Drives a chat list that grows in two directions: older pages are appended at the end on bind,
 * scroll requests or reload, and newer messages are inserted at index 0 when the frame turns
 * active or on request. The adapter Part fetches raw messages and converts them to item view
 * models, and results are applied on the UI thread. A page-loading flag, the running new-message
 * token and the last check time are shared by both paths, and new-message loading needs a
 * completed first page, since only that sets the check time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolmeTix.SystemExtensions;

namespace SolmeTix.Chat
{
    public class ChatManagerController : PartController<IChatPageVM, IChatAdapter>, IChatManager, IChatInternalManager
    {
        /// <summary>
        /// Set before a page request starts and cleared on the UI thread when it continues, so
        /// scroll events arriving meanwhile are dropped.
        /// </summary>
        private volatile bool _pageLoadingStarted;
        /// <summary>
        /// Token of the running new-message request, which guards against overlapping requests
        /// until it finishes on the UI thread or is cancelled.
        /// </summary>
        private CancellationToken? _newMessagesLoadingToken;
        /// <summary>
        /// Null until the first page completes and again after Reload; while null, LoadNewMessages
        /// loads a page instead.
        /// </summary>
        private DateTime? _lastNewMessagesCheckedTime;

        public int PageSize { get; set; }

        /// <summary>
        /// Outgoing messages whose items are already shown; they are left out of counts and of the
        /// first and last lookups, and other code reaches them through IChatInternalManager.
        /// </summary>
        private ConcurrentDictionary<int, ContentHolder> SendingMessages { get; } = new ConcurrentDictionary<int, ContentHolder>();
        ConcurrentDictionary<int, ContentHolder> IChatInternalManager.SendingMessages => SendingMessages;

        private VirtuallyScrollableFrame ScrollableFrame => Frame.Chat.AsVirtuallyScrollable();

        /// <summary>
        /// The token is created before any load so the first LoadNextPage has one; the initial page
        /// skips its own indicator because the full LoadingIndicator is shown instead.
        /// </summary>
        protected override void Bind()
        {
            Frame.ExtendBy<IChatManager>(this);
            Frame.ExtendBy<IChatInternalManager>(this);

            PageSize = Part.InitialPageSize;

            #region Init UI

            if (Part.ShouldStartLoadingOnBind)
                Frame.LoadingIndicator?.ShowIndicator();
            
            SubscribeOnPropertyChanged(Frame, nameof(Frame.Active), AfterLoadOnActive);
            RecreateToken();
            if (Part.ShouldEnableVirtualScrollingOnStart)
            {
                Frame.Chat.WithVirtualScrolling();
                ScrollableFrame.Enabled = true;
                ScrollableFrame.NextPageRequested += OnNextPageRequested;
            }
            else
            {
                // Without scrolling at start, page requests are hooked later, once Chat is
                // extended to a virtually scrollable frame.
                DoWhenFrameWillExtendedBy<VirtuallyScrollableFrame>(Frame.Chat, OnScrollableExtended);
            }
            if (Part.ShouldStartLoadingOnBind) 
                LoadNextPage(false);

            #endregion
        }

        private void AfterLoadOnActive()
        {
            if(!Part.AfterLoadingOnActiveEnabled || !Frame.Active)
                return;
            LoadNewMessages();
        }

        private void OnScrollableExtended(VirtuallyScrollableFrame frame)
        {
            frame.NextPageRequested += OnNextPageRequested;
        }

        protected override void Unbind()
        {
            var scrollableFrame = ScrollableFrame;
            if (scrollableFrame != null)
                scrollableFrame.NextPageRequested -= OnNextPageRequested;
            base.Unbind();
        }

        void IChatManager.CancelLoading() => RecreateToken();

        void IChatManager.LoadNextPage() => LoadNextPage();
        void IChatManager.LoadNewMessages() => LoadNewMessages();

        private void LoadNextPage(bool showIndicator = true)
        {
            if (_pageLoadingStarted)
                return;
            _pageLoadingStarted = true;

            if (showIndicator)
                Frame.NextPageLoadingIndicator?.ShowIndicator();

            // Counts only delivered items, so the offset and the first-page test ignore messages
            // still being sent.
            var loadedCount = GetLoadedMessagesCount();
            var requestTime = Part.GetCurrentTime();

            Part.LoadMessages(Token, loadedCount, PageSize, GetFirstSendedItemVM(), GetLastSendedItemVM(), _lastNewMessagesCheckedTime)
                .OnFault(Part.OnNextPageLoadingFault)
                .OnCompletedOnUI(messages =>
                {
                    // Only the first page sets the check time, so later new-message requests fetch
                    // what arrived after that request started.
                    if (loadedCount == 0)
                        _lastNewMessagesCheckedTime = requestTime;

                    AppendNextPageItems(loadedCount == 0, messages);
                })
                .OnCompleted(Part.OnNextPageLoadingCompleted)
                .OnContinueOnUI(() =>
                {
                    _pageLoadingStarted = false;
                    Frame.NextPageLoadingIndicator?.HideIndicator();
                    Frame.LoadingIndicator?.HideIndicator();
                });
        }

        private void LoadNewMessages(bool showIndicator = true)
        {
            // No check time means no first page has completed; that page load sets it because its
            // loadedCount is 0.
            if (_lastNewMessagesCheckedTime == null)
            {
                LoadNextPage();
                return;
            }

            // Skips while an earlier request still runs, so its results are not inserted twice.
            if (_newMessagesLoadingToken?.IsCancellationRequested == false)
                return;
            // Kept locally so the finishing block can tell whether this request is still the one
            // recorded.
            var token = Token;
            _newMessagesLoadingToken = token;

            if (showIndicator)
                Frame.NewMessagesLoadingIndicator?.ShowIndicator();

            var requestTime = Part.GetCurrentTime();
            Part.LoadNewMessages(token, PageSize, GetFirstSendedItemVM(), GetLastSendedItemVM(), _lastNewMessagesCheckedTime.Value)
                .OnFault(Part.OnNewMessagesLoadingFault)
                .OnCompletedOnUI(messages =>
                {
                    // Moved only on success, and to when the request started, so messages in a
                    // failed window or arriving meanwhile are requested again.
                    _lastNewMessagesCheckedTime = requestTime;
                    AppendNewItems(messages);
                })
                .OnCompleted(Part.OnNewMessagesLoadingCompleted)
                .OnContinueOnUI(() =>
                {
                    // A later request may have replaced the field once this token was cancelled;
                    // clearing it then would let overlapping requests through.
                    if (_newMessagesLoadingToken == token)
                        _newMessagesLoadingToken = null;
                    Frame.NewMessagesLoadingIndicator?.HideIndicator();
                    Frame.LoadingIndicator?.HideIndicator();
                });
        }

        #region Helpers

        /// <summary>
        /// Example: 25 items with 3 pending holders gives 22. After Reload clears the list while
        /// holders remain, 0 - 3 is clamped to 0, so the next page still counts as the first.
        /// </summary>
        public int GetLoadedMessagesCount() => Math.Max(0, Frame.Chat.DataSource.Count - SendingMessages.Count);

        /// <summary>
        /// Checks every pending holder's items for each list item, so cost grows with list length
        /// times pending items; returns null when the list is empty or all of it is pending.
        /// </summary>
        public IChatMessageItemVM GetFirstSendedItemVM() => Frame.Chat.DataSource.FirstOrDefault(x => !SendingMessages.Values.Any(y => y.ItemVMs.Contains(x)));

        public IChatMessageItemVM GetLastSendedItemVM() => Frame.Chat.DataSource.LastOrDefault(x => !SendingMessages.Values.Any(y => y.ItemVMs.Contains(x)));

        #endregion

        #region Scrolling

        /// <summary>
        /// AppendNextPageItems leaves the frame disabled after an empty page, so reaching the end
        /// of history stops further requests.
        /// </summary>
        private void OnNextPageRequested()
        {
            if (!ScrollableFrame.Enabled)
                return;
            LoadNextPage();
        }

        /// <summary>
        /// Scrolling is disabled while the page is applied and re-enabled only when items arrived,
        /// so an empty result ends paging.
        /// </summary>
        private void AppendNextPageItems(bool initialLoad, object[] newMessages)
        {
            var scrollableFrame = ScrollableFrame;
            var hasAnyNewItems = !newMessages.IsNullOrEmpty();
            if (scrollableFrame != null)
            {
                scrollableFrame.Enabled = false;
                scrollableFrame.CompleteLoadingNextPage(hasAnyNewItems);
            }
            if (hasAnyNewItems)
            {
                // The first page replaces the collection, keeping the items still being sent at
                // the start; later pages append after the existing items.
                if(initialLoad)
                    Frame.Chat.DataSource = Frame.Chat.DataSource.Where(x => SendingMessages.Values.Any(y => y.ItemVMs.Contains(x))).Concat(newMessages.SelectMany(x => Part.ToChatItems(x, Token))).ToObservableCollection();
                else
                    Frame.Chat.DataSource.AddRange(newMessages.SelectMany(x => Part.ToChatItems(x, Token)));
            }
            if (scrollableFrame != null)
                scrollableFrame.Enabled = hasAnyNewItems;
        }

        /// <summary>
        /// Walks the messages and each message's items backwards, inserting each at index 0, so the
        /// batch ends at the top in the adapter's order: messages [A, B] with items [a1, a2] and
        /// [b1] become a1, a2, b1 ahead of the older items.
        /// </summary>
        private void AppendNewItems(object[] messages)
        {
            for (int i = messages.Length - 1; i >= 0; i--)
            {
                foreach (var item in Part.ToChatItems(messages[i], Token).Reverse())
                {
                    Frame.Chat.DataSource.Insert(0, item);
                }
            }
        }

        #endregion

        void IChatManager.Reload() => Reload();
        /// <summary>
        /// On the UI thread, a new token separates stale responses from new ones, clearing the flag
        /// lets the page load start even if one was running, and a null check time makes it the
        /// first page again.
        /// </summary>
        private void Reload()
        {
            RunOnUIThread(() =>
            {
                #region Clear UI

                Frame.LoadingIndicator?.ShowIndicator();
                Frame.Chat.DataSource.Clear();
                RecreateToken();
                _pageLoadingStarted = false;
                _lastNewMessagesCheckedTime = null;

                #endregion

                LoadNextPage();
            });
        }

        void IChatManager.RegisterNewMessage(object message)
        {
            Part.OnNewMessageRegistered(message);
            // Reversing before inserting at 0 keeps the message's own item order at the top.
            RunOnUIThread(() =>
            {
                foreach (var item in Part.ToChatItems(message, Token).Reverse())
                {
                    Frame.Chat.DataSource.Insert(0, item);
                }
            });
        }
    }
}
