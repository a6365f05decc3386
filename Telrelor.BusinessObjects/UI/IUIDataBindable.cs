/*
 * Internal contract for a type that exposes its DataPoints through a get-only sequence.
 */
using System.Collections.Generic;

namespace Telrelor.BusinessObjects.UI {
    internal interface IUIDataBindable {
        IEnumerable<DataPoint> DataPoints { get; }
    }
}
