/*
 * Keeps perf event handlers in a list and hands each sent event's XML to them in the order they
 * were added.
 */
using System.Collections.Generic;

using PelteMex.AppManager;

namespace PelteMex.Rubicon.AppManager
{
    public class PerfEventMngr : IPerfEventMngr
    {
        private List<IPerfEventHandler> _handlers;

        public PerfEventMngr()
        {
            _handlers = new List<IPerfEventHandler>();
        }

        #region IPerfEventMngr Members

        public void AddHandler(IPerfEventHandler handler)
        {
            // Duplicates are kept, so a handler added twice gets each event twice; Remove drops
            // only its first occurrence.
            _handlers.Add(handler);
        }

        public void RemoveHandler(IPerfEventHandler handler)
        {
            _handlers.Remove(handler);
        }

        public void SendEvent(string eventXml)
        {
            // Changing the handler list from inside a handler makes the List enumeration throw,
            // and a throwing handler stops the ones after it.
            foreach (IPerfEventHandler handler in _handlers)
            {
                handler.HandleEvent(eventXml);
            }
        }

        #endregion
    }
}
