/*
 * Sends user content with optimistic display: its item view models go at the start of the chat at
 * once, and the send then runs on a background task. Loading, sent and retry states on those items
 * are updated on the UI. Pending sends are kept in the internal manager's SendingMessages, keyed
 * by content hash, so sending equal content again re-runs the stored delegate instead of adding
 * items twice.
 */
using System;

using System.Collections.Concurrent;

using System.Collections.Generic;



using System.Linq;


using System.Threading;

using System.Threading.Tasks;



namespace SolmeTix.Chat

{
	/// <summary>
	/// Fixes the view type to object for content controllers that need none.
	/// </summary>
	public abstract class ChatContentController<VM, MESSAGE> : ChatContentController<object, VM, MESSAGE>

		where VM : class, IChatPageVM

	{

	}



	public abstract class ChatContentController<VIEW, VM, MESSAGE> : PartBindingController<VIEW, VM, IChatAdapter>

		where VIEW : class

		where VM : class, IChatPageVM

	{

		private IChatInternalManager InternalManager => Frame.GetChatInternalManager();

		protected IChatManager Manager => Frame.GetChatManager();



		CancellationTokenSource _messagesResendingToken;



		public ChatContentController()

		{

			RecreateToken();

			_messagesResendingToken = new CancellationTokenSource();

		}

		protected void Send(ISendingContent<VM, MESSAGE> content)

		{

			int hash = content.GetContentHashCode();

			var holder = new ContentHolder(content);

			// TryAdd fails when equal content is already pending, and control then moves to the
			// resend path below.
			if (InternalManager.SendingMessages.TryAdd(hash, holder))

			{

				var chatItemVMs = holder.ItemVMs = content.CreateItemVMs(_messagesResendingToken.Token, Frame).ToArray();

				if (chatItemVMs.IsNullOrEmpty()) throw new Exception($"{nameof(content.CreateItemVMs)} in {content} can not return null or empty collection");



				// Inserting the reversed items at index 0 keeps their order: for A, B, C, the code
				// inserts C, then B, then A, leaving A, B, C first.
				foreach (var item in chatItemVMs.Reverse())

				{

					Frame.Chat.DataSource.Insert(0, item);

				}



				Action sendDelegate = () =>

				{

					// Stops a retry click from starting a second send while one is still running.
					if (holder.SendingInProcess) return;



					holder.SendingInProcess = true;



					foreach (var item in chatItemVMs)

					{

						item.LoadingIndicator.ShowIndicator();

						item.SendedIndicator.HideIndicator();

						item.ErrorRetryCommand.Hide();

					}



					// Each attempt gets a new token source, so a cancelled earlier attempt cannot
					// cancel this one.
					holder.CancellationTokenSource = holder.CancellationTokenSource.Recreate();

					_ = Task.Run(() => content.Send(holder.CancellationTokenSource.Token, Frame)

					.OnFaultOnUI((ex) =>

					{

						Part.OnSendFault(ex);

						foreach (var item in chatItemVMs)

						{

							item.ErrorRetryCommand.ShowAndEnable();

						}

					})

					.OnCompletedOnUI((message) =>

					{

						holder.Sended = true;



						Part.BeforeSendCompleted(message);

						content.UpdateSendedVMs(message, chatItemVMs, Frame);

						holder.SendDelegate = null;



						// Removing the entry lets equal content be sent again as a new message.
						InternalManager.SendingMessages.TryRemove(hash, out _);



						foreach (var item in chatItemVMs.Reverse())

						{

							item.SendedIndicator.ShowIndicator();

							Frame.Chat.DataSource.MoveToStart(item);

							// Clears the retry action once the send has succeeded.
							item.ErrorRetryCommand.Execute = null;

						}



						Part.AfterSendCompleted(message);

					})

					.OnContinueOnUI(() =>

					{

						foreach (var item in chatItemVMs)

						{

							item.LoadingIndicator.HideIndicator();

						}



						holder.SendingInProcess = false;

					}));

				};

				foreach (var item in chatItemVMs)

				{

					item.ErrorRetryCommand.Execute = sendDelegate;

				}



				holder.SendDelegate = sendDelegate;

				sendDelegate();

				return;

			}



			if (InternalManager.SendingMessages.TryGetValue(hash, out var contentHolder))

			{

				// Content already sent is ignored; otherwise the stored delegate retries, and
				// after completion that delegate is null.
				if (contentHolder.Sended) return;



				contentHolder.SendDelegate?.Invoke();

			}

		}

		protected override void Unbind()

		{

			// Cancels the token that was handed to CreateItemVMs before the base unbind runs.
			_messagesResendingToken.Cancel();

			base.Unbind();

		}

	}

}
