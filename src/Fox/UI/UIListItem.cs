namespace Fox.UI
{
    /// <summary>
    /// One row of a UIListPanel, showing DataItem.
    /// </summary>
    public abstract class UIListItem<TData> : FoxBase
    {
        public TData DataItem { get; set; }

        public virtual void RefreshContent(int itemIndex)
        {
        }
    }
}
