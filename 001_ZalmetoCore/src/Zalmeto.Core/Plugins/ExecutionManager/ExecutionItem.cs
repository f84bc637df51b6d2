/*
 * Wraps an action to run together with a fresh Guid and an ExecutionType tag. The two factory
 * methods differ only in the tag they set.
 */
using System;

namespace Zalmeto.Core.Plugins.ExecutionManager
{
    public class ExecutionItem
    {
        public Guid Id { get; set; }

        public ExecutionType Type { get; set; }

        public Action ActionToExecute { get; set; }

        public static ExecutionItem CreateTradeItem(Action executionAction)
        {
            return new ExecutionItem
            {
                Type = ExecutionType.Trade,
                Id = Guid.NewGuid(),
                ActionToExecute = executionAction
            };
        }

        /// <summary>
        /// This upload factory tags its item as Backup.
        /// </summary>
        public static ExecutionItem CreateUploadItem(Action executionAction)
        {
            return new ExecutionItem
            {
                Type = ExecutionType.Backup,
                Id = Guid.NewGuid(),
                ActionToExecute = executionAction
            };
        }
    }
}
