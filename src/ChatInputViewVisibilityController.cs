/*
 * Shows or hides the chat input view at bind time and whenever the chat's opened state or the
 * frame's Active property changes. A tag marks this controller's show and hide requests.
 */
using SolmeTix.Device.Core;



namespace SolmeTix.Chat

{

	public class ChatInputViewVisibilityController : PartController<IChatPageVM, IChatAdapter>

	{

		private IDeviceService DeviceService => Service<IDeviceService>.GetInstance();

		const string OpenedAndActiveTag = nameof(OpenedAndActiveTag);



		/// <summary>
		/// Binds only when the adapter turns this hiding on.
		/// </summary>
		protected override bool CanBind => Part.InputViewHidingOnNotActiveOrClosedEnabled;



		protected override void Bind()

		{

			SubscribeOnValueChanged(Frame.IsChatOpened, UpdateInputView);

			SubscribeOnPropertyChanged(Frame, nameof(Frame.Active), UpdateInputView);

			UpdateInputView();

		}

		private void UpdateInputView()

		{

			// Phones need the chat to be both opened and active; other devices only need it
			// opened.
			if (DeviceService.DeviceType == DeviceType.Phone)

			{

				if (Frame.IsChatOpened.Value && Frame.Active)

					Frame.InputViewVisibility.ShowAndEnable(tag: OpenedAndActiveTag);

				else

					Frame.InputViewVisibility.Hide(tag: OpenedAndActiveTag);



				return;

			}



			if (Frame.IsChatOpened.Value)

				Frame.InputViewVisibility.ShowAndEnable(tag: OpenedAndActiveTag);

			else

				Frame.InputViewVisibility.Hide(tag: OpenedAndActiveTag);



		}



	}

}
