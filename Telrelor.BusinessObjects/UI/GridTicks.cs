/*
 * Tick style and line count, used by TrendObject's two grids.
 */
using System;


namespace Telrelor.BusinessObjects.UI
{
    public class GridTicks
    {
        public GridTicksType Type { get; set; }
        public int NumberLines { get; set; }
    }
}
