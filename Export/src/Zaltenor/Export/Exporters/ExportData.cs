/*
 * Defines the export data objects that exporters return and that are later written to a target
 * path. TextExportData collects a string and writes it in a chosen encoding, creating the
 * destination directory first. SimpleExportData copies the mail item's own source file. The XML,
 * CSV and PST types supply a fixed extension and either save nothing or inherit saving.
 * AttachmentsExportData makes the overload of Save that takes a list do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Zaltenor.Toys;
using Zaltenor.SmartFormats;
using Zaltenor.Mail;

namespace Zaltenor.Export.Exporters
{
	class XMLExportData : BaseExportData
	{
		string ext = ".xml";

		public XMLExportData(string ext = ".xml")
		{

		}

		public override void Save(string path)
		{
		}

		public override string FileExtension
		{
			get { return ext; }
		}

		public override bool SaveFileManually {get;set;}
	}

	class PSTExportData : BaseExportData
	{
		public override string FileExtension
		{
			get { return ext; }
		}

		string ext = ".pst";

		public PSTExportData()
		{
		}

	}

	class CSVExportData : BaseExportData
	{
		string ext = ".csv";

		public CSVExportData(string ext = ".csv")
		{
		}

		public override void Save(string path)
		{
		}

		public override string FileExtension
		{
			get { return ext; }
		}

		public override bool SaveFileManually {get;set;}
	}

	class TextExportData : BaseExportData
	{
		string text;
		string ext = ".txt";
		/// <summary>
		/// UTF-8 unless the three-argument constructor supplies another encoding.
		/// </summary>
		Encoding enc = Encoding.UTF8;

		public TextExportData(string text)
		{
			this.text = text;
		}

		public TextExportData(string text, string ext)
		{
			this.text = text;
			this.ext = ext;
		}

		public TextExportData(string text, string ext, Encoding enc)
		{
			this.text = text;
			this.ext = ext;
			this.enc = enc;
		}

		public override bool SaveFileManually { get; set; }

		/// <summary>
		/// Appending joins strings, so each call copies the whole text built so far.
		/// </summary>
		public virtual void Append(string text)
		{
			this.text += text;
		}

		public override string FileExtension
		{
			get { return ext; }
		}

		public override void Save(string path)
		{
			EnsureDestinationDirectory(path);
			// File.Create replaces any existing file at the path.
			using (FileStream fs = File.Create(path))
			{
				using (StreamWriter sw = new StreamWriter(fs, enc))
				{
					sw.Write(text);
					sw.Flush();
					sw.Close();
				}
			}
		}
	}

	class AttachmentsExportData : SimpleExportData
	{
		public AttachmentsExportData(IMailItem item) : base(item)
		{
		}

		public override void Save(string path, List<string> outSavedFiles)
		{
			return;
		}
	}

    class SimpleExportData : BaseExportData
    {
        public SimpleExportData(IMailItem item)
        {
            this.Item = item;
        }

        public override string FileExtension
        {
            // The extension comes from the item's source path; C:\mail\a.msg gives ".msg".
            get { return Path.GetExtension(Item.Header.SourcePath); }
        }

        public override void Save(string path)
        {
            var helper = new SimpleExporterHelper();
            helper.assertLongPath(path);

            // A missing parent folder is created first, so the copy has a directory to write into.
            string parent = Path.GetDirectoryName(path);
            if (!Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }

            Item.CopyTo(path);
        }
    }
}
