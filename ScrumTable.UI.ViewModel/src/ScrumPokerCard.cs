using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;

namespace ScrumTable.UI.ViewModel
{
    /// <summary>
    /// A card of the planning poker: a number of story points, the question card or the coffee
    /// break card.
    /// </summary>
    public class ScrumPokerCard : INotifyPropertyChanged
    {
        private static readonly double[] Numbers = { 0, 0.5, 1, 2, 3, 5, 8, 13, 20, 40, 100 };
        private static readonly Brush[] Colors = { Brushes.LightGray, Brushes.LightYellow, Brushes.Khaki, Brushes.Gold, Brushes.Orange, Brushes.DarkOrange, Brushes.Coral, Brushes.Tomato, Brushes.OrangeRed, Brushes.Red, Brushes.DarkRed, Brushes.LightBlue, Brushes.SaddleBrown };
        private bool _isHidden;

        /// <summary>
        /// An empty place for a card on the table.
        /// </summary>
        public ScrumPokerCard()
        {
            IsDummyCard = true;
            IdentityTagValue = -1;
        }

        public ScrumPokerCard(ScrumPokerCardType cardType, double value)
        {
            CardType = cardType;
            Value = value;
            IdentityTagValue = (cardType == ScrumPokerCardType.Number) ? System.Array.IndexOf(Numbers, value) : Numbers.Length + (int)cardType - 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The tag value of the card, which is its place in the deck.</summary>
        public long IdentityTagValue { get; private set; }

        /// <summary>Whether the card only keeps a place free on the table.</summary>
        public bool IsDummyCard { get; set; }

        /// <summary>Whether the card lies face down.</summary>
        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsHidden"));
                }
            }
        }

        /// <summary>How many of the card lie on the table.</summary>
        public int Count { get; set; }

        /// <summary>The story points of the card; the question and coffee cards count as none.</summary>
        public double Number
        {
            get { return (CardType == ScrumPokerCardType.Number) ? Value : 0; }
        }

        /// <summary>The colour of the card, warmer with more points.</summary>
        public Brush Color
        {
            get { return (IdentityTagValue < 0) ? Brushes.Transparent : Colors[IdentityTagValue % Colors.Length]; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ScrumPokerCard;
            return other != null && !IsDummyCard && !other.IsDummyCard && other.IdentityTagValue == IdentityTagValue;
        }

        public override int GetHashCode()
        {
            return IdentityTagValue.GetHashCode();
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
