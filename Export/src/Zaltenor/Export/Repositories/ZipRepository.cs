/*
 * Collects exported files in a temporary folder and packs them into one ZIP archive when the
 * export finishes. InitRootFolder creates that folder and takes the archive path from the
 * profile's ZipFile property, opening a save dialog when the property is empty. Finish then runs a
 * zip converter over every file in the folder, subfolders included, saves the result to that path
 * and deletes the folder.
 */
using System;
using System.Windows.Forms;
using Zaltenor.Toys;
using Zaltenor.SmartFormats;

namespace Zaltenor.Export.Repositories
{
	class ZipRepository : FolderRepository
	{
		string zipFile = String.Empty;


        public ZipRepository(ExportProfile profile, ExportManager exportManager)
            : base(profile, exportManager)
        {
        }

		protected override void InitRootFolder()
		{
			rootFolder = TempFolder.CreateFolder();

			zipFile = Profile.StoreProperties.GetPropertyValue("ZipFile");
			if (String.IsNullOrEmpty(zipFile))
			{
				SaveFileDialog sfd = new SaveFileDialog();
				sfd.Title = Localizer.Zip_SaveDialogTitle;
				sfd.Filter = Localizer.Zip_SaveDialogFilter;
				sfd.DefaultExt = ".zip";

				if (DialogResult.OK == ShowModalDialog(sfd))
				{
					zipFile = sfd.FileName;
				}
				else
				{
					// Cancelling the dialog stops the export with a CancelException.
					throw new CancelException(
                        Localizer.Zip_SaveDialogCanceled);
				}

				if (String.IsNullOrEmpty(zipFile))
				{
					throw new ExportException(
                        Localizer.Zip_ErrorEmptyName);
				}

			}
		}

		public override void Finish()
		{
			using (IConverter zipConv = new Zaltenor.SmartFormats.Factory().GetConverter("*","zip"))
			{
				if (zipConv == null)
				{
					throw new ExportItemException(
                        Localizer.Zip_ErrorInitZipComponent);
				}

				zipConv.Properties.SetPropertyValue("BasePath", rootFolder);
				// A single "*" entry together with ProcessSubfolders set to true selects all files
				// under the root folder.
				zipConv.Properties.SetPropertyValue("FileList", Property.ArrayToValueString(new[] { "*" }));
				zipConv.Properties.SetPropertyValue("ProcessSubfolders", true.ToString());
			    
               // The profile's store properties are added after the three settings above.
               zipConv.Properties.Add(Profile.StoreProperties);
			    
               using (IConvData cd = zipConv.Convert(null, DateTime.MaxValue))
				{

					if (cd == null)
					{
						throw new ExportException("Error during saving to ZIP Store: conv data is null");
					}

					cd.Save(zipFile);

					// The temporary folder is deleted only after the archive has been saved.
					System.IO.Directory.Delete(rootFolder, true);
				}
			}
		}
	}
}
