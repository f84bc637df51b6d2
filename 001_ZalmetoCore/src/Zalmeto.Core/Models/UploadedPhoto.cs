/*
 * Empty class with no members; only its type can be used.
 */
namespace Zalmeto.Core.Models
{
    public class UploadedPhoto
    {
    }
}
