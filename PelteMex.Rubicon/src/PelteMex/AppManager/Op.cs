namespace PelteMex.AppManager
{
    /// <summary>
    /// What an edit operation did: Done when it changed the page, Not_Done when there was nothing
    /// to change.
    /// </summary>
    public enum OpResult
    {
        Not_Done,
        Done,
    }

    /// <summary>
    /// One edit operation of design mode on its owner's selection; its name labels the undo point
    /// it leaves when done.
    /// </summary>
    public abstract class Op
    {
        protected DesignMode _owner;

        protected Op(DesignMode owner)
        {
            _owner = owner;
        }

        public abstract string Name { get; }

        public abstract OpResult Execute();
    }
}
