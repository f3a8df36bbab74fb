/*
 * Declares the public controls of the chat manager and internal access to messages still being
 * sent; ContentHolder carries one outgoing content with its shown items and sending state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using SolmeTix.SystemExtensions;

namespace SolmeTix.Chat
{
    public interface IChatManager
    {
        void CancelLoading();
        int PageSize { get; set; }
        int GetLoadedMessagesCount();

        void LoadNextPage();
        void LoadNewMessages();

        void Reload();
        void RegisterNewMessage(object message);
    }

    internal interface IChatInternalManager
    {
        ConcurrentDictionary<int, ContentHolder> SendingMessages { get; }
    }

    internal class ContentHolder
    {
        public readonly ISendingContent Content;
        public IEnumerable<IChatMessageItemVM> ItemVMs;
        public bool Sended;
        public Action SendDelegate;
        public bool SendingInProcess;
        public CancellationTokenSource CancellationTokenSource;

        public ContentHolder(ISendingContent content)
        {
            Content = content;
        }

        /// <summary>
        /// Equality is by content; null and objects of another type are unequal.
        /// </summary>
        public override bool Equals(object obj) => obj is ContentHolder holder && holder.Content.Equals(Content);

        /// <summary>
        /// Hashing uses GetContentHashCode while Equals uses Content.Equals, so the two must agree
        /// for holders to work as keys in hashed collections.
        /// </summary>
        public override int GetHashCode() => Content.GetContentHashCode();
    }
}
