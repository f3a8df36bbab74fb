/*
 * Shortcuts that view a chat page view model through As<T> as its adapter, internal manager or
 * public manager.
 */
namespace SolmeTix.Chat

{
	public static class ChatPageVMExtensionMethods

	{

		public static IChatAdapter GetChatAdapter(this IChatPageVM self) => self.As<IChatAdapter>();

		internal static IChatInternalManager GetChatInternalManager(this IChatPageVM self) => self.As<IChatInternalManager>();

		public static IChatManager GetChatManager(this IChatPageVM self) => self.As<IChatManager>();

	}

}
