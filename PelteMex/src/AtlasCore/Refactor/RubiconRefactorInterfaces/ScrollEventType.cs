namespace AtlasCore.Refactor.RubiconRefactorInterfaces
{
    /// <summary>
    /// What moved a scroll bar.
    /// </summary>
    public enum ScrollEventType
    {
        SmallDecrement,
        SmallIncrement,
        LargeDecrement,
        LargeIncrement,
        ThumbPosition,
        ThumbTrack,
        First,
        Last,
        EndScroll,
    }
}
