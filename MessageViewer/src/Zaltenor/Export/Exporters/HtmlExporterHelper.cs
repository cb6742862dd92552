using System.IO;
using MimeKit;

namespace Zaltenor.Export.Exporters
{
    public class HtmlExporterHelper
    {
        /// <summary>Writes the HTML part of a web archive (.mht) as an HTML file.</summary>
        public void MHT2HTML(string mhtPath, string htmlPath)
        {
            MimeMessage archive = MimeMessage.Load(mhtPath);
            File.WriteAllText(htmlPath, archive.HtmlBody ?? string.Empty);
        }
    }
}
