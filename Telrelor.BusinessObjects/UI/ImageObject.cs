namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// A bitmap; Source holds its image data
    /// </summary>
    public class ImageObject : BaseUIObject
    {
        public string Source { get; set; }
    }
}
