/*
 * Registers factories for the module's four concrete controllers; the abstract adapter and content
 * controllers are not registered here.
 */
namespace SolmeTix.Chat

{

	public class ChatModule : Module

	{

		public override void RegisterServices(ICompositionBatch batch)

		{

			batch.RegisterController(() => new ChatItemClickController());

			batch.RegisterController(() => new ChatEmptyViewController());

			batch.RegisterController(() => new ChatManagerController());

			batch.RegisterController(() => new ChatInputViewVisibilityController());

		}

	}

}
