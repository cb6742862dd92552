using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zaltenor.SmartFormats;
using Zaltenor.Toys;
using Zaltenor.Mail;

using Zaltenor.Export.Repositories;
using Zaltenor.Export.Extensions;

namespace Zaltenor.Export.Repositories
{
	/// <summary>
	/// Merges every exported message into one docx: each stored file is recorded on its node of the
	/// shared accumulator list, and runs of neighbouring ready nodes are combined pairwise until
	/// one file remains.
	/// </summary>
	class SingleDocRepository : BaseSingleRepository
	{
		public SingleDocRepository(ExportProfile profile, ExportManager exportManager, AccumulatorFilesInfo accumFilesInfo)
			: base(profile, exportManager, accumFilesInfo)
		{
			shouldCleanup = false;
		}

		protected override void SetExtension()
		{
			extension = "docx";
		}

		public override string Store(string place, IExportData data, bool processAttachment = false, IExporter exporter = null)
		{
			return base.Store(place, data, processAttachment, exporter);
		}

		public override void Commit(bool processAttachment, List<FileData> attachmentFiles, ref DateTime maxExportTime, bool cleanUp, int exportTimeout = 0)
		{
			try
			{
				// cleanUp is forced to false so the base class keeps the stored file, which is
				// still needed as an input to the merge below.
				base.Commit(processAttachment, attachmentFiles, ref maxExportTime, false, exportTimeout);
				LinkedListNode<AccumulatorTempFileInfo> cur;
				try
				{
					// The node is matched on both Filename and EntryId; if none matches, cur is
					// null, the next line throws, and that is reported as "Cannot find file node".
					cur = _accumFilesInfo.filesList.EnumerateNodes().Where(x => x.Value.MailItem.Header.Filename == currentData.Item.Header.Filename
													  && x.Value.MailItem.Header.EntryId == currentData.Item.Header.EntryId).FirstOrDefault();
					cur.Value.FilePath = currentFileName;
					LinkedListNode<AccumulatorTempFileInfo> next = null;
					var bAllSucceed = false;
					// Each pass merges the run of ready, non-busy nodes around cur and continues
					// from its end node; the loop stops once that run shrinks to cur alone.
					do
					{
						bAllSucceed = ProcessAvailableFiles(cur, out next);
						cur = next;
					}
					while (bAllSucceed);
				}
				catch (Exception e)
				{
					throw new ErrorException("Cannot find file node", e);
				}
			}
			finally
			{
				CleanUp();
			}
		}

		public override void Finish()
		{
			// Nodes of messages whose export failed keep an empty path and split the list; they
			// are dropped, and the files left are merged into one node.
			foreach (var node in _accumFilesInfo.filesList.EnumerateNodes().Where(x => string.IsNullOrEmpty(x.Value.FilePath)).ToList())
				_accumFilesInfo.filesList.Remove(node);
			if (_accumFilesInfo.filesList.Count > 0)
			{
				ProcessAvailableFiles(_accumFilesInfo.filesList.First, out _);
				// The merges have left one node, whose file holds the combined document.
				System.IO.File.Copy(_accumFilesInfo.filesList.ElementAt(0).FilePath, this.SingleFile, true);
			}
			base.Finish();
		}

		bool ProcessAvailableFiles(LinkedListNode<AccumulatorTempFileInfo> inFileInfo, out LinkedListNode<AccumulatorTempFileInfo> endMarker)
		{
			// The run extends both ways over nodes that have a file path and are not busy; nodes
			// still waiting for their export (empty path) or being merged mark its edges.
			var startMarker = FindBoundary(inFileInfo, false);
			endMarker = FindBoundary(inFileInfo, true);
			if(startMarker == endMarker)
			{
				//nothing to process
				return false;
			}

			MarkFilesBusy(startMarker, endMarker);

			CombineAvailableFiles(startMarker, endMarker);

			// Only the end node stays in the list, holding the merged file, so it is released for
			// later merges.
			endMarker.Value.Busy = false;

			return true;
		}

		void CombineAvailableFiles(LinkedListNode<AccumulatorTempFileInfo> startMarker, LinkedListNode<AccumulatorTempFileInfo> endMarker)
		{
			var curNode = startMarker;

			//we need to combine everything between but not including endMarker
			// Each step combines the current file into the next node's file and drops the current
			// node, so the merged result moves forward until it reaches endMarker.
			while(curNode != endMarker)
			{
				//new temp file name
				//combine them in procBuff
				var procBuff = System.IO.Path.Combine(_accumulatorTmpDir, System.Guid.NewGuid().ToString() + "." + extension);
				var doc1 = curNode.Value.FilePath;
				var doc2 = curNode.Next.Value.FilePath;

				// If either file is missing, nothing is combined and the node is still removed, so
				// its content is left out of the result.
				if (System.IO.File.Exists(doc1) && System.IO.File.Exists(doc2))
				{
					accumulator.Combine(doc1, doc2, procBuff);

					//delete original infiles
					System.IO.File.Delete(doc1);
					System.IO.File.Delete(doc2);

					curNode.Next.Value.FilePath = procBuff;
				}

				curNode = curNode.Next;
				// Removing the node leaves curNode pointing at what was its Next.
				_accumFilesInfo.filesList.Remove(curNode.Previous);

			}
		}

		void MarkFilesBusy(LinkedListNode<AccumulatorTempFileInfo> startMarker, LinkedListNode<AccumulatorTempFileInfo> endMarker)
		{
			var curNode = startMarker;
			//mark all nodes inside as busy
			do
			{
				curNode.Value.Busy = true;
				curNode = curNode.Next;
			}
			while (curNode != endMarker);
			//mark endMarker as busy
			endMarker.Value.Busy = true;
		}

		LinkedListNode<AccumulatorTempFileInfo> FindBoundary(LinkedListNode<AccumulatorTempFileInfo> fileInfo, bool next)
		{
			var curNode = fileInfo;
			// Walks from fileInfo toward Next or Previous and returns the last qualifying node, or
			// fileInfo itself when its neighbour does not qualify.
			while (true)
			{
				var nextNode = next ? curNode.Next : curNode.Previous;
				if (nextNode != null && !string.IsNullOrEmpty(nextNode.Value.FilePath) && !nextNode.Value.Busy)
				{
					curNode = nextNode;
					continue;
				}

				break;
			}

			return curNode;
		}
	}
}
