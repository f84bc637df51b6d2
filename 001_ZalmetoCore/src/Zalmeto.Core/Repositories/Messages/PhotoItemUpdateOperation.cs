/*
 * Photo item update operations; INSERT, RENEWED and NoLongerExists equal New, Update and Delete,
 * and UPATE_ALL and Clear both equal DeleteAll (3).
 */
namespace Zalmeto.Core.Repositories.Messages
{
    public enum PhotoItemUpdateOperation
    {
        New,
        Update,
        Delete,
        DeleteAll = 3,
        INSERT = New,
        RENEWED = Update,
        NoLongerExists = Delete,
        UPATE_ALL = DeleteAll,
        Clear = DeleteAll
    }
}
