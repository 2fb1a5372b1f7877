using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapAdornments
{
    /// <summary>
    /// Draws a compass near a corner of the screen. The needle turns by RotateAngle, and the
    /// optional frame is drawn unturned at the same spot and size.
    /// </summary>
    internal class CompassAdornmentLayer : AdornmentLayer
    {
        #region Fields

        private GeoImage needleImage;
        private GeoImage frameImage;
        private Position position;
        private int sizePercentage;
        private float rotateAngle;

        #endregion

        #region Contructors

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="needleImage">The image which will rotate based on a rotation angle.</param>
        /// <param name="position">The position the adornment will be drawn at.</param>
        /// <param name="sizePercentage">The size percentage of the needle/frame image to the width of the map.</param>
        public CompassAdornmentLayer(GeoImage needleImage, Position position, int sizePercentage)
        {
            // The frame stays null here, so only the needle is drawn.
            this.needleImage = needleImage;
            this.position = position;
            this.sizePercentage = sizePercentage;
        }

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="needleImage">The image which will rotate based on a rotation angle.</param>
        /// <param name="frameImage">The image which will not rotate based on a rotation angle.</param>
        /// <param name="position">The position the adornment will be drawn at.</param>
        /// <param name="sizePercentage">The size percentage of the needle/frame image to the width of the map.</param>
        public CompassAdornmentLayer(GeoImage needleImage, GeoImage frameImage, Position position,
                                     int sizePercentage)
        {
            this.needleImage = needleImage;
            this.frameImage = frameImage;
            this.position = position;
            this.sizePercentage = sizePercentage;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The image which will rotate based on a rotation angle.
        /// </summary>
        public GeoImage NeedleImage
        {
            get { return needleImage; }
            set { needleImage = value; }
        }

        /// <summary>
        /// The image which will not rotate based on a rotation angle.
        /// </summary>
        public GeoImage FrameImage
        {
            get { return frameImage; }
            set { frameImage = value; }
        }

        /// <summary>
        /// Applies only to the needle; the frame is always drawn with rotation 0.
        /// </summary>
        public float RotateAngle
        {
            get { return rotateAngle; }
            set { rotateAngle = value; }
        }

        public Position Position
        {
            get { return position; }
            set { position = value; }
        }

        public int SizePercentage
        {
            get { return sizePercentage; }
            set { sizePercentage = value; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when this instance needs to draw itself.
        /// </summary>
        /// <param name="canvas">The canvas used to draw the instance.</param>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // Pixel margin between the compass and the canvas edges.
            int gap = 10;
            int xPosition = 0;
            int yPosition = 0;
            // The size is taken from the needle image's own pixel size, with integer truncation;
            // 50 percent of a 120x80 needle gives 60x40. The frame is stretched to the same box.
            int width = sizePercentage * needleImage.GetWidth() / 100;
            int height = sizePercentage * needleImage.GetHeight() / 100;
            // The coordinates are the compass centre, which is why half the size is added. For
            // UpperRight on an 800-wide canvas with width 60, x is 800 - 30 - 10 = 760. Any other
            // Position leaves the centre at (0, 0).
            switch (position)
            {
                case Position.UpperLeft:
                    xPosition = gap + width / 2;
                    yPosition = gap + height / 2;
                    break;
                case Position.UpperRight:
                    xPosition = (int) canvas.Width - width / 2 - gap;
                    yPosition = gap + height / 2;
                    break;
                case Position.LowerLeft:
                    xPosition = gap + width / 2;
                    yPosition = (int) canvas.Height - height / 2 - gap;
                    break;
                case Position.LowerRight:
                    xPosition = (int)canvas.Width - width / 2 - gap;
                    yPosition = (int)canvas.Height - height / 2 - gap;
                    break;
            }

            canvas.DrawScreenImage(needleImage, xPosition, yPosition, width, height, DrawingLevel.LevelFour, 0, 0, rotateAngle);
            if (frameImage != null)
                canvas.DrawScreenImage(frameImage, xPosition, yPosition, width, height, DrawingLevel.LevelFour, 0, 0, 0);
        }

        #endregion
    }
}
