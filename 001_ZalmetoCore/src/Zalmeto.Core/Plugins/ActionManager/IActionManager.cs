/*
 * A contract for holding ActionItem objects: add or remove one, or pop them all as a sequence.
 */
using System.Collections.Generic;

namespace Zalmeto.Core.Plugins.ActionManager
{
    public interface IActionManager
    {
        void AddAction(ActionItem action);
        IEnumerable<ActionItem> PopAllActions();
        void RemoveAction(ActionItem action);
    }
}
