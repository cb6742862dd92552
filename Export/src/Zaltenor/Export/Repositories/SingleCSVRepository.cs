/*
 * Single-document CSV repository that adds nothing to SingleDataDocumentRepository beyond its own
 * type.
 */
namespace Zaltenor.Export.Repositories
{
    internal class SingleCSVRepository : SingleDataDocumentRepository
    {
        public SingleCSVRepository(ExportProfile profile, ExportManager exportManager)
            : base(profile, exportManager)
        {
        }
    }
}
