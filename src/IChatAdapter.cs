/*
 * Declares the adapter contract without its message type: option flags, page loading that yields
 * messages as objects with completion and fault hooks, and hooks around a send.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeTix.Chat
{
    public partial interface IChatAdapter
    {
        int InitialPageSize { get; }
        bool AfterLoadingOnActiveEnabled { get; }
        bool ShouldStartLoadingOnBind { get; }
        bool ShouldEnableVirtualScrollingOnStart { get; }
        bool InputViewHidingOnNotActiveOrClosedEnabled { get; }

        #region LoadNextPage

        /// <summary>
        /// The tests expect skip to be the count already loaded, for example 7 after pages of 3, 3
        /// and 1.
        /// </summary>
        Task<object[]> LoadMessages(CancellationToken token, int skip, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime? lastNewMessagesCheckTime);
        void OnNextPageLoadingCompleted(object[] messages);
        void OnNextPageLoadingFault(Exception ex);

        #endregion

        #region Send

        void BeforeSendCompleted(object message);
        void AfterSendCompleted(object message);
        void OnSendFault(Exception ex);

        #endregion
    }
}
