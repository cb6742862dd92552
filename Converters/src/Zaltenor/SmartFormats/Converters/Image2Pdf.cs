using Winnovative.PdfCreator;
using Zaltenor.Toys;
using System.IO;

using System.Drawing;
using System.Drawing.Imaging;

namespace Zaltenor.SmartFormats.Converters
{
    /// <summary>
    /// Puts an image on the first PDF page, rendering every frame when the image has several pages.
    /// </summary>
    class Image2Pdf : PDFConverter
    {
        #region Constructor/Destructor
        public Image2Pdf()
            : base()
        {

        }
        #endregion

        protected override void AddContent(IConvData data, ref Document document)
        {
            System.Drawing.Image image = null;

            //get a System.Drawing.Image from the IConvData
            if ((data.Status & ConvDataState.Stream) != 0)
            {
                image = System.Drawing.Image.FromStream(data.Stream);
            }
            else
            {
                image = System.Drawing.Image.FromFile(data.FileName);
            }

            // The image is released, and its file unlocked, once it is on the page.
            using (image)
            {
                //Are we dealing with a multipage image?
                int frameCount = image.GetFrameCount(FrameDimension.Page);
                // Multi-frame images such as multipage TIFFs get all frames; the others get a single
                // element.
                if (frameCount > 1)
                {
                    //render all frames of the image
                    AddMultipageContent(image, ref document);
                }
                else
                {
                    //Assume single page image, or first page of image only will be rendered
                    AddImage(image, ref document);
                }
            }
        }

        private void AddMultipageContent(System.Drawing.Image image, ref Document document)
        {
            //set the left and top margins
            const float dx = 20 * 2.88f;
            float dy = 0;

            ImageElement e = new ImageElement(dx, dy, image);
            e.RenderMultiFrame = true;
            document.Pages[document.Pages.Count - 1].AddElement(e);
        }


        private void AddImage(System.Drawing.Image image, ref Document document)
        {
            //set the left and top margins
            const float dx = 20 * 2.88f;
            const float dy = 0;

            ImageElement e = new ImageElement(dx, dy, image);
            document.Pages[document.Pages.Count - 1].AddElement(e);
        }
    }
}
