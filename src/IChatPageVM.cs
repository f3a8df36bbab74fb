/*
 * Describes the chat page view model: the message list, frames for the empty message, chat-opened
 * state and input visibility, and three loading indicators.
 */
using System.Collections.Concurrent;
using SolmeTix;

namespace SolmeTix.Chat
{
    public interface IChatPageVM : IPageVM
    {
        ListFrame<IChatMessageItemVM> Chat { get; }

        CommandFrame EmptyMessage { get; }
        ValueFrame<bool> IsChatOpened { get; }
        CommandFrame InputViewVisibility { get; }
        IndicatorFrame LoadingIndicator { get; }
        IndicatorFrame NextPageLoadingIndicator { get; }
        IndicatorFrame NewMessagesLoadingIndicator { get; }
    }
}
