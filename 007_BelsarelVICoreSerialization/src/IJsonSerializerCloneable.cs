namespace Belsarel.VI.Core.Serialization
{
    /// <summary>
    /// JSON シリアライズを利用してクローンできるクラスを表します（JsonSerializerCloneableExtension.Clone の対象）。
    /// </summary>
    public interface IJsonSerializerCloneable
    {
    }
}
