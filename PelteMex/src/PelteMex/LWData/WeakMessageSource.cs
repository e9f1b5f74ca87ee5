/*
 * Broadcasts messages to handlers held only through weak references, so subscribing does not keep
 * a handler alive. Publish calls each live handler and drops entries whose target has been
 * collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.LWData
{
  /// <summary>
  /// Eventual replacement for System.Delegate trickery.
  /// </summary>
  public class WeakMessageSource<TMessage>
  {
    /// <summary>
    /// There is no duplicate check: subscribing twice stores two entries, and the handler then runs
    /// twice per Publish.
    /// </summary>
    public void Subscribe(IWeakMessageHandler<TMessage> handler)
    {
      _listeners.Add(new WeakReference<IWeakMessageHandler<TMessage>>(handler));
    }

    public void Unsubscribe(IWeakMessageHandler<TMessage> handler)
    {
      // Matches by reference and removes only the first matching entry, so one call undoes one
      // Subscribe.
      var match = _listeners.FirstOrDefault(
        l =>
        {
          IWeakMessageHandler<TMessage> target;
          return l.TryGetTarget(out target) && target == handler;
        });

      if (match != null)
        _listeners.Remove(match);
    }

    public void Publish(TMessage message)
    {
      var obsolete = new List<WeakReference<IWeakMessageHandler<TMessage>>>();
      foreach (var l in _listeners.ToList())
      {
        IWeakMessageHandler<TMessage> listener;
        if (l.TryGetTarget(out listener))
        {
          // A snapshot is enumerated, so a handler may subscribe or unsubscribe during Handle
          // without disturbing the loop.
          listener.Handle(message);
          continue;
        }

        // This entry's target was collected. It is removed after the loop.
        obsolete.Add(l);
      }

      foreach (var o in obsolete) 
        _listeners.Remove(o);
    }
    
    private readonly List<WeakReference<IWeakMessageHandler<TMessage>>> _listeners =
      new List<WeakReference<IWeakMessageHandler<TMessage>>>();
  }
}
