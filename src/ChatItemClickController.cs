/*
 * Sends a chat item click to that item's own click command and does nothing when the command has
 * no Execute delegate.
 */
namespace SolmeTix.Chat

{
	public class ChatItemClickController : FrameController<IChatPageVM>

	{

		protected override void Bind()

		{

			Frame.Chat.ItemClick = OnMessageClick;

		}



		private void OnMessageClick(IChatMessageItemVM itemVM)

		{

			itemVM.ClickCommand.Execute?.Invoke();

		}



	}

}
