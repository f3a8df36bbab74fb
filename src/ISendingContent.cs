using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeTix.Chat
{
    public interface ISendingContent
    {
        /// <summary>
        /// Equal content gives an equal hash, so it is not sent twice while pending.
        /// </summary>
        int GetContentHashCode();
    }

    public interface ISendingContent<VM, MESSAGE> : ISendingContent
    {
        IEnumerable<IChatMessageItemVM> CreateItemVMs(CancellationToken token, VM frame);
        Task<MESSAGE> Send(CancellationToken token, VM frame);
        void UpdateSendedVMs(MESSAGE message, IEnumerable<IChatMessageItemVM> items, VM frame);
    }
}
