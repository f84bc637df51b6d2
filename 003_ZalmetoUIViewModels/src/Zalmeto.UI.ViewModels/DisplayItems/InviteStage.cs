/*
 * Names the two invite stages, Import and Invite.
 */
namespace Zalmeto.UI.ViewModels.DisplayItems
{
    public enum InviteStage { Import,Invite}
}
