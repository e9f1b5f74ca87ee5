using System;

namespace PelteMex.Core
{
    /// <summary>
    /// One entry of a HistoryStack: a named step that can be restored.
    /// </summary>
    public class HistoryStackItem : IDisposable
    {
        public HistoryStackItem()
        {
        }

        public HistoryStackItem(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public virtual void Restore()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
