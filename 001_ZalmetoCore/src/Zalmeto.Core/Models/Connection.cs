/*
 * Links a Contact with the stage its connection is at.
 */
namespace Zalmeto.Core.Models
{
    public class Connection
    {
        public ConnectionStage Stage { get; set; }
        public Contact Contact { get; set; }

    }
}
