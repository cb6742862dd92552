/*
 * Delegate signatures for an HTML viewer's drag-and-drop and navigation events, passing the
 * element or URL.
 */
using System;
using System.Windows.Forms;

namespace MessageViewer.GUI
{
    public delegate void HTMLViewerDragAndDropHandler(object sender, HtmlElement ActiveElement);
    public delegate void HTMLViewerNavigatingHandler(object sender, Uri Url);
}
