/*
 * Exposes line width, line colour, background, resize and alignment settings for reading the
 * signature image. Width and colour are stored in State, so image processors created later pick
 * them up, and changing either also updates and redraws the current processor. The other three
 * settings are kept on this object and only raise the image-changed event.
 */
namespace Sig.Driver
{
    using System.Drawing;
    using DeviceAPI;

    internal class ReadSignatureImageOptions : IReadSignatureImageOptions
    {
        private ResizeOptions resizeOptions;

        private Alignments alignments;

        private Color backgroundColor = Color.White;

        private ImageProcessor ImageProcessor => State.ImageProcessor;

        #region guts

        public double LineWidth
        {
            get => State.RadialFactor;
            set
            {
                // Changes under 0.001 count as no change, so no redraw happens.
                if (System.Math.Abs(LineWidth - value) < 0.001)
                {
                    return;
                }

                State.RadialFactor = value;
                // Without a processor, the value is only stored in State.
                if (ImageProcessor != null)
                {
                    ImageProcessor.RadialFactor = value;
                    ImageProcessor.Redraw();
                }
            }
        }

        public Color LineColor
        {
            get => State.LineColor;
            set
            {
                if (LineColor == value)
                {
                    return;
                }

                State.LineColor = value;
                if (ImageProcessor == null)
                {
                    return;
                }

                ImageProcessor.LineColor = value;
                ImageProcessor.Redraw();
            }
        }

        public Color BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (backgroundColor == value)
                {
                    return;
                }

                backgroundColor = value;
                // These settings don't alter the drawn pixels, so listeners are notified without a
                // redraw.
                ImageProcessor?.RaiseSignImgChanged();
            }
        }

        public ResizeOptions ResizeOptions
        {
            get => resizeOptions;
            set
            {
                if (resizeOptions == value)
                {
                    return;
                }

                resizeOptions = value;
                ImageProcessor?.RaiseSignImgChanged();
            }
        }

        public Alignments Alignment
        {
            get => alignments;
            set
            {
                if (alignments == value)
                {
                    return;
                }

                alignments = value;
                ImageProcessor?.RaiseSignImgChanged();
            }
        }

        #endregion
    }
}
