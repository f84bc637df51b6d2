/*
 * Declares no named members, so its default value 0 has no name.
 */
namespace Zalmeto.Core.Models
{
    public enum ConnectionStage
    {
    }
}
