/*
 * Copies mail items into one destination PST file through the Redemption library. Init logs a
 * destination session onto the target PST. ProcessItem then sends each item down one of three
 * paths. PST items are copied from their source store, MSG files are copied straight in, and other
 * formats are first written to a temporary file and then loaded. Every path ends with the message
 * in a destination folder, which is found by path or created. A second session holds one source
 * PST at a time, and FinishDocument logs both sessions off.
 */
using Zaltenor.Export.Repositories;
using Zaltenor.Mail;
using Zaltenor.MailDex.Lib.PST.Messaging;
using Zaltenor.MailDex.Lib.Util;
using Zaltenor.Toys;
using Zaltenor.MV.Mail;
using Redemption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Zaltenor.Export.Exporters
{
    /// <summary>
    /// One instance holds two live sessions, so Init must run before ProcessItem and FinishDocument
    /// must run after the last item.
    /// </summary>
    public class PSTExporter : IExporter, ICloneable, IDisposable,IFinishableDocumentExporter
    {
        private readonly ExportProfile profile;
        private IRepository _repository;
        private RDOSession _rdoSessionDest;
        private RDOSession _rdoSessionSource;
        private RDOPstStore _destinationRDOPstStore;
        private const string SINGLE_MAIL_DEST_FOLDER_PREFIX = "/ROOT/MailDex_export";
        /// <summary>
        /// Init replaces this with the prefix plus a timestamp, so each run fills its own folder.
        /// </summary>
        private string _singleMailDestFolder = SINGLE_MAIL_DEST_FOLDER_PREFIX;

        public ExportProfile Profile
        {
            get { return profile; }
        }

        /// <summary>
        /// True for every attachment policy except DoNotExport.
        /// </summary>
        public virtual bool SaveAttachments
        {
            get
            {
                if (profile.AttachmentPolicy == ExportAttachmentAction.DoNotExport)
                    return false;
                return true;
            }
        }

        private string dateFormat = "MM/DD/YYYY  hh:mm:ss";
        public string DateFormat
        {
            get { return dateFormat; }
            set { dateFormat = value; }
        }
        private bool showLocalTime = true;
        public bool ShowLocalTime { get => showLocalTime; set => showLocalTime = value; }
        internal ExportHelper exportHelper = new ExportHelper();
        /// <summary>
        /// The source store the source session is logged onto, kept so that consecutive items from
        /// the same PST reuse one logon.
        /// </summary>
        private RDOPstStore _lastStore;

        public PSTExporter(ExportProfile profile, string dateFormat)
        {
            this.profile = profile;
            DateFormat = dateFormat;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so a clone shares this instance's sessions, stores
        /// and helper.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public void Commit(string path, IMailItem item, List<FileData> storedFiles)
        {
          
         
        }

        public void Finish(IRepository irep)
        {
        }

        /// <summary>
        /// Returns true on success; otherwise it throws and never returns false.
        /// </summary>
        public bool Init(IRepository irep)
        {
            try
            {
                // The stamp has 14 digits, so two Init calls within the same second give the same
                // folder name.
                _singleMailDestFolder = $"{SINGLE_MAIL_DEST_FOLDER_PREFIX}_{DateTime.Now.ToString("yyyyMMddHHmmss")}";
                _repository = irep;
                // The repository must be a FolderRepository; any other type throws here and is
                // wrapped by the catch below. SingleFile is the destination PST path.
                var file = ((FolderRepository)_repository).SingleFile;
                _rdoSessionDest = RedemptionLoader.new_RDOSession(); 
                // The source session is separate so that switching source PSTs, which logs it off,
                // leaves the destination store open.
                _rdoSessionSource = RedemptionLoader.new_RDOSession(); 
                _destinationRDOPstStore = LogonToStore(file, _rdoSessionDest);
                return true;
            }
            catch (Exception e)
            {
                // Any failure here, including a bad target path, is reported as Outlook not being
                // installed, with the real error as its inner exception.
                throw new OutlookNotInstalledException(Localizer.EM_ErrorOutlookNotInstalled, e);
            }

        }

        /// <summary>
        /// Asks the shared reader manager to let go of its readers on this path before Redemption
        /// logs onto the same file.
        /// </summary>
        private void ReleaseSourcePST(string sourcePSTPath) {
            MailReaderManager.Instance.ReleaseReaders(sourcePSTPath);
        }
        /// <summary>
        /// Every failure is rethrown as ExportItemException, and the COM objects and temporary file
        /// are cleaned up in both the success and failure cases.
        /// </summary>
        public IExportData ProcessItem(IMailItem item, DateTime maxExportTime, bool processAttachment, ref List<FileData> attachmentFiles)
        {
            RDOFolder2 destFolder = null;
            string tempMsgFile = null;
            RDOMail destMessage = null;
            try
            {
                if (item.Header.SourceFormat == MailFileFormat.PST)
                {
                    ReleaseSourcePST(item.Header.SourcePath);
                    GetOrCreateSourceStore(item.Header.SourcePath);
                    destMessage = _rdoSessionSource.GetMessageFromID(item.Header.EntryId) as RDOMail;
                    // PST items are assumed to be MessageMailItem; the message keeps its original
                    // folder path in the destination store.
                    destFolder = FindOrCreateDestFolder((item as MessageMailItem).Msg.Folder.Path, _destinationRDOPstStore);
                    destMessage.CopyTo(destFolder);
                }
                else if (item.Header.SourceFormat == MailFileFormat.MSG)
                {

                    // MSG files have no folder of their own, so they all go into this run's
                    // timestamped folder.
                    destMessage = _rdoSessionDest.GetMessageFromMsgFile(item.Header.SourcePath, false);
                    destFolder = FindOrCreateDestFolder(_singleMailDestFolder, _destinationRDOPstStore);
                    destMessage.CopyTo(destFolder);
                }
                else
                {

                    

                    // Remaining formats take their folder from the message, trimmed so that it
                    // starts at IPM_SUBTREE when that segment appears.
                    string destFolderPath = fixTheOstInternalPath((item as MessageMailItem).Msg.Folder.Path);

                    tempMsgFile = Path.Combine(TempFolder.CreateFolder(), Path.GetRandomFileName());
                    MessageMailItem msgMailItem = item as MessageMailItem;

                    // In this branch OFT and MBOX items are written as .msg and every other format
                    // as .eml.
                    string extension = item.Header.SourceFormat == MailFileFormat.MSG || item.Header.SourceFormat == MailFileFormat.OFT ||
                        item.Header.SourceFormat == MailFileFormat.MBOX ? ".msg" : ".eml";
                    using (Stream destStream = new FileStream(tempMsgFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        msgMailItem.Save(destStream, extension);
                    }
                    // An empty path, or one that is only a separator, falls back to the
                    // timestamped folder.
                    destFolder = FindOrCreateDestFolder(string.IsNullOrWhiteSpace(destFolderPath) || destFolderPath == "/" || destFolderPath == "\\" ? 
                        _singleMailDestFolder : destFolderPath, _destinationRDOPstStore);

                    if (extension == ".msg")
                    {
                        destMessage = _rdoSessionDest.GetMessageFromMsgFile(tempMsgFile, false);
                        destMessage.CopyTo(destFolder);
                    }
                    else
                    {
                        RDOItems coll = destFolder.Items as RDOItems;
                        destMessage = coll.Add() as RDOMail;
                        // This creates a *sent* message filled out with MIME data from
                        // the message file. It's used to import an externally built MIME
                        // message to Outlook.
                        //
                        // For details, see http://www.interoperabilitybridges.com/redemption-library/docs/en/c_rdoitem_import.html
                        destMessage.Import(tempMsgFile, rdoSaveAsType.olRFC822);
                        // Set sent status.
                        destMessage.Sent = true;
                        // Save the message.
                        destMessage.Save();
                    }



                }
                return new PSTExportData();
            }
            catch (Exception ex)
            {
                throw new ExportItemException("Exporting message failed.", ex);
            }
            finally
            {
                // Both objects are released explicitly so that no COM reference stays open on the
                // stores between items.
                if (destFolder != null)
                {
                    Marshal.ReleaseComObject(destFolder);
                    destFolder = null;
          
                }
                if (destMessage != null)
                {
                    Marshal.ReleaseComObject(destMessage);
                    destMessage = null;
          
                }
                // The temporary file is deleted even after a failed import.
                if (!string.IsNullOrWhiteSpace(tempMsgFile))
                {
                    var fi = new FileInfo(tempMsgFile);
                    if (fi.Exists)
                        fi.Delete();
                }
            }
        }
        /// <summary>
        /// For "/Top/IPM_SUBTREE/Inbox", LastIndexOf finds the segment and the -1 keeps the
        /// separator before it, giving "/IPM_SUBTREE/Inbox". A path without IPM_SUBTREE is returned
        /// unchanged.
        /// </summary>
        private string fixTheOstInternalPath(string internalPath)
        {
            string output = internalPath;
            if (internalPath.ToUpper().Contains("IPM_SUBTREE"))
                output = internalPath.Substring(internalPath.ToUpper().LastIndexOf("IPM_SUBTREE") - 1);
            return output;
        }
        /// <summary>
        /// Only one source PST is open at a time. If items alternate between two PSTs, each switch
        /// logs off and logs on again.
        /// </summary>
        private RDOPstStore GetOrCreateSourceStore(string storePath)
        {


            RDOPstStore store = null;
            // Store paths are compared case-insensitively.
            // A logged-off session (after FinishDocument, or a new one from Init) holds no store.
            if (_lastStore != null && _rdoSessionSource.LoggedOn && _lastStore.PstPath.ToLower() == storePath.ToLower())
                return _lastStore;
            if (_rdoSessionSource != null && _rdoSessionSource.LoggedOn)
            {
                _rdoSessionSource.Logoff();
            }
            store = LogonToStore(storePath, _rdoSessionSource);
            _lastStore = store;
            return store;
        }

        /// <summary>
        /// Missing.Value fills the optional COM parameters with their defaults.
        /// </summary>
        private RDOPstStore LogonToStore(string pstPath, RDOSession rdoSession)
        {

            return rdoSession.LogonPstStore(pstPath, Missing.Value, Missing.Value, Missing.Value, Missing.Value) as RDOPstStore;
        }
        /// <summary>
        /// It first looks up the whole path. On a miss, it walks the path from the IPM root one
        /// segment at a time, reusing folders that match and adding the ones that don't. For
        /// "/IPM_SUBTREE/Inbox", the prefix "/IPM_SUBTREE" reduces to an empty path during
        /// matching, because the first segment is dropped.
        /// </summary>
        private RDOFolder2 FindOrCreateDestFolder(string folderPath, RDOPstStore store)
        {
            RDOFolder2 destFolder = null, newFolder = null;
            destFolder = FindDestFolder(folderPath, store);
            if (destFolder == null)
            {
                // The split here uses only '/', while matching accepts both '/' and '\'.
                string[] folderNameParts = folderPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                newFolder = store.IPMRootFolder as RDOFolder2;
                StringBuilder folderFullPath = new StringBuilder();
                foreach (string folderName in folderNameParts)
                {
                    folderFullPath.Append("/");
                    folderFullPath.Append(folderName);
                    destFolder = FindDestFolder(folderFullPath.ToString(), store);
                    if (destFolder == null)
                    {
                        // New folders are created with the Inbox default folder type.
                        newFolder = (newFolder.Folders.Add(folderName, rdoDefaultFolders.olFolderInbox)) as RDOFolder2;
                    }
                    else
                    {
                        newFolder = destFolder;
                    }

                }
                return newFolder;
            }
            else
            {
                return destFolder;
            }
        }

        /// <summary>
        /// Searches depth-first from the IPM root with an explicit stack, returning the first
        /// folder whose path matches, or null.
        /// </summary>
        private RDOFolder2 FindDestFolder(string folderPath, RDOPstStore store)
        {
            RDOFolders subFolders = null;
            RDOFolder folderItem = null;
            RDOFolder IPMRoot = store.IPMRootFolder;
            try
            {
                Stack<RDOFolder> folderStack = new Stack<RDOFolder>();
                folderStack.Push(IPMRoot);
                while (folderStack.Count > 0)
                {
                    RDOFolder2 currentFolder = folderStack.Pop() as RDOFolder2;
                    if (MailFolderPathMatch(folderPath, currentFolder))
                    {
                        // Not released here, because the caller owns the returned folder and
                        // releases it in ProcessItem's finally. The folders still queued are.
                        while (folderStack.Count > 0)
                            Marshal.ReleaseComObject(folderStack.Pop());
                        return currentFolder;
                    }
                    subFolders = currentFolder.Folders;
                    // Redemption folder collections are indexed from 1.
                    for (int i = 1; i <= subFolders.Count; i++)
                    {
                        folderItem = subFolders[i];
                        folderStack.Push(folderItem);
                    }
                    Marshal.ReleaseComObject(currentFolder);
                    currentFolder = null;
                    Marshal.ReleaseComObject(subFolders);
                    subFolders = null;

                }
                return null;
            }
            finally
            {
                if (subFolders != null)
                {
                    Marshal.ReleaseComObject(subFolders);
                    subFolders = null;
                }

            }
        }


        /// <summary>
        /// Drops the first segment of each path and compares the rest without regard to case, with
        /// either slash as separator. "/IPM_SUBTREE/Inbox" and "\Top of Personal Folders\Inbox"
        /// both reduce to "Inbox" and match.
        /// </summary>
        private bool MailFolderPathMatch(string sourceFolderPath, RDOFolder2 destFolder)
        {
            var sourcePathParts = sourceFolderPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var destPathParts = destFolder.FolderPath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            var sourceStrPath = String.Join("/", sourcePathParts.Skip(1));
            var destStrPath = String.Join("/", destPathParts.Skip(1));
            return sourceStrPath.ToLower() == destStrPath.ToLower();
        }
        public void SaveAttachmentsInfo(List<FileData> storedFiles, IMailItem item)
        {
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only sets the flag; the sessions are released by FinishDocument.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }
        #endregion

        /// <summary>
        /// After this, GetOrCreateSourceStore sees a logged-off session and logs on again.
        /// </summary>
        public void FinishDocument()
        {
            if (_rdoSessionDest.LoggedOn)
            {
                _rdoSessionDest.Logoff();
            }
            if (_rdoSessionSource.LoggedOn)
            {
                _rdoSessionSource.Logoff();
            }
        }
    }
}
