/*
 * Four license states, declared in order: permanent, evaluation, expired, missing.
 */
namespace MessageViewer.License
{
    public enum LicType { Permanent, Evaluation, Expired, Missing };
}
