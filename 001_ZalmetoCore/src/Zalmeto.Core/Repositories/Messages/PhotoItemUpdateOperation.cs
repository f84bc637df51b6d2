namespace Zalmeto.Core.Repositories.Messages
{
    public enum PhotoItemUpdateOperation
    {
        New,
        Update,
        Delete,
        DeleteAll = 3
    }
}
