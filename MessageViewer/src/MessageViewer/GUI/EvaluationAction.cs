/*
 * Three outcomes of an evaluation choice: buy now, enter a key, or cancel.
 */
namespace MessageViewer.GUI
{
    public enum EvaluationAction
    {
        BuyNow,
        EnterKey,
        Cancel
    }
}
