/*
 * Import progress states; Start equals Started (0), so both names are one value.
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum ImportState
    {
        Started,
        Finished,
        AccessTokenRetrieved,
        Start = Started
    }
}
