/*
 * Kinds of scrum poker card: a numeric value, a question, or a coffee break.
 */
namespace ScrumTable.UI.ViewModel
{
    public enum ScrumPokerCardType
    {
        Number,
        Question,
        CoffeeBreak
    }
}
