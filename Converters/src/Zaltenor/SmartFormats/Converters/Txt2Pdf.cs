/*
 * Renders a plain text input into the PDF as one block of 10-point monospaced text. It reads the
 * whole stream or file, detecting the encoding from a byte order mark, and adds a single
 * TextElement 57.6 points from the left (20 × 2.88) and 10 down.
 */
using Winnovative.PdfCreator;
using Zaltenor.Toys;
using System.IO;
using System.Drawing;

namespace Zaltenor.SmartFormats.Converters
{
    class Txt2Pdf : PDFConverter
    {
        #region Constructor/Destructor
        public Txt2Pdf()
            : base()
        {

        }
        #endregion

        protected override void AddContent(IConvData data, ref Document document)
        {
            const float dx = 20 * 2.88f;
            StreamReader page_reader = null;
            if ((data.Status & ConvDataState.Stream) != 0)
            {
                page_reader = new StreamReader(data.Stream, true);
            }
            else
            {
                page_reader = new StreamReader(data.FileName, true);
            }
            using (page_reader)
            {
                // a monospaced font keeps the line layout of the text file
                Font font = new Font(FontFamily.GenericMonospace, 10, GraphicsUnit.Point);

                PdfFont f1 = document.AddFont(font);
                float current_height = 10;

                string str_content = page_reader.ReadToEnd();

                TextElement element;
                // an empty text gets a line break so the page is not empty
                if (string.IsNullOrEmpty(str_content))
                {
                    element = new TextElement(dx, current_height, "\n", f1);
                }
                else
                {
                    element = new TextElement(dx, current_height, str_content, f1);
                }
                // The element goes on the last page, the one that PDFConverter.HandleProperties
                // added.
                AddElementResult result = document.Pages[document.Pages.Count - 1].AddElement(element);

                current_height = result.EndPageBounds.Bottom + 10;
                page_reader.Close();
            }

        }
    }
}
