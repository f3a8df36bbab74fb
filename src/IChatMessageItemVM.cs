namespace SolmeTix.Chat
{
    public interface IChatMessageItemVM
    {
        /// <summary>
        /// Names the layout view the item is shown with; the list takes it as the item's style.
        /// </summary>
        string GetLayoutViewName();

        IndicatorFrame LoadingIndicator { get; }
        IndicatorFrame SendedIndicator { get; }
        CommandFrame ErrorRetryCommand { get; }
        CommandFrame ClickCommand { get; }
    }
}
