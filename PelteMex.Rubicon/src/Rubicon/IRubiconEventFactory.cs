/*
 * Creates typed events whose payload must be a reference type; the events are raised either
 * awaited or synchronously.
 */
using System.Threading.Tasks;

namespace PelteMex.Rubicon.Rubicon
{
    public interface IRubiconEventFactory
    {
        IRubiconEvent<TEvent> Create<TEvent>() where TEvent : class;
    }

    /// <summary>
    /// Because TEvent is contravariant, an IRubiconEvent&lt;object&gt; can be used where an
    /// IRubiconEvent&lt;string&gt; is expected.
    /// </summary>
    public interface IRubiconEvent<in TEvent>
    {
        Task RaiseAsync(TEvent param);

        void RaiseSync(TEvent param);
    }
}
