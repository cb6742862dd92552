/*
 * Repository for PST output that keeps the SingleDataDocumentRepository storage path for each item
 * but replaces the commit step with one that does nothing.
 */
using System;
using System.Collections.Generic;
using Zaltenor.SmartFormats.Actions;

namespace Zaltenor.Export.Repositories
{
    internal class PSTRepository : SingleDataDocumentRepository
    {
        public PSTRepository(ExportProfile profile, ExportManager exportManager)
            : base(profile, exportManager)
        {
        }

        public override string Store(string place, IExportData data, bool processAttachment = false, IExporter exporter = null)
        {
            return base.Store(place, data, processAttachment, exporter);
        }

        /// <summary>
        /// The body is empty and base Commit is not called, so attachmentFiles, maxExportTime and
        /// cleanUp are left as given.
        /// </summary>
        public override void Commit(bool processAttachment, List<FileData> attachmentFiles, ref DateTime maxExportTime, bool cleanUp, int exportTimeout = 0)
        {
        }
    }
}
