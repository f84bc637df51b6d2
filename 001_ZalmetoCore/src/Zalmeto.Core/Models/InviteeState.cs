/*
 * Invitee states: Invited aliases Send (0), then Pending is 1 and Accept 2.
 */
namespace Zalmeto.Core.Models
{
    public enum InviteeState
    {
        Send,
        Invited = Send,
        Pending,
        Accept
    }
}
