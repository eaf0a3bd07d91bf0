using System;
using Aml.Editor.Util;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Dialog to enter the zoom of the views in percent. It starts with the configured zoom factor,
    /// e.g. a factor of 1.5 shows as 150; the caller stores the result on OK.
    /// </summary>
    public class ZoomViewModel : DialogViewModel
    {
        private int _zoomFactor;

        public ZoomViewModel()
        {
            Title = "Zoom";
            HasOkButton = true;
            HasCancelButton = true;
            ZoomFactor = (int)Math.Round((double)AMLConfig.Instance.GetPropertyValue(AMLConfig.SET_ZOOM_FACTOR) * 100);
        }

        public int ZoomFactor
        {
            get => _zoomFactor;
            set => Set(ref _zoomFactor, value);
        }
    }
}
