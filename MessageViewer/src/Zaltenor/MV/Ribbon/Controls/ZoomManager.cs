using System;
using DevExpress.XtraBars;

namespace Zaltenor.MV.Ribbon.Controls
{
    /// <summary>
    /// Joins the status bar's zoom slider to the viewer: a slider position of 10 is 100 %, so the
    /// range 1..20 gives 10 % to 200 %.
    /// </summary>
    class ZoomManager
    {
        private readonly IZoomInfoProcessor _processor;
        private readonly BarEditItem _zoomItem;

        internal ZoomManager(IZoomInfoProcessor processor, BarEditItem zoomItem)
        {
            _processor = processor;
            _zoomItem = zoomItem;
            zoomItem.Edit.EditValueChanged += _Edit_EditValueChanged;
        }

        private void _Edit_EditValueChanged(object sender, EventArgs e)
        {
            object value = _processor.ZoomControl != null ? _processor.ZoomControl.EditValue : _zoomItem.EditValue;
            int position;
            if (value != null && int.TryParse(value.ToString(), out position))
                _processor.ZoomFactor = position / 10.0;
        }
    }
}
