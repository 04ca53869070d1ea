/*
 * Tracks physical poker cards placed on a Surface tag visualizer and turns a round of votes into a
 * story point. Touch enter and leave events for recognised tags of one series add, count or remove
 * entries in PlacedCards, which is padded with placeholder cards to at least eight entries. Real
 * cards start hidden; Expose reveals them and shows the deck card nearest their average, and
 * Replay clears them again. Choosing a revealed card or the average card writes its number as
 * story points to a UserStoryViewModel data context, or otherwise runs the SelectStoryPoint
 * command, and then closes the control with the quit animation.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using ScrumTable.UI.View.Command;
using ScrumTable.UI.View.Controls;
using ScrumTable.UI.View.Properties;
using ScrumTable.UI.View.WinTouch.Util;
using ScrumTable.UI.ViewModel;

#endregion

namespace ScrumTable.UI.View.WinTouch.UserControls.PlanningPoker
{
  public partial class PlanningPoker : ScrumUserControl, IDropUserControl
  {
    #region Private Properties

    /// <summary>
    /// Hide card series for scrum poker tags
    /// </summary>
    private const long ScrumPokerCardTagSeries = 0;

    #endregion

    #region Public Properties

    /// <summary>
    /// Each read pads the list through FillItems first, so bound lists always get at least eight
    /// entries.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<ScrumPokerCard> PlacedCards
    {
      get
      {
        FillItems();
        return _placedCards;
      }
    }

    public bool IsSurfaceMode { get; set; }

    /// <summary>
    /// Builds a new deck on every access, so OnExpose gets a separate collection from each of its
    /// two uses.
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<ScrumPokerCard> AllCards
    {
      get
      {
        return ScrumPokerCard.CreateCardsForDomain();
      }
    }    
    #endregion

    #region Private Fields

    /// <summary>
    /// Contains dummy cards as placeholders since binding is really bad on VisualizationTags
    /// </summary>
    private readonly System.Collections.ObjectModel.ObservableCollection<ScrumPokerCard> _placedCards = new System.Collections.ObjectModel.ObservableCollection<ScrumPokerCard>();

    #endregion

    public PlanningPoker()
    {
      // These run only when cards are added or removed. Expose is enabled while some real card is
      // still hidden, and Replay while some real card is revealed.
      _placedCards.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(
        (a, b) =>
        {
          this.ExposeButton.IsEnabled = _placedCards.Count(x => !x.IsDummyCard && x.IsHidden) > 0;
        });
      _placedCards.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(
        (a, b) =>
        {
          this.ReplayButton.IsEnabled = _placedCards.Count(x => !x.IsHidden && !x.IsDummyCard) > 0;
        });
      IsSurfaceMode = SurfaceUtil.IsSurfaceRunning();

      this.InitializeComponent();
      if (!IsSurfaceMode)
      {
        ScrumPokerCardsContainer.Margin = new Thickness(0, 20, 0, 0);
      }
      // Shifts the main grid left by two control widths plus 180 pixels; outside Surface mode
      // OnLoaded resets this margin to zero.
      Maingrid.Margin = new Thickness(-(ConfigManager.Config.ControlSize.X * 2 + 150 + 30), 0, 0, 0);

      CardTagVisualizer.TouchEnter += new EventHandler<TouchEventArgs>(OnContactEnter);
      CardTagVisualizer.TouchLeave += new EventHandler<TouchEventArgs>(OnContactLeave);

      CardTagVisualizer.VisualizationInitialized += new TagVisualizerEventHandler(OnCardVisualizationInitialized);
      this.Loaded += new RoutedEventHandler(OnLoaded);
    }

    /// <summary>
    /// Registers one visualization definition per tag value, so the visualizer can draw a
    /// ScrumPokerCardTag under that card. A value that already has a definition is skipped. At most
    /// one visual shows per value, and it fades after the tag has been lost for 1000 milliseconds.
    /// </summary>
    private void AddTagDef(long value)
    {
      // check if there is already a definition for the given tag
      TagVisualizationDefinition def = this.CardTagVisualizer.Definitions.FirstOrDefault(x => x.Value == (TagValue)value);
      if (def != null)
      {
        return;
      }

      var newdef = new TagVisualizationDefinition();
      newdef.Series = ScrumPokerCardTagSeries;
      newdef.Value = (TagValue)value;
      newdef.Source = new Uri(@"UserControls\PlanningPoker\ScrumPokerCardTag.xaml", System.UriKind.Relative);
      newdef.MaxCount = 1;
      newdef.LostTagTimeout = 1000.0;
      newdef.OrientationOffsetFromTag = 90;
      newdef.PhysicalCenterOffsetFromTag = new Vector(0, 0);
      newdef.TagRemovedBehavior = TagRemovedBehavior.Fade;
      newdef.UsesTagOrientation = true;
      this.CardTagVisualizer.Definitions.Add(newdef);
    }

    /// <summary>
    /// Fills the items in the container, since binding is really bad on the VisualizationTag
    /// </summary>
    private void FillItems(bool deleteDummies = false)
    {
      if (deleteDummies)
      {
        // Walks backwards so that RemoveAt does not shift entries not yet visited. It removes
        // every real card and keeps the placeholders, so 3 real cards and 5 placeholders become 5
        // placeholders, which the loop below pads back to eight.
        for (int i = this.PlacedCards.Count - 1; i >= 0; i--)
        {
          if (!this.PlacedCards[i].IsDummyCard)
          {
            this.PlacedCards.RemoveAt(i);
          }
        }
      }
      // Only adds placeholders; a list already longer than eight is left as it is.
      while (_placedCards.Count < 8)
      {
        _placedCards.Add(new ScrumPokerCard() { IsDummyCard = true });
      }
    }

    private void ShowCardSelection()
    {
      ScrumPokerCardsContainer.Visibility = Visibility.Visible;
      ((Storyboard)this.Resources["StoryboardShowOtherCards"]).Begin();
    }

    private void HideCardSelection(bool showAnimation = false)
    {
      if (showAnimation)
      {
        var sb = (Storyboard)this.Resources["StoryboardHideOtherCards"];
        sb.Begin();
      }
      else
      {
        ScrumPokerCardsContainer.Visibility = Visibility.Collapsed;
      }
    }

    private void ClosePoker()
    {
      // The Completed handler is attached before Begin, so the control is removed from the main
      // window only after the quit animation ends.
      var sb = (Storyboard)this.Resources["StoryboardQuit"];

      this.HideCardSelection();
      sb.Completed += new EventHandler((a, b) =>
      {
        ((AppScreen)Application.Current.MainWindow).RemoveItem(this);
      });
      sb.Begin();
    }

    #region Event Handling

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (!IsSurfaceMode)
      {
        column0.Width = new GridLength(95, GridUnitType.Pixel);
        Maingrid.Margin = new Thickness(0);
        this.ShowCardSelection();
      }
      else
      {
        ((Storyboard)this.Resources["StoryboardLoaded"]).Begin();
      }
    }

    /// <summary>
    /// Is called when the desired graphical repraesentation is created
    /// </summary>
    private void OnCardVisualizationInitialized(object sender, TagVisualizerEventArgs e)
    {
      if (e != null && e.TagVisualization != null)
      {
        // The card is rebuilt from the visualized tag value so the visual's border takes that
        // card's colour.
        var card = ScrumPokerCard.CreateForByteTagvalue(e.TagVisualization.VisualizedTag.Value);

        if (e.TagVisualization is ScrumPokerCardTag)
        {
          var cardtag = (ScrumPokerCardTag)e.TagVisualization;
          cardtag.CardBorder.BorderBrush = card.Color;
          cardtag.CardBorder.Background = card.Color;

          var blureffect = new System.Windows.Media.Effects.BlurEffect();
          blureffect.Radius = 10;
          cardtag.CardBorder.Effect = blureffect;
        }
      }
    }

    private void OnContactEnter(object sender, TouchEventArgs e)
    {
      if (e.TouchDevice.GetIsTagRecognized())
      {
        var tagData = e.TouchDevice.GetTagData();
        // Only handle tags of the scrum poker card series
        if (tagData.Series == ScrumPokerCardTagSeries)
        {
          // Add the tag definition
          var tagValue = tagData.Value;
          this.AddTagDef(tagValue);

          ScrumPokerCard card = ScrumPokerCard.CreateForByteTagvalue(tagValue);

          // The first sighting of a value stores a hidden card with Count 1. Later contacts with
          // the same value only raise Count, as in the else branch.
          if (!PlacedCards.Contains(card))
          {
            card.IsHidden = true;
            card.Count = 1;
            // replace the dummycard
            var placeholder = PlacedCards.FirstOrDefault(x => x.IsDummyCard);
            if (placeholder != null)
            {
              // Inserting first pushes the placeholder one index up, so RemoveAt(index + 1)
              // removes it and the new card keeps its slot. For example, a placeholder at 2 is
              // replaced by the card at 2.
              int index = PlacedCards.IndexOf(placeholder);
              PlacedCards.Insert(index, card);
              PlacedCards.RemoveAt(index + 1);
            }
            else
            {
              PlacedCards.Add(card);
            }
          }
          else
          {
            PlacedCards.First(x => x.IdentityTagValue == card.IdentityTagValue).Count += 1;
          }
        }
      }
    }

    private void OnContactLeave(object sender, TouchEventArgs e)
    {
      if (e.TouchDevice.GetIsTagRecognized())
      {
        var tagData = e.TouchDevice.GetTagData();
        // Only handle tags of the scrum poker card series
        if (tagData.Series == ScrumPokerCardTagSeries)
        {
          // Add the tag definition
          var tagValue = tagData.Value;
          this.AddTagDef(tagValue);

          // Lifting a card lowers its count. The entry is dropped only when the count reaches zero
          // and the card is still hidden, so revealed votes stay on screen, and FillItems restores
          // the padding.
          var card = PlacedCards.FirstOrDefault(x => x.IdentityTagValue == tagValue);
          if (card != null)
          {
            card.Count -= 1;
            if (card.Count <= 0 && card.IsHidden)
            {
              PlacedCards.Remove(card);
              this.FillItems();
            }
          }
        }
      }
    }

    private void OnExpose(object sender, RoutedEventArgs e)
    {
      foreach (var item in this.PlacedCards)
      {
        item.IsHidden = false;
      }

      // Placeholders are left out of the divisor, so with no real cards the average card is
      // cleared instead of dividing by zero.
      int count = PlacedCards.Count(card2 => !card2.IsDummyCard);
      if (count > 0)
      {
        var average = PlacedCards.Sum(x => x.Number) / count;
        // Picks the nearest deck values at or above and at or below the average. On a tie the
        // higher card wins, because the lower one is taken only when it is strictly closer; for
        // example, if the deck holds 3 and 5, an average of 4 gives 5.
        var bigger = AllCards.First(x => x.Number >= average);
        var smaller = AllCards.Last(x => x.Number <= average);

        AverageCard.DataContext = (Math.Abs(bigger.Number - average) > Math.Abs(smaller.Number - average)) ? (smaller) : (bigger);
      }
      else
      {
        AverageCard.DataContext = null;
      }
      AverageCard.Visibility = Visibility.Visible;

      // Set directly, because changing IsHidden raises no CollectionChanged event for the handlers
      // set in the constructor.
      this.ReplayButton.IsEnabled = true;
      this.ExposeButton.IsEnabled = false;

      this.ShowCardSelection();
    }

    private void OnReplay(object sender, RoutedEventArgs e)
    {
      // Animates the card selection away, hides the average and clears all real cards to start a
      // new round.
      this.HideCardSelection(true);
      AverageCard.Visibility = Visibility.Hidden;
      this.FillItems(true);
    }

    /// <summary>
    /// Tapping the played-card list reveals the round, just like the Expose button.
    /// </summary>
    private void OnPlayedCardListClicked(object sender, SelectionChangedEventArgs e)
    {
      this.OnExpose(sender, e);
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
      this.ClosePoker();
    }

    #endregion
    
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The event is marked handled only when the selected card set a story point.
      e.Handled = SetUserStoryPoint(((SurfaceDragDropListBox)sender).SelectedItem as ScrumPokerCard);
    }

    /// <summary>
    /// Hidden cards, placeholders and null are ignored and return false, so only revealed votes can
    /// be chosen.
    /// </summary>
    private bool SetUserStoryPoint(ScrumPokerCard card)
    {
      if (card != null && !card.IsHidden && !card.IsDummyCard)
      {
        if (DataContext is UserStoryViewModel)
        {
          ((UserStoryViewModel)DataContext).StoryPoints = card.Number;
        }
        else
        {
          CommandLib.SelectStoryPoint.Execute(card, this);
        }
        ClosePoker();
        return true;
      }
      return false;
    }

    #region IDropUserControl

    /// <summary>
    /// The drop-target members give RootDummy as the root, show no icon background and refuse every
    /// drop.
    /// </summary>
    public System.Windows.FrameworkElement GetRootControl
    {
      get
      {
        return this.RootDummy;
      }
    }

    public bool ShowIconWithbackground
    {
      get { return false; }
    }

    public CanDropResult CanDrop(object objectToDrop)
    {
      return CanDropResult.None;
    }

    #endregion

    private void OnAverageClick(object sender, MouseButtonEventArgs e)
    {
      // When no real card was exposed, DataContext is null, so the click does nothing.
      SetUserStoryPoint(AverageCard.DataContext as ScrumPokerCard);
    }

    private void OnAverageClick(object sender, TouchEventArgs e)
    {
      SetUserStoryPoint(AverageCard.DataContext as ScrumPokerCard);
    }
  }
}
