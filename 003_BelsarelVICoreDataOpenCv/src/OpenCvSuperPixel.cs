/*
 * Holds the label image and contour mask from a superpixel segmentation and builds new images from
 * them. The point list for each label is built from the label image the first time
 * LabelPointDictionary is read, and CreateLabelMaskImage reuses that cache afterwards. Both image
 * builders follow the same pattern: allocate a new image, fill it, and return it to the caller,
 * who then owns it. If any step fails they log the error, dispose the partly built image and
 * rethrow. Dispose releases both source images and sets the properties to null.
 */
using Belsarel.VI.Core.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = System.Drawing.Color;

namespace Belsarel.VI.Core.Data.OpenCv
{
    /// <summary>
    /// OpenCvImage.CreateSuperPixel の結果（ラベル画像 CV_16UC1 と輪郭マスク画像 CV_8UC1）を保持します。
    /// </summary>
    public class OpenCvSuperPixel : ISuperPixel
    {
        /// <summary>
        /// Set once Dispose has run, so repeated Dispose calls return early and do nothing.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Backing field for LabelPointDictionary; stays null until the property is first read,
        /// then caches the result of CreateLabelPointDictionary.
        /// </summary>
        private Dictionary<ushort, IList<PointUS>> labelPointDictionary;

        public IImage ContourMaskImage { get; private set; }

        public IImage LabelsImage { get; private set; }

        /// <summary>
        /// Passed to CreateLabelPointDictionary when the cache is built; the constructor stores it
        /// without checking it against the label image.
        /// </summary>
        public int LabelCount { get; }

        /// <summary>
        /// 各ラベルの座標（初めて読まれたときに作成します）
        /// </summary>
        public Dictionary<ushort, IList<PointUS>> LabelPointDictionary =>
            this.labelPointDictionary ?? (this.labelPointDictionary = this.LabelsImage.CreateLabelPointDictionary(this.LabelCount));

        public OpenCvSuperPixel(IImage labelsImage, IImage contourMaskImage, int labelCount)
        {
            // Both images are rejected here if null, so the other members can use them without
            // null checks until Dispose clears them.
            this.LabelsImage = labelsImage ?? throw new ArgumentNullException(nameof(labelsImage));
            this.ContourMaskImage = contourMaskImage ?? throw new ArgumentNullException(nameof(contourMaskImage));
            this.LabelCount = labelCount;
        }

        /// <summary>
        /// スーパーピクセルの境界を指定色、それ以外を黒にしたカラー画像を作成します。
        /// </summary>
        public IImage CreateColorContourMaskImage(Color color)
        {
            IImage image = null;
            try
            {
                // Three channels starting at zero, so every pixel that FillMaskImage does not
                // touch stays black.
                image = this.ContourMaskImage.CreateZeroedImage(3);
                image.FillMaskImage(this.ContourMaskImage, color);
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateColorContourMaskImage), ex);
                // The null check covers a failure inside CreateZeroedImage, before image has been
                // assigned.
                image?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// 指定したラベルの画素を 255、それ以外を 0 にしたマスク画像を作成します。
        /// </summary>
        public IImage CreateLabelMaskImage(IList<ushort> labels)
        {
            if (labels == null) throw new ArgumentNullException(nameof(labels));
            IImage image = null;
            try
            {
                // One channel starting at zero; only the points of the requested labels are then
                // set.
                image = this.ContourMaskImage.CreateZeroedImage(1);
                // Distinct makes a repeated label be drawn once, and labels with no dictionary
                // entry are skipped. An empty list therefore returns a mask that is still all
                // zero.
                foreach (var label in labels.Distinct())
                    if (this.LabelPointDictionary.TryGetValue(label, out var points))
                        image.MaskedPointImage(points);
                return image;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(nameof(this.CreateLabelMaskImage), ex);
                image?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Images are released only when disposing is true; in every case the object is then marked
        /// as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposedValue)
                return;
            if (disposing)
            {
                this.LabelsImage?.Dispose();
                this.LabelsImage = null;
                this.ContourMaskImage?.Dispose();
                this.ContourMaskImage = null;
            }
            this.disposedValue = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Stops the runtime from calling a finalizer for an object that has already been
            // cleaned up.
            GC.SuppressFinalize(this);
        }
    }
}
