/*
 * Declares an identifier and display name for one kind of image.
 */
namespace Belsarel.VI.Core.Imaging
{
    public interface IImageType
    {
        string Id { get; }
        string Name { get; }
    }
}
