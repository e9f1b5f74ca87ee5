using System.Collections.Generic;
using PelteMex.AseActionCommon;

namespace PelteMex.AseActions
{
    /// <summary>
    /// Holds the actions an IActionStore lists, each as an AseAction owned by this manager.
    /// </summary>
    public class AseActionManager
    {
        private readonly List<AseAction> _actions = new List<AseAction>();

        public IList<AseAction> Actions { get { return _actions; } }

        /// <summary>
        /// Replaces the held actions with those the store lists for this kind of user.
        /// </summary>
        public void Load(IActionStore store, bool isPowerUser)
        {
            _actions.Clear();
            if (store == null)
                return;

            store.EnumActions((name, description, prototype, uid, categories, flags, dataTag) =>
                _actions.Add(new AseAction(this, name, description, prototype, uid, categories, flags, dataTag)), isPowerUser);
        }
    }
}
