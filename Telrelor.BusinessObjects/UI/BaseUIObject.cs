/*
 * Base of every dashboard object: it holds layout, colours and border, and gives the subclasses
 * shared moving, resizing, scaling and deep copy. Position, size and colours start as fresh
 * instances, so the methods below can write into them at once. Subclasses report their fonts by
 * overriding Fonts and appending to the new list the base returns on each read. Scale resizes
 * whatever that list yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// An object drawn on a dashboard: its position, size, colours and border
    /// </summary>
    public class BaseUIObject : ICloneable
    {
        public Coordinates position { get; set; } = new Coordinates();
        public Dimensions size { get; set; } = new Dimensions();
        public BaseUIColors Colors { get; set; } = new BaseUIColors();
        public int BorderThickness { get; set; }
        public bool ApplyBackgroundColor { get; set; }
        public int zIndex { get; set; }
        public int GroupID { get; set; }
        public string CssClass { get; set; }
        public UITargets UITarget { get; set; }
        public AnchorStyles Anchor { get; set; }

        /// <summary>
        /// Number of the object among the dashboard's objects of its type
        /// </summary>
        public int Number { get; set; }

        public string TypeName { get { return GetType().Name; } }

        /// <summary>
        /// Example: a ButtonObject with Number 3 has the Id "ButtonObject3". The Id is unique only
        /// while numbers are unique within each type.
        /// </summary>
        public string Id { get { return TypeName + Number; } }

        /// <summary>
        /// The fonts that the object uses
        /// </summary>
        public virtual IEnumerable<FontProperties> Fonts { get { return new List<FontProperties>(); } }

        /// <summary>
        /// Adds the offsets instead of setting them, so negative values move the object left or up.
        /// </summary>
        public virtual void AdjustPosition(int x, int y)
        {
            position.X += x;
            position.Y += y;
        }

        public virtual void ChangeSize(int x, int y)
        {
            size.Width += x;
            size.Height += y;
        }

        /// <summary>
        /// Scales position and size by the ratios, and the fonts by the font ratio
        /// </summary>
        public virtual void Scale(float widthRatio, float heightRatio, float fontSizeScale)
        {
            // Math.Round to zero digits rounds halves to even: 5 × 0.5 = 2.5 becomes 2, and 7 ×
            // 0.5 = 3.5 becomes 4.
            position.X = (int)Math.Round(position.X * widthRatio, 0);
            position.Y = (int)Math.Round(position.Y * heightRatio, 0);
            size.Width = (int)Math.Round(size.Width * widthRatio, 0);
            size.Height = (int)Math.Round(size.Height * heightRatio, 0);
            // Null fonts are skipped. Distinct drops a font instance that is listed twice, so it
            // is scaled once and not compounded.
            foreach (var font in Fonts.Where(f => f != null).Distinct())
            {
                font.Size = Math.Round(font.Size * (decimal)fontSizeScale, 1);
            }
        }

        public object Clone()
        {
            // TypeNameHandling.Auto records runtime types where they differ from the declared
            // ones, so nested subclass objects come back as their own type. Reading into GetType()
            // keeps the clone's own type.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, settings), GetType(), settings);
        }
    }

    public class Coordinates
    {
        public Coordinates() { }

        public Coordinates(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Dimensions
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class BaseUIColors
    {
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public string ForeColor { get; set; }
    }

    public class FontProperties
    {
        public string Name { get; set; }
        public decimal Size { get; set; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsStrikeout { get; set; }
        public bool IsUnderline { get; set; }
    }
}
