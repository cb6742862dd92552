namespace Zaltenor.MV.Actions
{
    /// <summary>
    /// SaveAll acts on every attachment and takes no index; the others act on one attachment.
    /// </summary>
    public enum OpenAttachmentType { Open, OpenWith, Save, SaveAs, SaveAll }
}
