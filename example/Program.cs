/*
 * Runs the example as a console program. It registers the device kind from the first argument,
 * builds a composition from the chat module and the app's two controllers, and binds it to one
 * active page on the UI thread. Each input line then runs as a command on the UI thread until
 * input ends or quit is typed. Any exception is printed and the loop keeps going, and the
 * composition is unbound at the end.
 */
using System;
using System.Linq;
using SolmeTix;
using SolmeTix.Chat;
using SolmeTix.Chat.Example;
using SolmeTix.Device.Core;
using SolmeTix.Trimming;

// The host's part: loads the chat module and the app's controllers, binds them to a chat page and
// runs the typed commands on the UI thread.
const string Commands = "commands: incoming TEXT | new | push TEXT | scroll | reload | cancel | pagesize N | send TEXT | attach NAME BYTES"
    + " | offline | online | retry N | click N | open | close | active | inactive | show | quit";

// Only the argument tablet selects a tablet; anything else, or none, gives a phone.
Service<IDeviceService>.Register(new DeviceService { DeviceType = args.FirstOrDefault() == "tablet" ? DeviceType.Tablet : DeviceType.Phone });
var server = new ChatServer();
var content = new ExampleContentController(server);
var composition = new Composition();
new ChatModule().RegisterServices(composition);
composition.RegisterController(() => new ExampleAdapter(server));
// Returns the instance made above, so the content that Run sends through is the one bound to the
// page.
composition.RegisterController(() => content);
var page = new ExamplePage { Active = true };
UIThread.Invoke(() => composition.Bind(page));
Console.WriteLine($"{ReflectionTypes.Types.Count} types registered for reflection");

// Read only after Bind has run.
var manager = page.GetChatManager();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    // Splits at the first space only, so send hello world sends hello world as one text.
    var words = line.Trim().Split(' ', 2);
    var argument = words.Length > 1 ? words[1] : "";
    // Lets pending loads and sends settle first, waiting here rather than inside the UI action, so
    // the printout shows finished work.
    if (words[0] == "show")
        UIThread.WaitIdle();
    try
    {
        UIThread.Invoke(() => Run(words[0], argument));
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex.Message);
    }
}
UIThread.Invoke(composition.Unbind);

void Run(string command, string argument)
{
    switch (command)
    {
        // Stored on the server only; the page shows it after the new command or on becoming
        // active.
        case "incoming": server.Add(new Message { Text = argument }); break;
        case "new": manager.LoadNewMessages(); break;
        // Stored and shown at once; LoadNewMessages later leaves it out because the page already
        // shows it.
        case "push": manager.RegisterNewMessage(server.Add(new Message { Text = argument })); break;
        // Does nothing while the list has no scrolling frame.
        case "scroll": page.Chat.AsVirtuallyScrollable()?.RequestNextPage(); break;
        case "reload": manager.Reload(); break;
        case "cancel": manager.CancelLoading(); break;
        case "pagesize": manager.PageSize = int.Parse(argument); break;
        case "send": content.SendMessage(new Message { Text = argument }); break;
        case "attach":
            var file = argument.Split(' ');
            // Takes a one-word name and a byte count, as in attach report.docx 1536; a missing
            // count throws and is printed.
            content.SendMessage(new Message { FileName = file[0], Size = long.Parse(file[1]) });
            break;
        // Server calls then fail after their delay, so loads fault and sends show retry.
        case "offline": server.Offline = true; break;
        case "online": server.Offline = false; break;
        // Does nothing when the item has no retry action.
        case "retry": page.Chat.DataSource[int.Parse(argument)].ErrorRetryCommand.Execute?.Invoke(); break;
        case "click": page.Chat.ItemClick(page.Chat.DataSource[int.Parse(argument)]); break;
        case "open": page.IsChatOpened.Value = true; break;
        case "close": page.IsChatOpened.Value = false; break;
        case "active": page.Active = true; break;
        case "inactive": page.Active = false; break;
        case "show": Show(); break;
        case "": break;
        default: Console.WriteLine(Commands); break;
    }
}

// Prints each item with its index, style and text, marked sending, retry or sent in that order of
// precedence, then the page's view states and counts.
void Show()
{
    var items = page.Chat.DataSource;
    for (int i = 0; i < items.Count; i++)
    {
        var item = (ExampleItem)items[i];
        var state = item.LoadingIndicator.IsShown ? " [sending]" : item.ErrorRetryCommand.IsVisible ? " [retry]" : item.SendedIndicator.IsShown ? " [sent]" : "";
        Console.WriteLine($"{i} {page.Chat.GetItemStyleType(item)} {item.Text}{state}");
    }
    Console.WriteLine($"empty view: {(page.EmptyMessage.IsVisible ? "shown" : "hidden")}, input view: {(page.InputViewVisibility.IsVisible ? "shown" : "hidden")}, "
        + $"loaded: {manager.GetLoadedMessagesCount()}, page size: {manager.PageSize}");
}
