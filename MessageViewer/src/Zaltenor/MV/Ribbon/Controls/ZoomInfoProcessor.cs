/*
 * Connects a zoom track bar in a DevExpress bar manager to the mail viewer. The interface exposes
 * the bar manager's active editor as the zoom control, and setting the zoom factor forwards the
 * value to the viewer, both references coming from the constructor.
 */
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using MessageViewer.GUI;

namespace Zaltenor.MV.Ribbon.Controls
{
    interface IZoomInfoProcessor
    {
        ZoomTrackBarControl ZoomControl { get; }
        double ZoomFactor { set; }
    }

    class ZoomInfoProcessor : IZoomInfoProcessor
    {
        private BarManager barManager = null;
        private ucMailViewer messageViewer = null;

        internal ZoomInfoProcessor(BarManager barManager, ucMailViewer messageViewer)
        {
            this.barManager = barManager;
            this.messageViewer = messageViewer;
        }

        /// <summary>
        /// Null when the bar manager is null or its active editor is not a ZoomTrackBarControl.
        /// </summary>
        ZoomTrackBarControl IZoomInfoProcessor.ZoomControl => barManager?.ActiveEditor as ZoomTrackBarControl;
        public double ZoomFactor { set => messageViewer.ZoomFactor = value; }
    }
}
