/*
 * Wraps the base single-data-document repository, adding only a constructor that forwards its
 * arguments.
 */
namespace Export.Repositories
{
    class SingleDataDocumentRepositoryAdapter : Zaltenor.Export.Repositories.SingleDataDocumentRepository
    {
        /// <summary>
        /// Profile and manager pass unchanged to the base constructor.
        /// </summary>
        public SingleDataDocumentRepositoryAdapter(Zaltenor.Export.ExportProfile profile, Zaltenor.Export.ExportManager manager) : base(profile, manager)
        {
        }

    }
}
