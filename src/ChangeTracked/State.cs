namespace ChangeTracked
{
    /// <summary>
    /// Lifecycle of a change-tracked object: Unchanged (the default), then IsChanged, then Saved.
    /// </summary>
    public enum State { Unchanged, IsChanged, Saved }
}
