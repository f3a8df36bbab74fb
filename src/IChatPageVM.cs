using System.Collections.Concurrent;
using SolmeTix;

namespace SolmeTix.Chat
{
    public interface IChatPageVM : IPageVM
    {
        /// <summary>
        /// List the chat manager pages into and inserts new messages into.
        /// </summary>
        ListFrame<IChatMessageItemVM> Chat { get; }
    }
}
