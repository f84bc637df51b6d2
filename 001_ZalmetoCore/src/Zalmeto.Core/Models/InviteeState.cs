namespace Zalmeto.Core.Models
{
    public enum InviteeState
    {
        Send,
        Invited,
        Pending,
        Accept
    }
}
