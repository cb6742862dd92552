/*
 * Appends every processed mail item to one mbox file whose path comes from the repository in Init.
 * Init creates the file, and the first ProcessItem call wraps it in a code page 1252 writer. Each
 * message gets a "From " separator line, then its EML text copied line by line with "From " lines
 * escaped, then a blank line. EML copies go through a temp folder created in the constructor.
 * Finish closes the output, deletes that folder and can zip the result. Init must run before
 * ProcessItem, or items are skipped.
 */
using System;
using System.Text;
using System.IO;

namespace Zaltenor.Export.Exporters
{
	/// <summary>
	/// MBox exporter
	/// </summary>
	internal class MboxExporter : SimpleExporter
	{
		/// <summary>
		/// Opened by Init; stays null if Init fails or is never called.
		/// </summary>
		private FileStream fstream_to = null;
		private StreamWriter stream_writer = null;
		/// <summary>
		/// Stays empty unless Init succeeds, so Finish zips only a file that was really created.
		/// </summary>
		private string file_name = string.Empty;
		private void _CreateWriter(string path)
		{
			fstream_to = File.Create(path);
		}

		private void _CreateStream(Encoding encoding)
		{
			if (fstream_to != null)
			{
				stream_writer = new StreamWriter(fstream_to, encoding);
			}
		}

		/// <summary>
		/// Flushes and closes the writer before disposing the underlying stream, then removes the
		/// temp folder and ignores any error from that.
		/// </summary>
		private void _DestroyOutput()
		{
			if (stream_writer != null)
			{
				stream_writer.Flush();
				stream_writer.Close();
				stream_writer.Dispose();
				stream_writer = null;
			}
			if (fstream_to != null)
			{
				fstream_to.Dispose();
				fstream_to = null;
			}

			if (!string.IsNullOrEmpty(tmpdir))
			{
				try
				{
					Directory.Delete(tmpdir, true);
				}
				catch { }
			}
		}

		/// <summary>
		/// Static, so ProcessItem calls on all MboxExporter instances run one at a time.
		/// </summary>
		static object processItemLocker = new object();

		string tmpdir = string.Empty;

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="profile"></param>
		/// <param name="dateFormat"></param>
		public MboxExporter(ExportProfile profile, string dateFormat)
			: base(profile, dateFormat)
		{
			// Holds the per-message EML files written in ProcessItem.
			tmpdir = Toys.TempFolder.CreateFolder();
		}

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="irep"></param>
		/// <returns></returns>
		public override bool Init(IRepository irep)
		{
			bool ret = true;

			// A null path means no destination, so Init returns false and opens no file.
			string path = irep.Store(null, null, false, null);
			if (path == null)
			{
				ret = false;
			}
			else
			{
				ret = EnsureDestinationDirectory(path);
				if(ret)
				{
					// The file is created here, but the writer is created only on the first
					// message.
					_CreateWriter(path);
					file_name = path;
				}
			}

			return ret;
		}

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public override IExportData ProcessItem(Mail.IMailItem item, DateTime maxExportTime)
		{
			lock (processItemLocker)
			{
				try
				{
					// The separator uses the sender address, or "-" when there is no From, and the
					// UTC submit time formatted with the invariant culture.
					string txt = "From " + (item.Header.From?.Address ?? "-") + " " + item.Header.SubmitTimeUTC.ToString("ddd MMM d HH:mm:ss yyyy", System.Globalization.CultureInfo.InvariantCulture);
					if (stream_writer == null)
					{
						// Writer is created lazily on the first message, in code page 1252 like the
						// reader below, so every byte of the messages is written back unchanged.
						_CreateStream(Encoding.GetEncoding(1252));
					}
					// Without an open file the writer stays null, and the item is skipped without
					// error.
					if (stream_writer != null)
					{
						stream_writer.WriteLine(txt);

						// A GUID in "N" format (32 hex digits, no dashes) gives each message its
						// own temp name.
						string fileName = Path.Combine(tmpdir, Guid.NewGuid().ToString("N") + ".eml");
						item.SaveToEML(fileName);

						using (Stream file = new FileStream(fileName, FileMode.Open))
						{
							using (StreamReader fileReader = new StreamReader(file, Encoding.GetEncoding(1252)))
							{
								while (!fileReader.EndOfStream)
								{
									string line = fileReader.ReadLine();
									// Any line that starts with "From " in any case gets a ">"
									// prefix, so it cannot be read as a message boundary. For
									// example, "from here" becomes ">from here".
									if (line.StartsWith("From ", StringComparison.InvariantCultureIgnoreCase))
									{
										line = ">" + line;
									}
									stream_writer.WriteLine(line);
								}
							}
						}
						// Failures here are ignored, because the whole temp folder is removed in
						// _DestroyOutput.
						try
						{
							File.Delete(fileName);
						}catch (Exception){ }
						// The blank line separates this message from the next "From " line.
						stream_writer.Write(Environment.NewLine);

						stream_writer.Flush();

					}
				}
				catch (Exception e)
				{
					// Lines already written for this item stay in the file.
					throw new ExportItemException("MboxExporter.ProcessItem()", e);
				}
			}

			// Output goes only to the shared file, so there is no per-item data to return.
			return null;
		}

		/// <summary>
		/// for internal use
		/// </summary>
		/// <param name="irep"></param>
		public override void Finish(IRepository irep)
		{
			_DestroyOutput();

			// The output is closed first, so the zip holds the complete file. The zip is named
			// path + ".zip", sits in the same folder and contains only the mbox file.
			if (Profile.ZipTarget && !string.IsNullOrEmpty(file_name))
			{
				string[] entriesToZipList = new string[] { Path.GetFileName(file_name) };
				exportHelper.ZipTarget(Profile, file_name + ".zip", Path.GetDirectoryName(file_name), entriesToZipList);
			}
		}
	}

}
