namespace evranex.com.magic.enums
{
    /// <summary>
    /// This class is being used as constant to be passed to the Update method of Shelf.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// An item is being added in the Shelf.
        /// </summary>
        INSERT = 1,

        /// <summary>
        /// An item is being edited in the Shelf.
        /// </summary>
        UPDATE = 2,

        /// <summary>
        /// An item is being deleted in the Shelf.
        /// </summary>
        DELETE = 3
    }
}
