/*
 * A callout shape with an inner box and a three-point tail; its overrides extend the base move,
 * resize and scale so that the inner box and any non-null tail points follow the outer shape.
 */
using System;

namespace Telrelor.BusinessObjects.UI
{
    public class CalloutObject : BaseUIObject
    {
        /// <summary>
        /// Backing fields for InnerSize and InnerPosition; their getters create empty instances on
        /// first read, so the methods below never see them null.
        /// </summary>
        protected Dimensions _innerSize;
        public Coordinates TailTipPosition { get; set; }
        public Coordinates TailBasePosition1 { get; set; }
        public Coordinates TailBasePosition2 { get; set; }

        protected Coordinates _innerPosition;
        public virtual Dimensions InnerSize { get { if (_innerSize == null) { _innerSize = new Dimensions(); } return _innerSize; } set { _innerSize = value; } }
        public virtual Coordinates InnerPosition { get { if (_innerPosition == null) { _innerPosition = new Coordinates(); } return _innerPosition; } set { _innerPosition = value; } }

        /// <summary>
        /// Shifts the inner box and every tail point, tip included, by the same offset as the base
        /// shape.
        /// </summary>
        public override void AdjustPosition(int x, int y)
        {
            base.AdjustPosition(x, y);
            InnerPosition.X += x;
            InnerPosition.Y += y;
            if (TailTipPosition != null)
            {
                TailTipPosition.X += x;
                TailTipPosition.Y += y;
            }
            if (TailBasePosition1 != null)
            {
                TailBasePosition1.X += x;
                TailBasePosition1.Y += y;
            }
            if (TailBasePosition2 != null)
            {
                TailBasePosition2.X += x;
                TailBasePosition2.Y += y;
            }
        }
        public override void ChangeSize(int x, int y)
        {
            // The pair (-1, -1) is ignored entirely: neither the base shape nor the inner box
            // changes.
            if (x == -1 && y == -1)
                return;
            base.ChangeSize(x, y);
            InnerSize.Width += x;
            InnerSize.Height += y;
            // Only the two tail base points move with the resize and the tip keeps its position,
            // so ChangeSize(10, 0) widens the inner box by 10 and slides both base points right by
            // 10.
            if (TailBasePosition1 != null)
            {
                TailBasePosition1.X += x;
                TailBasePosition1.Y += y;
            }
            if (TailBasePosition2 != null)
            {
                TailBasePosition2.X += x;
                TailBasePosition2.Y += y;
            }
        }
        public int BorderRadiusX { get; set; }
        public int BorderRadiusY { get; set; }

        /// <summary>
        /// Multiplies each coordinate and radius by its axis ratio and rounds with Math.Round's
        /// default to-even rule, so radius 5 at ratio 1.5 gives 7.5, which becomes 8, while 2.5
        /// would become 2.
        /// </summary>
        public override void Scale(float widthRatio, float heightRatio, float fontSizeScale)
        {
            base.Scale(widthRatio, heightRatio, fontSizeScale);
            BorderRadiusX = (int)Math.Round(BorderRadiusX * widthRatio, 0);
            BorderRadiusY = (int)Math.Round(BorderRadiusY * heightRatio, 0);
            InnerPosition.X = (int)Math.Round(InnerPosition.X * widthRatio, 0);
            InnerPosition.Y = (int)Math.Round(InnerPosition.Y * heightRatio, 0);
            InnerSize.Width = (int)Math.Round(InnerSize.Width * widthRatio, 0);
            InnerSize.Height = (int)Math.Round(InnerSize.Height * heightRatio, 0);
            if (TailTipPosition != null)
            {
                TailTipPosition.X = (int)Math.Round(TailTipPosition.X * widthRatio, 0);
                TailTipPosition.Y = (int)Math.Round(TailTipPosition.Y * heightRatio, 0);
            }
            if (TailBasePosition1 != null)
            {
                TailBasePosition1.X = (int)Math.Round(TailBasePosition1.X * widthRatio, 0);
                TailBasePosition1.Y = (int)Math.Round(TailBasePosition1.Y * heightRatio, 0);
            }
            if (TailBasePosition2 != null)
            {
                TailBasePosition2.X = (int)Math.Round(TailBasePosition2.X * widthRatio, 0);
                TailBasePosition2.Y = (int)Math.Round(TailBasePosition2.Y * heightRatio, 0);
            }
        }

    }
}
