/*
 * Wraps a bounding box with the state used when comparing it: an enabled flag that starts as true,
 * an integer id, and an optional brightness. Width, Height and Area are read from the wrapped box
 * each time they are accessed, so they follow any later change to that box. Clone builds an
 * independent copy by cloning the box and, when present, the brightness, and copying the flag and
 * id.
 */
namespace Belsarel.VI.Core.Data
{
    public class ComparisonBoundingBox
    {
        private readonly IBoundingBox boundingBox;

        public IBoundingBox BoundingBox
        {
            get
            {
                return boundingBox;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
            }
        }

        private bool isEnabled = true;

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        private int id;

        /// <summary>
        /// Computed on each read as the product of the wrapped box's sides; for example, a 4 by 5
        /// box gives 20.
        /// </summary>
        public int Area
        {
            get
            {
                return BoundingBox.Width * BoundingBox.Height;
            }
        }

        public int Width
        {
            get
            {
                return BoundingBox.Width;
            }
        }

        public int Height
        {
            get
            {
                return BoundingBox.Height;
            }
        }

        public Brightness Brightness
        {
            get
            {
                return brightness;
            }
            set
            {
                brightness = value;
            }
        }

        private Brightness brightness;

        private ComparisonBoundingBox()
        {
        }

        /// <summary>
        /// Only the reference is stored, so later changes to the given box show through this
        /// wrapper; a null box makes Width, Height and Area throw.
        /// </summary>
        public ComparisonBoundingBox(IBoundingBox boundingBox)
        {
            this.boundingBox = boundingBox;
        }

        /// <summary>
        /// Reached only through Clone; the null-conditional leaves a missing brightness as null in
        /// the copy instead of throwing.
        /// </summary>
        private ComparisonBoundingBox(ComparisonBoundingBox other)
        {
            this.boundingBox = other.BoundingBox.Clone();
            Brightness = other.Brightness?.Clone();
            IsEnabled = other.IsEnabled;
            Id = other.Id;
        }

        public ComparisonBoundingBox Clone()
        {
            return new ComparisonBoundingBox(this);
        }
    }
}
