/*
 * Declares the adapter side of new-message loading: the controller asks for messages newer than a
 * time, reports faults, completion and registered messages back, and turns each raw message into
 * chat items.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeTix.Chat
{
    public partial interface IChatAdapter
    {
        #region LoadNewMessages

        Task<object[]> LoadNewMessages(CancellationToken token, int pageSize, IChatMessageItemVM firstSended, IChatMessageItemVM lastSended, DateTime requestTime);
        void OnNewMessagesLoadingFault(Exception ex);
        void OnNewMessagesLoadingCompleted(object[] messages);
        void OnNewMessageRegistered(object message);

        #endregion

        IEnumerable<IChatMessageItemVM> ToChatItems(object message, CancellationToken token);

        DateTime? GetCurrentTime();
    }
}
