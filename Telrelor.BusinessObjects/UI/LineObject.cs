/*
 * A line between two points whose Scale override also rescales both endpoints.
 */
using System;

namespace Telrelor.BusinessObjects.UI
{
    public class LineObject : BaseUIObject
    {

        public Coordinates TopPoint { get; set; }
        public Coordinates BottomPoint { get; set; }

        /// <summary>
        /// TopPoint and BottomPoint must both be set; each coordinate is multiplied by its axis
        /// ratio and rounded to the nearest integer, with ties going to even.
        /// </summary>
        public override void Scale(float widthRatio, float heightRatio, float fontSizeScale)
        {
            base.Scale(widthRatio, heightRatio, fontSizeScale);
            BottomPoint.X = (int)Math.Round(BottomPoint.X * widthRatio, 0);
            BottomPoint.Y = (int)Math.Round(BottomPoint.Y * heightRatio, 0);
            TopPoint.X = (int)Math.Round(TopPoint.X * widthRatio, 0);
            TopPoint.Y = (int)Math.Round(TopPoint.Y * heightRatio, 0);
        }

    }
}
