/*
 * Contact kinds; FaceBook is an alias equal to Facebook, which is 2.
 */
namespace Zalmeto.Core.Models
{
    public enum ContactType
    {
        Invitee,
        Email,
        Facebook,
        FaceBook = Facebook,
        Friend
    }
}
