/*
 * Converts documents between formats by driving Word through COM. Convert copies the input to a
 * temporary file, opens it with OpenDocument, applies page settings with HandleProperties, saves
 * it in the target format and, for HTML, moves or remaps the picture folder with CustomSaveHtml.
 * Initialize adds the properties that fit the target format when the converter is built. A Word
 * instance is created on demand and quit at the end of every Convert, so each call starts its own
 * Word process. The PDF/A flag that HandleProperties sets is read later in the same Convert.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zaltenor.Toys;

using Microsoft.Office.Interop.Word;
using System.IO;
using System.Globalization;

namespace Zaltenor.SmartFormats.Converters.MSOffice
{
    class WordConverter : BaseConverter
    {
        string _format_to;
        string _format_from;
        /// <summary>
        /// Created lazily in Convert and set back to null there once Word has been quit.
        /// </summary>
        Microsoft.Office.Interop.Word.Application word;
        /// <summary>
        /// Set by HandleProperties from the PDF/A properties and read by Convert to choose
        /// ExportAsFixedFormat; it keeps its value into later calls when those properties are
        /// empty.
        /// </summary>
        bool genPdfA;

        #region Init
        public WordConverter(string from, string to)
        {
            _format_from = from;
            _format_to = to;
            Initialize();
        }

        ~WordConverter() {
            Dispose(false);
        }

        /// <summary>
        /// Only "html" and "pdf" targets get extra properties here; other targets get none.
        /// </summary>
        void Initialize()
        {
            if (_format_to == "html")
            {

                // Line breaks in the localized description are converted to the platform's
                // newline.
                this.Properties.Add("ImagesOutPath", new Property("",
                    Property.ValueType.Folder, Localizer.Desc_ImagesOutPath.Replace("\n", System.Environment.NewLine)));
            }
            else
                if (_format_to == "pdf")
                {
                    // Builds the page size choices from Word's paper size enum in GetNames order,
                    // e.g. "wdPaperLetter" becomes "LETTER". HandleProperties reverses this by
                    // prefixing "wdPaper" and parsing without regard to case.
                    Type pagesize_enum = typeof(Microsoft.Office.Interop.Word.WdPaperSize);
                    string[] enum_names = Enum.GetNames(pagesize_enum);
                    List<string> list_strings = new List<string>(enum_names.Length);
                    foreach (string eachstring in enum_names)
                    {
                        list_strings.Add(eachstring.Replace("wdPaper", "").ToUpper());
                    }
                    // Letter is preselected; if the enum had no such name, the first entry would
                    // be used.
                    int our_default = list_strings.IndexOf("LETTER");
                    if (our_default == -1)
                        our_default = 0;

                    this.Properties.Add("Pagesize", new Property(our_default, list_strings.ToArray(), Localizer.Desc_Pagesize));
                    this.Properties.Add("Custom pagesize", new Property("", Localizer.Desc_CustomPagesize));
                    // Index 0 preselects Portrait.
                    this.Properties.Add("Orientation", new Property(0, new string[] { "Portrait", "Landscape" }, Localizer.Desc_Orientation));
                }
        }

        #endregion
        #region Dispose
        //Implement IDisposable.

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// When called from the finalizer (disposing false), Word is not touched; only an explicit
        /// Dispose quits a Word instance still held, without saving. The disposed flag makes
        /// repeated calls do nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (word != null)
                    {
                        object missing = Type.Missing;
                        object no = WdSaveOptions.wdDoNotSaveChanges;
                        word.Quit(ref no, ref missing, ref missing);
                        word = null;
                    }
                }
                disposed = true;
            }
        }
        #endregion
        #region Work
        /// <summary>
        /// Opens the file read-only with the encoding dialog suppressed and activates it. Needs the
        /// word field to be created already, which Convert does before calling it.
        /// </summary>
        Microsoft.Office.Interop.Word.Document OpenDocument(string filename)
        {
            object missing = Type.Missing;
            object no = false;
            object yes = true;
            object filepath = filename;
            object pass_mark = "!"; // Document Password to open

            Microsoft.Office.Interop.Word.Document doc =
                word.Documents.Open(ref  filepath, // FileName
                ref no, // ConfirmConversions
                ref yes, // ReadOnly
                ref no, // AddToRecentFiles
                ref pass_mark, // PasswordDocument
                ref missing, // PasswordTemplate
                ref missing, //Revert
                ref missing, //WritePasswordDocument
                ref missing, //WritePasswordTemplate
                ref missing, //Format
                ref missing, //Encoding
                ref missing, //Visible
                ref missing, //OpenAndRepair
                ref missing, //DocumentDirection
                ref yes, // NoEncodingDialog
                ref missing); //XMLTransform

            doc.Activate();
            // Documents with tracked changes are reopened writable so the revisions can be
            // accepted and saved before conversion; this changes the file that was opened, so
            // Convert hands in a temporary copy.
            if (doc.Revisions.Count > 0)
            {
                object no_save = WdSaveOptions.wdDoNotSaveChanges;
                // The read-only instance is closed without saving before the same path is reopened
                // writable.
                doc.Close(ref no_save, ref missing, ref missing);
                doc = null;

                // reopen editable and without a password
                doc =
                word.Documents.Open(ref  filepath, // FileName
                ref no, // ConfirmConversions
                ref no, // ReadOnly
                ref no, // AddToRecentFiles
                ref missing, // Password,
                ref missing, // PasswordTemplate
                ref missing, //Revert
                ref missing, //WritePasswordDocument
                ref missing, //WritePasswordTemplate
                ref missing, //Format
                ref missing, //Encoding
                ref missing, //Visible
                ref missing, //OpenAndRepair
                ref missing, //DocumentDirection
                ref yes, // NoEncodingDialog
                ref missing); //XMLTransform
                doc.Activate();
                doc.Saved = true;
                // Accepting all revisions and saving means the converted output shows the document
                // with its changes applied and no revision marks.
                doc.AcceptAllRevisions();
                doc.Save();
            }

            return doc;
        }

        public void CloseDocument(Microsoft.Office.Interop.Word.Document doc)
        {
        }

        /// <summary>
        /// Returns an IConvData holding the output file. Any exception propagates after the outer
        /// finally has closed an open document, quit Word and deleted the temporary input.
        /// </summary>
        public override IConvData Convert(IConvData data)
        {
            Microsoft.Office.Interop.Word.Document doc = null;
            object missing = Type.Missing;
            object no = WdSaveOptions.wdDoNotSaveChanges;

            //Set the input filename
            string fileIn = GetTmpFileName(_format_from);
            //Set the output filename to be the temp path + FileName + target extension
            string fileOut = GetTmpFileName(_format_to);

            IConvData data_out = null;

            try
            {
                if (word == null)
                {
                    word = new Microsoft.Office.Interop.Word.ApplicationClass();
                }
                // Word runs hidden with alerts turned off, so no dialog can block the conversion.
                word.Visible = false;
                word.DisplayAlerts = WdAlertLevel.wdAlertsNone;

                // File or Stream?
                // Stream input is first written to a temporary file, because Word can only open
                // files by path.
                if ((data.Status & ConvDataState.Stream) != 0)
                {
                    // data is passed as a stream
                    // save it to binary file 
                    if (_format_from == "html")
                    {
                        // check if path is predefined
                        string path = this.Properties.GetPropertyValue("Path");
                        // For HTML input, a non-empty "Path" property places the temporary input
                        // in that folder under its generated file name; the outer finally deletes
                        // it from there.
                        if (!string.IsNullOrEmpty(path))
                        {
                            // there is a path
                            fileIn = Path.Combine(path, Path.GetFileName(fileIn));
                        }
                    }

                    data.Save(fileIn);
                }
                else
                {
                    // data is a file: convert a temporary copy, so the original file is never
                    // changed, and delete the copy afterwards
                    File.Copy(data.FileName, fileIn, true);
                }

                string tmpWordFullName = null;
                Microsoft.Office.Interop.Word.Document doc_out = null;
                // With Word 14 or later, the throw jumps straight to the catch, so fileIn is not
                // opened here; earlier versions open fileIn directly and any failure is rethrown.
                try
                {
                    // Word 2010 and later: open a copy of the document from a trusted location
                    if (HelperWord.WordVersion >= 14.0)
                    {
                        throw new Exception("Office 2010 detected, use Trusted Location");
                    }
                    doc = OpenDocument(fileIn);
                }
                catch (Exception ex)
                {
                    // handle the error ONLY for Office 2010
                    if (HelperWord.WordVersion < 14.0)
                    {
                        throw ex;
                    }
                    // Builds a path in the user's Microsoft\Templates folder under ApplicationData
                    // that keeps the input extension, e.g. "MessageExport_DOC_Template.docx" for a
                    // .docx input. The version check above lets only Word 14 and later reach this
                    // point.
                    tmpWordFullName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Templates");
                    string filename = "MessageExport_DOC_Template";
                    string ext = Path.GetExtension(fileIn);
                    if (!string.IsNullOrEmpty(ext))
                    {
                        filename += ext;
                    }
                    tmpWordFullName = Path.Combine(tmpWordFullName, filename);
                }

                IConvData data_tmpDoc = null;
                try
                {
                    if (tmpWordFullName != null)
                    {
                        // Handle Word 2010 bug
                        data_tmpDoc = ConvData.HoldFile(tmpWordFullName);
                        try
                        {
                            // If the copy fails, the temporary input itself is opened instead.
                            File.Copy(fileIn, tmpWordFullName, true);
                        }
                        catch (Exception) 
                        {
                            // file - copy issue
                            tmpWordFullName = fileIn;
                        }

                        try
                        {
                            doc = OpenDocument(tmpWordFullName);
                        }
                        catch { throw; }
                    }

                    try
                    {
                        // Runs before saving because it changes the page setup and sets genPdfA,
                        // which the export below reads. An exception here keeps the settings
                        // applied so far and the conversion continues.
                        HandleProperties(doc);
                    }
                    catch (Exception) { }

                    object outputFile = fileOut;
                    // StrToFormat throws ArgumentException for a target it cannot map, before
                    // anything is saved; the outer finally still closes the document.
                    object format = StrToFormat(_format_to);
                    // The output is not added to Word's recent files list.
                    object addToRecentFiles = false;
                    // The saved file is marked as read-only recommended.
                    object readOnlyRecommended = true;
                    object newEncoding = Type.Missing;
                    try
                    {
                        // PDF/A output goes through ExportAsFixedFormat with UseISO19005_1; every
                        // other target, plain PDF included, goes through SaveAs with the format
                        // from StrToFormat.
                        if (this.genPdfA && _format_to == "pdf")
                        {
                            // ARCHIVE: (ISO 19005-1) PDF/A
                            doc.ExportAsFixedFormat(fileOut, WdExportFormat.wdExportFormatPDF, UseISO19005_1: true);
                        }
                        else
                        {
                            doc.SaveAs(
                                    ref outputFile, // File Name
                                    ref format, // SaveAsfileFormat
                                    ref missing, // LockComments
                                    ref missing, // Password
                                    ref addToRecentFiles, //AddToRecentFiles 
                                    ref missing, // WritePassword
                                    ref readOnlyRecommended, //ReadOnlyRecommended
                                    ref missing, // EmbedTruetypeFonts
                                    ref missing, // SaveNativePictureFormat
                                    ref missing, // SaveformsData
                                    ref missing, // SaveAsAOCLatter
                                    ref newEncoding, // Encoding
                                    ref missing, // InsertLineBreaks
                                    ref missing, // AllowSubstitutions
                                    ref missing, // LineEnding
                                    ref missing); // AddBiDiMarks
                        }
                    }
                    finally
                    {
                        // Closing here and setting doc to null keeps the outer finally from
                        // closing it a second time.
                        doc.Close(ref no, ref missing, ref missing);
                        doc = null;
                    }

                    // The output is held only after Word has closed the document.
                    data_out = ConvData.HoldFile(fileOut);
                    if (_format_to == "html")
                    {
                        // remap the image folder created by Word
                        CustomSaveHtml(data_out, fileOut);
                    }
                }
                finally
                {
                    if (data_tmpDoc != null)
                    {
                        data_tmpDoc.Dispose();
                    }
                }
            }
            catch (Exception ex_internal)
            {
                throw ex_internal;
            }
            finally
            {
                if (doc != null)
                {
                    doc.Close(ref no, ref missing, ref missing);
                    doc = null;
                }
                if (word != null)
                {
                    // Word is quit after every conversion, so the next Convert creates a new
                    // instance.
                    word.Quit(ref no, ref missing, ref missing);
                    word = null;
                }
                // remove the temporary input file
                try
                {
                    // Deletion errors are ignored. The output file is not deleted here because
                    // data_out holds it.
                    if (!string.IsNullOrEmpty(fileIn))
                    {
                        File.Delete(fileIn);
                    }
                }
                catch { }
            }
            return data_out;
        }

        private void HandleProperties(Microsoft.Office.Interop.Word.Document doc)
        {
            // The value is first tried as a Word paper size name, e.g. "A4" parses to wdPaperA4
            // without regard to case; a value that is no such name lands in the catch.
            string prop = this.Properties["Pagesize"].Value;
            if (!string.IsNullOrEmpty(prop))
            {
                Type pagesize_enum = typeof(Microsoft.Office.Interop.Word.WdPaperSize);
                try
                {                    
                    doc.PageSetup.PaperSize = (Microsoft.Office.Interop.Word.WdPaperSize)Enum.Parse(pagesize_enum, "wdPaper" + prop, true);
                }
                catch {
                    // not a known paper size: try "width height"
                    NumberFormatInfo nfi = new NumberFormatInfo();					
					nfi.NumberDecimalSeparator = ".";
                    // Example: "595 842" splits into two parts and sets PageWidth 595 and
                    // PageHeight 842 points. Any other number of parts, a number that cannot be
                    // parsed or one that is not positive leaves the page size unchanged.
                    string[] arrStr = prop.Split(' ');
                    if (arrStr.Length == 2)
                    {
                        // for Page Width

                        float floatWidth = 0.0f;
                        float floatHeight = 0.0f;
                        if (float.TryParse(arrStr[0], NumberStyles.Float, nfi, out floatWidth) &&
                            float.TryParse(arrStr[1], NumberStyles.Float, nfi, out floatHeight))
                        {
                            if ((floatWidth > 0) && (floatHeight > 0))
                            {
                                doc.PageSetup.PageWidth = floatWidth;
                                doc.PageSetup.PageHeight = floatHeight;
                            }
                        }
                    }
                }
            }

            // set Windows page as a standard default.
            doc.PageSetup.Orientation = Microsoft.Office.Interop.Word.WdOrientation.wdOrientPortrait;
            // Because portrait is set first, only a "landscape" value, in any case, turns the
            // page.
            prop = this.Properties["Orientation"].Value;
            if (!string.IsNullOrEmpty(prop) && prop.ToLower() == "landscape")
            {
                doc.PageSetup.Orientation = Microsoft.Office.Interop.Word.WdOrientation.wdOrientLandscape;
            }

            // Two properties control PDF/A. When both are non-empty, "ISO 19005-1 (PDF/A)" is read
            // last and decides; an empty value leaves genPdfA as it was.
            prop = this.Properties["StandardSubset"]?.Value;
            if (!string.IsNullOrEmpty(prop))
            {
                if (prop.ToLower() == "pdf/a")
                {   
                    // ARCHIVE: (ISO 19005-1) PDF/A
                    this.genPdfA = true;
                }
                else
                {
                    this.genPdfA = false;
                }
            }
            prop = this.Properties["ISO 19005-1 (PDF/A)"]?.Value;
            if (!string.IsNullOrEmpty(prop))
            {
                if (prop.ToLower() == "true")
                {
                    // ARCHIVE: (ISO 19005-1) PDF/A
                    this.genPdfA = true;
                }
                else
                {
                    this.genPdfA = false;
                }
            }

            // Example: three pages of 792 points would need 2376, so the height is capped at 1524;
            // a one-page document keeps its height.
            prop = this.Properties["SinglePage"].Value;
            if (!string.IsNullOrEmpty(prop) && (prop.ToLower() == "true"))
            {
                // make the document a single long page: page height times page count, with a maximum
                doc.ActiveWindow.View.Type = WdViewType.wdPrintView;

                object fastResult = false;
                int wordPagesNumber = doc.ComputeStatistics(WdStatistic.wdStatisticPages, ref fastResult);
                if (wordPagesNumber > 1)
                {
                    float desiredHeight = (doc.PageSetup.PageHeight * wordPagesNumber);
                    float maxHeight = Math.Min(1524, desiredHeight);
                    doc.PageSetup.PageHeight = maxHeight;
                }
            }
        }

        /// <summary>
        /// Word saves pictures in a folder named after the output file plus "_files", e.g.
        /// "out_files" next to "C:\tmp\out.html". Without ImagesOutPath, that folder stays in
        /// place, is recorded as ImagesOutPath and the quoted "out_files/" prefix is removed from
        /// the HTML. With ImagesOutPath set and pictures present, the files are moved there, the
        /// folder is deleted and the prefix removed; otherwise the content is written back
        /// unchanged.
        /// </summary>
        private void CustomSaveHtml(IConvData data_out, string fileOut)
        {
            // customization for output HTML file, Word originally created for some sub-files
            using (Stream is_data_out = data_out.Stream)
            {
                // step 1:= replace all pictures source path in HTML content : String.Format("{0}_files", GenFileName);
                // before all of doc is "filename_files/filename18.png"
                // The reader leaves the stream open for the writer below.
                StreamReader strRead = new StreamReader(is_data_out, Encoding.Default, false, 1024, true);
                // The whole document is read into memory, decoded with Encoding.Default, the same
                // encoding used to write it back.
                string strContent = strRead.ReadToEnd();
                strRead.Dispose();

                string srcFolder = Path.GetFileNameWithoutExtension(fileOut) + "_files";
                string fullSrcFolder = Path.Combine(Path.GetDirectoryName(fileOut), srcFolder);
                string spath = this.Properties.GetPropertyValue("ImagesOutPath");
                if (string.IsNullOrEmpty(spath))
                {
                    // if User not add a value, a remap is require, now source folder: fullSrcFolder
                    this.Properties.Add(
                            "ImagesOutPath",
                            new Property(fullSrcFolder,
                                Property.ValueType.Folder,
                                Localizer.Desc_ImagesOutPath));

                    // e.g. "out_files/image001.png" inside quotes becomes "image001.png".
                    strContent = strContent.Replace("\"" + srcFolder + "/", "\"");
                }
                else
                {
                    // Word creates no image folder for a document without pictures.
                    string[] arr_files = Directory.Exists(fullSrcFolder) ? Directory.GetFiles(fullSrcFolder) : new string[0];
                    if (arr_files.Length > 0)
                    {
                        Directory.CreateDirectory(spath);
                        foreach (string sfile in arr_files)
                        {
                            // Step 2: Move/ Copy Image files to New folder
                            string new_img = Path.Combine(spath, Path.GetFileName(sfile));
                            // A file of the same name already in the target folder is replaced.
                            if (File.Exists(new_img))
                            {
                                File.Delete(new_img);
                            }
                            File.Move(sfile, new_img);
                        }
                        // Step 3: delete the original folder
                        Directory.Delete(fullSrcFolder, true);

                        // Step 4: Remap Image folder string
                        // removal of src mapping, previous is srcFolder
                        strContent = strContent.Replace("\"" + srcFolder + "/", "\"");
                    }
                }

                // Step 5: Write out the html content in place of the old
                is_data_out.SetLength(0);
                // The stream has been truncated to zero length, so a shorter rewritten text leaves
                // no old bytes behind. Closing the writer also closes the stream before the using
                // block disposes it.
                StreamWriter strWrite = new StreamWriter(is_data_out, Encoding.Default);
                strWrite.Write(strContent);
                strWrite.Flush();
                strWrite.Close();
                strWrite.Dispose();
            }
        }

        /// <summary>
        /// Maps a target extension to Word's save format. docx, pdf and xps map only from Word 12,
        /// and any other value, including "xps" on an older Word, throws ArgumentException; "txt"
        /// saves text with line breaks.
        /// </summary>
        private WdSaveFormat StrToFormat(string format)
        {
            if ("doc" == format)
            {
                return WdSaveFormat.wdFormatDocument;
            }
            else if ("txt" == format)
            {
                return WdSaveFormat.wdFormatTextLineBreaks;
            }
            else if ("rtf" == format)
            {
                return WdSaveFormat.wdFormatRTF;
            }
            else if ("html" == format)
            {
                return WdSaveFormat.wdFormatFilteredHTML;
            }
            else if ("mht" == format)
            {
                return WdSaveFormat.wdFormatWebArchive;
            }
            else if (HelperWord.WordVersion >= 12.0f)
            {
                #region >=12.0

                if ("docx" == format)
                {
                    return WdSaveFormat.wdFormatDocumentDefault;
                }
                else if ("pdf" == format)
                {
                    return WdSaveFormat.wdFormatPDF;
                }
                else if ("xps" == format)
                {
                    return WdSaveFormat.wdFormatXPS;
                }
                #endregion >=12.0
            }
            throw new ArgumentException("Error: format " + format.ToUpper() + " is not supported");
        }
        #endregion
    }
}
