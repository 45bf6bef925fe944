/*
 * Three choices for where a stroke sits: Middle, Inside or Outside.
 */
namespace ZalvaTix.Controls
{
    public enum StrokeMode
    {
        Middle, Inside, Outside
    }
}
