/*
 * Shows the frame's empty message as the chat's view when its source has no items.
 */
namespace SolmeTix.Chat

{
	public class ChatEmptyViewController : FrameController<IChatPageVM>

	{

		protected override void Bind()

		{

			Frame.Chat.AttachEmptySourceFrame(Frame.EmptyMessage);

		}

	}

}
