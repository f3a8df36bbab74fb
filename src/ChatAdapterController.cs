/*
 * Turns a frame controller into the chat's IChatAdapter. Each explicit interface member casts the
 * untyped object arguments to MESSAGE and forwards them to a typed protected member. Bind sets the
 * chat's item style lookup and registers this controller on the frame as its adapter. Subclasses
 * must supply page loading, new-message loading and message-to-item conversion. The other hooks
 * either do nothing or log the fault, and settings come from protected virtual properties that the
 * interface reads.
 */
using System;

using System.Threading;

using System.Threading.Tasks;

using System.Collections.Generic;

using System.Runtime.CompilerServices;



namespace SolmeTix.Chat

{

	[RunsBeforeAll]

	public abstract class ChatAdapterController<VM, MESSAGE> : FrameController<VM>, IChatAdapter

		where VM : IChatPageVM

		where MESSAGE : class

	{

		/// <summary>
		/// Number of messages asked for in the first page; the default is 20.
		/// </summary>
		protected virtual int InitialPageSize { get; set; } = 20;

		int IChatAdapter.InitialPageSize => InitialPageSize;



		protected virtual bool AfterLoadingOnActiveEnabled { get; set; }

		bool IChatAdapter.AfterLoadingOnActiveEnabled => AfterLoadingOnActiveEnabled;



		protected virtual bool ShouldStartLoadingOnBind { get; set; }

		bool IChatAdapter.ShouldStartLoadingOnBind => ShouldStartLoadingOnBind;



		protected virtual bool ShouldEnableVirtualScrollingOnStart { get; set; } = true;

		bool IChatAdapter.ShouldEnableVirtualScrollingOnStart => ShouldEnableVirtualScrollingOnStart;



		protected virtual bool InputViewHidingOnNotActiveOrClosedEnabled { get; set; } = true;

		bool IChatAdapter.InputViewHidingOnNotActiveOrClosedEnabled => InputViewHidingOnNotActiveOrClosedEnabled;



		/// <summary>
		/// Binding is refused once the frame already exposes an IChatAdapter, so one frame gets at
		/// most one adapter from these controllers.
		/// </summary>
		protected override bool CanBind => !Frame.Is<IChatAdapter>();



		protected override void Bind()

		{

			// Each item's style type is the layout view name that the item view model reports.
			Frame.Chat.GetItemStyleType = (vm) => vm.GetLayoutViewName();

			// Exposes this controller on the frame as its IChatAdapter, which is the interface
			// CanBind tests for.
			Frame.ExtendBy<IChatAdapter>(this);

		}

		/// <summary>
		/// The typed MESSAGE[] result comes back as object[] through array covariance, which is
		/// allowed because MESSAGE is constrained to a reference type.
		/// </summary>
		async Task<object[]> IChatAdapter.LoadMessages(CancellationToken token, int skip, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime? lastNewMessagesCheckTime)

		{

			return await LoadMessages(token, skip, count, currentFirstItem, currentLastItem, lastNewMessagesCheckTime);

		}

		async Task<object[]> IChatAdapter.LoadNewMessages(CancellationToken token, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime lastNewMessagesCheckTime)

		{

			return await LoadNewMessages(token, count, currentFirstItem, currentLastItem, lastNewMessagesCheckTime);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.OnNextPageLoadingCompleted(object[] messages)

		{

			// The cast checks the array's runtime type: it succeeds for an array created as
			// MESSAGE[] and throws InvalidCastException otherwise, while null passes through.
			OnNextPageLoadingCompleted((MESSAGE[])messages);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void OnNextPageLoadingCompleted(MESSAGE[] messages) { }



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.OnNewMessagesLoadingCompleted(object[] messages)

		{

			OnNewMessagesLoadingCompleted((MESSAGE[])messages);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void OnNewMessagesLoadingCompleted(MESSAGE[] messages) { }



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.OnNewMessageRegistered(object message)

		{

			// A message that is not a MESSAGE throws InvalidCastException here, and null is passed
			// on unchanged.
			OnNewMessageRegistered((MESSAGE)message);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void OnNewMessageRegistered(MESSAGE message) { }

		

		IEnumerable<IChatMessageItemVM> IChatAdapter.ToChatItems(object message, CancellationToken token)

		{

			return ToChatItems((MESSAGE)message, token);

		}



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.AfterSendCompleted(object message)

		{

			AfterSendCompleted((MESSAGE)message);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void AfterSendCompleted(MESSAGE message) { }



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.BeforeSendCompleted(object message)

		{

			BeforeSendCompleted((MESSAGE)message);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void BeforeSendCompleted(MESSAGE message) { }



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.OnSendFault(Exception ex)

		{

			OnSendFault(ex);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void OnSendFault(Exception ex) { }



		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		void IChatAdapter.OnNewMessagesLoadingFault(Exception ex)

		{

			OnNewMessagesLoadingFault(ex);

		}

		/// <summary>
		/// By default the whole exception text, including its stack trace, is logged and nothing is
		/// rethrown.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]

		protected virtual void OnNewMessagesLoadingFault(Exception ex) => Log.Message(ex.ToString());



		void IChatAdapter.OnNextPageLoadingFault(Exception ex)

		{

			OnNextPageLoadingFault(ex);

		}

		protected virtual void OnNextPageLoadingFault(Exception ex) => Log.Message(ex.ToString());



		DateTime? IChatAdapter.GetCurrentTime() => GetCurrentTime();

		/// <summary>
		/// The default is local time; the nullable return type lets an override report no time.
		/// </summary>
		protected virtual DateTime? GetCurrentTime() => DateTime.Now;



		/// <summary>
		/// Loads one older page, skipping skip messages and taking up to count, with the current
		/// first and last items as reference points.
		/// </summary>
		protected abstract Task<MESSAGE[]> LoadMessages(CancellationToken token, int skip, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime? lastNewMessagesCheckTime);

		/// <summary>
		/// Unlike page loading, this always receives the time of the previous new-message check.
		/// </summary>
		protected abstract Task<MESSAGE[]> LoadNewMessages(CancellationToken token, int count, IChatMessageItemVM currentFirstItem, IChatMessageItemVM currentLastItem, DateTime lastNewMessagesCheckTime);

		/// <summary>
		/// One message may produce several chat item view models.
		/// </summary>
		protected abstract IEnumerable<IChatMessageItemVM> ToChatItems(MESSAGE message, CancellationToken token);

	}

}
