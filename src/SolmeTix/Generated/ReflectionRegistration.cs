/*
 * Keeps chat types and members that are reached only through reflection from being removed by
 * trimming. The DynamicDependency attributes keep the named ChatManagerController and
 * IChatMessageItemVM methods. Each Type.GetType call resolves a type by its assembly-qualified
 * name and passes it to ReflectionTypes.Register.
 */
using System.Runtime.CompilerServices;

using System.Diagnostics.CodeAnalysis;

using SolmeTix.Trimming;



namespace SolmeTix.Generated;



/// <summary>

/// Registers types that are accessed through reflection at runtime for trimming analysis.

/// </summary>

internal static class ReflectionRegistration

{

	/// <summary>
	/// ModuleInitializer makes the runtime call this once when the module loads, so no explicit
	/// call is needed.
	/// </summary>
	[ModuleInitializer]

	[DynamicDependency("GetLoadedMessagesCount", "SolmeTix.Chat.ChatManagerController", "SolmeTix.Chat")]

	[DynamicDependency("GetFirstSendedItemVM", "SolmeTix.Chat.ChatManagerController", "SolmeTix.Chat")]

	[DynamicDependency("GetLastSendedItemVM", "SolmeTix.Chat.ChatManagerController", "SolmeTix.Chat")]

	[DynamicDependency("GetLayoutViewName", "SolmeTix.Chat.IChatMessageItemVM", "SolmeTix.Chat")]

	internal static void Initialize()

	{

		// throwOnError makes a misspelled or missing type fail at startup instead of returning
		// null. The backtick suffix gives the count of generic parameters, which is how `2 and `3
		// tell the two ChatContentController classes apart.
		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatAdapterController`2, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatContentController`2, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatContentController`3, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatEmptyViewController, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatInputViewVisibilityController, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatItemClickController, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.ChatManagerController, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.IChatMessageItemVM, SolmeTix.Chat", throwOnError: true)!);

		ReflectionTypes.Register(System.Type.GetType("SolmeTix.Chat.IChatPageVM, SolmeTix.Chat", throwOnError: true)!);

	}

}
