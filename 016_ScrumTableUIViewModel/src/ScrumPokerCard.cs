using System.Collections.ObjectModel;
using System.Globalization;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// A card of the planning poker: a number of story points, the question card or the coffee
    /// break card.
    /// </summary>
    public class ScrumPokerCard
    {
        private static readonly double[] Numbers = { 0, 0.5, 1, 2, 3, 5, 8, 13, 20, 40, 100 };

        public ScrumPokerCard(ScrumPokerCardType cardType, double value)
        {
            CardType = cardType;
            Value = value;
        }

        public ScrumPokerCardType CardType { get; private set; }

        /// <summary>
        /// The story points of a number card.
        /// </summary>
        public double Value { get; private set; }

        public string Text
        {
            get
            {
                switch (CardType)
                {
                    case ScrumPokerCardType.Question:
                        return "?";
                    case ScrumPokerCardType.CoffeeBreak:
                        return "Coffee";
                    default:
                        return Value.ToString(CultureInfo.CurrentCulture);
                }
            }
        }

        /// <summary>
        /// The cards of the deck: the numbers, the question and the coffee break.
        /// </summary>
        public static ObservableCollection<ScrumPokerCard> CreateCardsForDomain()
        {
            ObservableCollection<ScrumPokerCard> cards = new ObservableCollection<ScrumPokerCard>();
            foreach (double number in Numbers)
            {
                cards.Add(new ScrumPokerCard(ScrumPokerCardType.Number, number));
            }
            cards.Add(new ScrumPokerCard(ScrumPokerCardType.Question, 0));
            cards.Add(new ScrumPokerCard(ScrumPokerCardType.CoffeeBreak, 0));
            return cards;
        }

        /// <summary>
        /// The card a tag value stands for: the cards of the deck in their order; null for a
        /// value no card has.
        /// </summary>
        public static ScrumPokerCard CreateForByteTagvalue(long tagValue)
        {
            ObservableCollection<ScrumPokerCard> cards = CreateCardsForDomain();
            return (tagValue >= 0 && tagValue < cards.Count) ? cards[(int)tagValue] : null;
        }
    }
}
