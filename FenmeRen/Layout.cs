/*
 * Describes how a label is divided into a grid of sub-labels and where each one sits. HorAcross
 * and VerAcross set the grid size. AcrossType sets whether cells are numbered along rows or down
 * columns. The indexer turns a cell number into a pixel offset using the owning Setup's pixel
 * width, height and gaps. Number tells callers how many cells to fill.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Drawing;

namespace FenmeRen
{
    /// <summary>
    /// Layout.
    /// </summary>
    [Serializable]
    public class Layout
    {
        /// <summary>
        /// Not public, so XML serialization does not write it; the indexer reads its pixel sizes
        /// and gaps rather than this class's HorGap and VerGap.
        /// </summary>
        internal Setup owner;

        /// <summary>
        /// Shape.
        /// </summary>
        [Description("Gets or sets the shape for sub-label")]
        [XmlAttribute]
        public int Shape { get; set; }

        /// <summary>
        /// AcrossType.
        /// </summary>
        [XmlAttribute]
        [Description("Gets or sets the AcrossType for sub-label")]
        public AcrossType AcrossType { get; set; }

        /// <summary>
        /// PageDirection.
        /// </summary>
        [XmlAttribute]
        [Description("Gets or sets the PageDirection for the label")]
        public PageDirection PageDirection { get; set; }

        /// <summary>
        /// HorAcross.
        /// </summary>
        [XmlAttribute]
        [Description("Gets or sets the no. of sub-label in a row")]
        public int HorAcross { get; set; }

        /// <summary>
        /// VerAcross.
        /// </summary>
        [XmlAttribute]
        [Description("Gets or sets the no. of sub-label in a col")]
        public int VerAcross { get; set; }

        /// <summary>
        /// HorGap.
        /// </summary>
        [Description("Gets or sets the the HorGap for sub-label")]
        [XmlAttribute]
        public int HorGap { get; set; }

        /// <summary>
        /// VerGap.
        /// </summary>
        [Description("Gets or sets the VerGap for sub-label")]
        [XmlAttribute]
        public int VerGap { get; set; }

        public int Number
        {
            get
            {
                // Copied, and any value not listed, counts as one cell; both fill orders use the
                // whole grid.
                switch (this.AcrossType)
                {
                    case FenmeRen.AcrossType.Copied:
                        return 1;
                    case FenmeRen.AcrossType.LeftToRight:
                        return this.HorAcross * this.VerAcross;
                    case FenmeRen.AcrossType.TopToButtom:
                        return this.HorAcross * this.VerAcross;
                }
                return 1;
            }
        }

        /// <summary>
        /// Offset of cell number from the label origin. An out-of-range number, or a grid with zero
        /// cells, returns (0,0) before any division happens.
        /// </summary>
        public PointF this[int number]
        {
            get
            {
                // The portrait branch and the other branch compute the same result.
                if (this.PageDirection == PageDirection.Portrait)
                    if (number >= 0 && number < HorAcross * VerAcross)
                    {
                        if (number == 0)
                            return new PointF(0, 0);
                        else
                        {
                            int x, y;
                            // LeftToRight fills rows first; any other AcrossType fills columns
                            // first.
                            if (this.AcrossType == FenmeRen.AcrossType.LeftToRight)
                            {
                                x = number % HorAcross;
                                y = number / HorAcross;
                            }
                            else
                            {
                                y = number % VerAcross;
                                x = number / VerAcross;
                            }
                            // Cell size is the label size minus the gaps between cells, divided by
                            // the cell count, in integer pixels. Example: width 800, gap 20 and
                            // HorAcross 3 give (800 - 40) / 3 = 253.
                            int sWidth = (owner._WidthInPixel - owner._HorGapInPixel * (HorAcross - 1)) / HorAcross;
                            int sHeight = (owner._HeightInPixel - owner._VerGapInPixel * (VerAcross - 1)) / VerAcross;

                            // Continuing the example: height 600, gap 10 and VerAcross 2 give a
                            // cell height of 295. Cell 4 with LeftToRight is column 1, row 1, at
                            // (1 * (253 + 20), 1 * (295 + 10)) = (273, 305).
                            return new PointF(x * (sWidth + owner._HorGapInPixel), y * (sHeight + owner._VerGapInPixel));
                        }
                    }
                    else
                        return new PointF(0, 0);
                else if (number >= 0 && number < HorAcross * VerAcross)
                {
                    if (number == 0)
                        return new PointF(0, 0);
                    else
                    {
                        int x, y;
                        if (this.AcrossType == FenmeRen.AcrossType.LeftToRight)
                        {
                            x = number % HorAcross;
                            y = number / HorAcross;
                        }
                        else
                        {
                            y = number % VerAcross;
                            x = number / VerAcross;
                        }
                        int sWidth = (owner._WidthInPixel - owner._HorGapInPixel * (HorAcross - 1)) / HorAcross;
                        int sHeight = (owner._HeightInPixel - owner._VerGapInPixel * (VerAcross - 1)) / VerAcross;

                        return new PointF(x * (sWidth + owner._HorGapInPixel), y * (sHeight + owner._VerGapInPixel));
                    }
                }
                else
                    return new PointF(0, 0);
            }
        }

        /// <summary>
        /// Layout. Be used by XML.
        /// </summary>
        public Layout()
        {
            AcrossType = FenmeRen.AcrossType.Copied;
            PageDirection = FenmeRen.PageDirection.Portrait;
            HorAcross = 1;
            VerAcross = 1;
            HorGap = 0;
            VerGap = 0;
            Shape = 0;
            // A fresh Setup, so the indexer has an owner after XML creation.
            owner = new Setup();
        }

        /// <summary>
        /// Layout. Be used to set initial value.
        /// </summary>
        public Layout(Setup setup)
        {
            AcrossType = FenmeRen.AcrossType.Copied;
            PageDirection = FenmeRen.PageDirection.Portrait;
            HorAcross = 1;
            VerAcross = 1;
            HorGap = 0;
            VerGap = 0;
            Shape = 0;
            // Shares the caller's Setup, so later changes to its pixel sizes move the cells.
            owner = setup;
        }
    }
}
