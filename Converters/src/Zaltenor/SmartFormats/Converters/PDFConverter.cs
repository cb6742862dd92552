/*
 * Base for converters that build a PDF with the Winnovative library. Convert creates the document
 * from the converter's properties and lets HandleProperties add the first page with size,
 * orientation and margins and set the document info. It then calls the subclass's AddContent,
 * which draws on the last page. FillDefaultProperties supplies the page options that
 * HandleProperties reads back by name.
 */
using System;
using System.Collections.Generic;
using Zaltenor.Toys;
using Winnovative.PdfCreator;
using System.IO;

namespace Zaltenor.SmartFormats.Converters
{
    abstract class PDFConverter : BaseConverter
    {
        protected abstract void AddContent(IConvData data, ref Document document);

        /// <summary>
        /// An IOException from either step closes the document and gives null instead of throwing;
        /// any other exception closes it and is rethrown. Only on success is the document handed to
        /// PdfHelper to become the output data.
        /// </summary>
        public override IConvData Convert(IConvData data)
        {
            Document document = Factory.CreateNewDocumentPDF(this.Properties);
            bool success = false;
            try
            {
                HandleProperties(ref document);
                AddContent(data, ref document);
                success = true;
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
                document.Close();
                throw;
            }

            if (success)
            {
                return PdfHelper.CreateDataFromDocument(document);
            }
            document.Close();
            return null;
        }

        internal PDFConverter() {
            // Properties start from Factory's "pdf" defaults, which HandleProperties later reads
            // by name.
            this.Properties = Factory.DefaultProperties("pdf");
        }
        internal static void FillDefaultProperties(PropertyStorage properties) {
            // The choices are the names of PageSize's public fields, found by reflection, plus
            // "Custom" if it is not among them. Letter is preselected, or the first name if there
            // is no Letter.
            Type pagesize_type = typeof(Winnovative.PdfCreator.PageSize);
            System.Reflection.FieldInfo[] pagesize_fields = pagesize_type.GetFields();
            List<string> list_strings = new List<string>(pagesize_fields.Length);
            foreach (System.Reflection.FieldInfo field in pagesize_fields) {
                list_strings.Add(field.Name);
            }
            if (list_strings.IndexOf("Custom") == -1)
                list_strings.Add("Custom");
            int our_default = list_strings.IndexOf("Letter");
            if (our_default == -1)
                our_default = 0;

            properties.Add("PageSize", new Property(our_default, list_strings.ToArray(), Localizer.Desc_PageSize));
            properties.Add("CustomPageWidth", new Property("", Property.ValueType.Custom, Localizer.Desc_CustomPageWidth));
            properties.Add("CustomPageHeight", new Property("", Property.ValueType.Custom, Localizer.Desc_CustomPageHeight));
            properties.Add("Orientation", new Property(0, new string[] { "Portrait", "Landscape" }, Localizer.Desc_Orientation));
            //We don't really add ISO functionality
            properties.Add("ISO 19005-1 (PDF/A)", new Property(false, "ISO 19005-1 compliant (PDF/A)"));
        }
        protected void HandleProperties(ref Document document) {
            HandleProperties(this.Properties, ref document);
        }
        public static void HandleProperties(PropertyStorage properties, ref Document document) {
            PageSize page_size = PageSize.Letter;
            PageOrientation page_orientation = PageOrientation.Portrait;

            //Set the default margins
            const float kDefaultMargin = 20 * 72.0f / 100;
            // 20 * 72 / 100 = 14.4, so Margins gets 0 as its first value and 14.4 for the other
            // three.
            Margins margins = new Margins(0, kDefaultMargin, kDefaultMargin, kDefaultMargin);

            //Now read the properties
            string prop_value = properties["PageSize"].Value;
            //Do we have a pagesize
            if (!string.IsNullOrEmpty(prop_value)) {
                try {
                    // "Custom" is no field of PageSize: its width and height, in points, come from
                    // CustomPageWidth and CustomPageHeight. Other unknown names and unreadable
                    // sizes keep Letter.
                    System.Reflection.FieldInfo pagesizefield = typeof(PageSize).GetField(prop_value);
                    // Custom sizes are parsed with the invariant culture, so a width such as
                    // "595.5" needs a dot in every locale.
                    if (pagesizefield != null)
                        page_size = (PageSize)pagesizefield.GetValue(null);
                    else if (prop_value == "Custom")
                        page_size = new PageSize(float.Parse(properties["CustomPageWidth"].Value, System.Globalization.CultureInfo.InvariantCulture),
                            float.Parse(properties["CustomPageHeight"].Value, System.Globalization.CultureInfo.InvariantCulture));
                } catch (ArgumentException) { } catch (FormatException) { }
            }
            prop_value = properties["Orientation"].Value;
            if (!string.IsNullOrEmpty(prop_value)) {
                // The comparison ignores case; any other non-empty value gives portrait.
                if (prop_value.ToUpper() == "LANDSCAPE") {
                    page_orientation = PageOrientation.Landscape;
                } else {
                    page_orientation = PageOrientation.Portrait;
                }
            }

            //Now we have complete info on margins, pagesize and orientation
            document.Margins = margins;
            // Adds the first page, which the subclasses' AddContent finds as the last page.
            document.Pages.AddNewPage(page_size, margins, page_orientation);

            //now setup document info
            prop_value = properties["Author"].Value;
            // Document info fields are set only for non-empty values, so empty properties leave
            // the library's defaults.
            if (!string.IsNullOrEmpty(prop_value)) {
                document.DocumentInformation.Author = prop_value;
            }
            prop_value = properties["Subject"].Value;
            if (!string.IsNullOrEmpty(prop_value)) {
                document.DocumentInformation.Subject = prop_value;
            }
            prop_value = properties["Title"].Value;
            if (!string.IsNullOrEmpty(prop_value)) {
                document.DocumentInformation.Title = prop_value;
            }
            prop_value = properties["Producer"].Value;
            prop_value = properties["Keywords"].Value;
            if (!string.IsNullOrEmpty(prop_value)) {
                document.DocumentInformation.Keywords = prop_value;
            }
        }
    }
}
