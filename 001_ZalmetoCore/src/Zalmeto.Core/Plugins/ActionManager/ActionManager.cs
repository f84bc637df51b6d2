/*
 * Keeps an in-memory list of action items and mirrors each add and remove into the local database,
 * while reads go to the database rather than the list.
 */
using System.Collections.Generic;


namespace Zalmeto.Core.Plugins.ActionManager
{
    public class ActionManager:IActionManager
    {
        private readonly LocalDB.ILocalDB _db;
        
        private ICollection<ActionItem> _actions = new List<ActionItem>();

        public ActionManager(LocalDB.ILocalDB db)
        {
            _db = db;
        }

        public void AddAction(ActionItem action)
        {
            // Only the list update is locked; the database call runs after the lock is released.
            lock (_actions)
            {
                _actions.Add(action);
            }
            _db.SaveAction(action);
        }

        public IEnumerable<ActionItem> PopAllActions()
        {
            // Returns the database's saved actions and removes nothing from either store.
            return _db.GetActions();
        }

        public void RemoveAction(ActionItem action)
        {
            lock (_actions)
            {
                _actions.Remove(action);
            }
            _db.DeleteAction(action);
        }
    }
}
