using System;
using System.Collections.Generic;
using System.Drawing;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// Superpixel result. Labels are ushort values, so at most 65536 distinct labels can be
    /// represented.
    /// </summary>
    public interface ISuperPixel : IDisposable
    {
        /// <summary>
        /// 輪郭マスク画像
        /// </summary>
        IImage ContourMaskImage
        {
            get;
        }

        /// <summary>
        /// ラベル画像
        /// </summary>
        IImage LabelsImage
        {
            get;
        }

        /// <summary>
        /// ラベル数
        /// </summary>
        int LabelCount
        {
            get;
        }

        /// <summary>
        /// The key type matches IImage.CreateLabelPointDictionary, so either dictionary can be used
        /// where the other is expected.
        /// </summary>
        Dictionary<ushort, IList<PointUS>> LabelPointDictionary
        {
            get;
        }

        /// <summary>
        /// 輪郭マスク画像の作成（EditorBaseで使用）
        /// </summary>
        /// <param name="color">色</param>
        /// <returns>輪郭マスク画像</returns>
        IImage CreateColorContourMaskImage(Color color);

        /// <summary>
        /// ラベルマスク画像の作成
        /// </summary>
        /// <param name="labels">ラベルリスト</param>
        /// <returns>ラベルマスク画像</returns>
        IImage CreateLabelMaskImage(IList<ushort> labels);
    }
}
