/*
 * Supplies the app side of a chat page: plain messages, an in-memory server, the page and item
 * view models, and the adapter and content controllers that the chat module calls. Every server
 * call waits a short delay. It then either throws while offline or runs its work on the live list
 * under a lock. The adapter reads pages newest first and picks new messages by time, by origin and
 * by what the page already shows. Sending wraps a draft in OutgoingContent, whose item shows the
 * draft at once while a copy marked as sent by the page is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SolmeTix.Chat.Example
{
    // The app's part: its chat page, items, adapter and content controller, and an in-memory
    // message list that stands in for a chat server.
    public class Message
    {
        public string Text;
        /// <summary>
        /// Null marks a text message; any other value, even an empty name, makes the item a file.
        /// </summary>
        public string FileName;
        public long Size;
        /// <summary>
        /// Overwritten by ChatServer.Add with the time of storing.
        /// </summary>
        public DateTime Time;
        /// <summary>
        /// Set on the copies OutgoingContent.Send stores; LoadNewMessages skips these.
        /// </summary>
        public bool SentByPage;
    }

    public class ChatServer
    {
        /// <summary>
        /// Kept oldest first in add order; it is also the lock every call takes.
        /// </summary>
        private readonly List<Message> _messages = new List<Message>();

        public bool Offline { get; set; }

        /// <summary>
        /// Stamps and stores the given instance itself and returns it, so a caller can register the
        /// very object the server holds.
        /// </summary>
        public Message Add(Message message)
        {
            lock (_messages)
            {
                // Stamped inside the lock, so list order and Time order agree.
                message.Time = DateTime.Now;
                _messages.Add(message);
            }
            return message;
        }

        /// <summary>
        /// Every call takes a short moment, honours the token and fails while offline.
        /// </summary>
        public async Task<T> Call<T>(CancellationToken token, Func<IEnumerable<Message>, T> work)
        {
            // A token cancelled during the delay ends the call as cancelled before the list is
            // touched.
            await Task.Delay(300, token);
            if (Offline)
                throw new IOException("the chat server is offline");
            // Work sees the live list only while the lock is held, so it must materialise its
            // result, as the ToArray calls do; a lazy query would run later, outside the lock.
            lock (_messages)
                return work(_messages);
        }
    }

    /// <summary>
    /// The chat module drives these frames; Chat holds the items with the newest at index zero,
    /// since pages are read newest first and new messages are prepended.
    /// </summary>
    public class ExamplePage : PageVM, IChatPageVM
    {
        public ListFrame<IChatMessageItemVM> Chat { get; } = new ListFrame<IChatMessageItemVM>();
        public CommandFrame EmptyMessage { get; } = new CommandFrame();
        public ValueFrame<bool> IsChatOpened { get; } = new ValueFrame<bool>();
        public CommandFrame InputViewVisibility { get; } = new CommandFrame();
        public IndicatorFrame LoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame NextPageLoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame NewMessagesLoadingIndicator { get; } = new IndicatorFrame();
    }

    public class ExampleItem : IChatMessageItemVM
    {
        private readonly bool _isFile;

        public ExampleItem(Message message)
        {
            Message = message;
            _isFile = message.FileName != null;
            Text = message.Text;
            if (_isFile)
            {
                var extension = message.FileName.GetExtension();
                // For a file the text lists name, extension, type, category and size; for example,
                // report.docx of 1536 bytes reads report.docx (docx, Doc, Document, 2 KB).
                Text = $"{message.FileName} ({extension}, {AttachmentHelper.GetAttachmentType(extension)}, {AttachmentHelper.GetCategory(extension)}, {message.Size.GetSizeReadable()})";
                // Only file items get a click action; a text item keeps Execute null.
                ClickCommand.Execute = () => Console.WriteLine($"opening {message.FileName}");
            }
            // Starts hidden, so Show prints [retry] only after a failed send makes the command
            // visible.
            ErrorRetryCommand.Hide();
        }

        /// <summary>
        /// Kept so LoadNewMessages can tell which messages the page already shows.
        /// </summary>
        public Message Message { get; }
        public string Text { get; }
        public IndicatorFrame LoadingIndicator { get; } = new IndicatorFrame();
        public IndicatorFrame SendedIndicator { get; } = new IndicatorFrame();
        public CommandFrame ErrorRetryCommand { get; } = new CommandFrame();
        public CommandFrame ClickCommand { get; } = new CommandFrame();

        public string GetLayoutViewName() => _isFile ? "FileMessage" : "TextMessage";
    }

    public class ExampleAdapter : ChatAdapterController<ExamplePage, Message>
    {
        private readonly ChatServer _server;

        public ExampleAdapter(ChatServer server)
        {
            _server = server;
            ShouldStartLoadingOnBind = true;
            AfterLoadingOnActiveEnabled = true;
        }

        /// <summary>
        /// Reverse here is the LINQ one on the sequence, so the stored list stays oldest first.
        /// With five messages a to e, skip 0 count 3 gives e, d, c, and skip 3 gives b, a. The
        /// other arguments are not used.
        /// </summary>
        protected override Task<Message[]> LoadMessages(CancellationToken token, int skip, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime? lastNewMessagesCheckTime)
            => _server.Call(token, messages => messages.Reverse().Skip(skip).Take(count).ToArray());

        // The check time is when the last check started, and a registered message leaves it, so
        // messages the page already shows are left out here.
        protected override Task<Message[]> LoadNewMessages(CancellationToken token, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime lastNewMessagesCheckTime)
        {
            // A snapshot taken when the check starts; items added during the delay are not in it.
            // Message does not override equality, so the set matches by reference, and an item
            // made from a draft never matches the stored copy, which SentByPage leaves out
            // instead. An item that is not an ExampleItem makes the cast throw.
            var shown = Frame.Chat.DataSource.Select(item => ((ExampleItem)item).Message).ToHashSet();
            // Reversed so the result is newest first like the list. A message stored by the
            // incoming command after the last check is picked; one stored by push is left out
            // because the page shows it.
            return _server.Call(token, messages => messages.Where(m => m.Time > lastNewMessagesCheckTime && !m.SentByPage && !shown.Contains(m)).Reverse().ToArray());
        }

        protected override IEnumerable<IChatMessageItemVM> ToChatItems(Message message, CancellationToken token) => new[] { new ExampleItem(message) };
    }

    public class ExampleContentController : ChatContentController<ExamplePage, Message>
    {
        private readonly ChatServer _server;

        public ExampleContentController(ChatServer server) => _server = server;

        /// <summary>
        /// A new OutgoingContent wraps each draft.
        /// </summary>
        public void SendMessage(Message draft) => Send(new OutgoingContent(_server, draft));
    }

    public class OutgoingContent : ISendingContent<ExamplePage, Message>
    {
        private readonly ChatServer _server;
        private readonly Message _draft;

        public OutgoingContent(ChatServer server, Message draft)
        {
            _server = server;
            _draft = draft;
        }

        /// <summary>
        /// Text, file name and size make up the content's identity, so sending equal text again
        /// counts as the same content; time and origin play no part.
        /// </summary>
        public int GetContentHashCode() => HashCode.Combine(_draft.Text, _draft.FileName, _draft.Size);

        public IEnumerable<IChatMessageItemVM> CreateItemVMs(CancellationToken token, ExamplePage frame) => new[] { new ExampleItem(_draft) };

        /// <summary>
        /// Stores a fresh copy marked SentByPage and leaves the draft as it is. Add takes the lock
        /// this call already holds, which a C# lock allows on the same thread. Offline or cancelled
        /// calls fail before anything is stored.
        /// </summary>
        public Task<Message> Send(CancellationToken token, ExamplePage frame)
            => _server.Call(token, _ => _server.Add(new Message { Text = _draft.Text, FileName = _draft.FileName, Size = _draft.Size, SentByPage = true }));

        // The items already show the draft, which the sent message repeats.
        public void UpdateSendedVMs(Message message, IEnumerable<IChatMessageItemVM> items, ExamplePage frame)
        {
        }
    }
}
