/*
 * Lists the two placement choices, Inside and Outside, that adorner code can select.
 */
namespace AdornedControl
{
    public enum AdornerPlacement
    {
        Inside,
        Outside
    }
}
