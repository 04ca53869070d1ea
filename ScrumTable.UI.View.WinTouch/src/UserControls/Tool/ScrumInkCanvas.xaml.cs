/*
 * Provides a touch and mouse drawing pad that draws over an attachment image of a scrum item and
 * saves the result back as an attachment of that item. Touch and mouse handlers all feed
 * InputDown, InputChanged and InputUp, which build a stroke per input device, add it to the canvas
 * and push it onto an undo stack. Undo and redo move strokes between two stacks;
 * SendUndoRedoChanged raises CanUndo and CanRedo and marks the attachment unsaved while any undo
 * entry exists. Saving goes through SaveAttachment and SaveCanvas, which render the canvas into a
 * new or updated attachment and clear both stacks. A pad is created either from XAML, bound
 * through the AttachmentViewModel property, or by the static CreateAndShowInkCanvas methods, which
 * add it to the main AppScreen.
 */
using Microsoft.Surface.Presentation;
using Microsoft.Surface.Presentation.Input;
using ScrumTable.BL.DM.DataManagement;
using ScrumTable.Common;
using ScrumTable.UI.View.Ink;
using ScrumTable.UI.ViewModel;
using ScrumTable.UI.ViewModel.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
// ReSharper disable once CheckNamespace
namespace ScrumTable.UI.View.WinTouch.UserControls.Tool
{
    /// <summary>
    /// Interaction logic for ScrumInkCanvas.xaml
    /// </summary>
    public partial class ScrumInkCanvas : ScrumUserControl, INotifyPropertyChanged
    {
        private ScrumItemBase _parent;
        /// <summary>
        /// Id of the parent item, kept so SaveAttachment can look the item up again after _parent
        /// has been disposed.
        /// </summary>
        private string _idParent;
        private AttachmentViewModel _attachment;
        /// <summary>
        /// Undo history; holds strokes that were drawn and strokes that were erased, since undo
        /// toggles a stroke's presence on the canvas rather than only removing it.
        /// </summary>
        private readonly Stack<Stroke> _undostroke = new Stack<Stroke>();
        private readonly Stack<Stroke> _redostroke = new Stack<Stroke>();
        /// <summary>
        /// Key under which each input device stores the stroke it is currently drawing, so several
        /// touch contacts can draw separate strokes at the same time.
        /// </summary>
        private readonly object _strokeKey = new object();
        private PaintType _paintType = PaintType.Ink;
        /// <summary>
        /// Adorner layer of the window, hidden while the pad is loaded and restored by
        /// SetAdornerVisible.
        /// </summary>
        private AdornerLayer _adornerLayer;
        private bool _isFullScreenMode = true;
        private const string NewDrawingName = "Drawing";
        private Action _onCloseAction;

        public AttachmentViewModel Attachment
        {
            get { return _attachment; }
            set { _attachment = value; SendPropertyChanged("Attachment"); }
        }

        public bool CanUndo
        {
            get { return _undostroke.Count > 0; }
        }

        public bool CanRedo
        {
            get { return _redostroke.Count > 0; }
        }

        public PaintType SelectedPaintType
        {
            get { return _paintType; }
            set { _paintType = value; SendPropertyChanged("SelectedPaintType"); }
        }

        public bool IsFullScreenMode
        {
            get { return _isFullScreenMode; }
            // IsLowResolution depends on this flag, so both change notifications are raised.
            set { _isFullScreenMode = value; SendPropertyChanged("IsFullScreenMode"); SendPropertyChanged("IsLowResolution"); }
        }

        public bool IsLowResolution
        {
            // True only outside full screen on a short control; for example IsFullScreenMode false
            // with ActualHeight 600 gives true, while full screen gives false at any height.
            get { return !IsFullScreenMode && ActualHeight < 800; }
        }

        public enum PaintType
        {
            Line,
            Rectangle,
            Text,
            Rotate,
            Ink,
            EraseByStroke,
            Select
        }

        public AttachmentViewModel AttachmentViewModel
        {
            get { return (AttachmentViewModel)GetValue(AttachmentViewModelProperty); }
            set { SetValue(AttachmentViewModelProperty, value); }
        }

        /// <summary>
        /// Changing this property runs OnAttachmentChanged, which saves pending strokes and loads
        /// the new attachment.
        /// </summary>
        public static readonly DependencyProperty AttachmentViewModelProperty = DependencyProperty.Register("AttachmentViewModel", typeof(AttachmentViewModel), typeof(ScrumInkCanvas), new UIPropertyMetadata(null, OnAttachmentChanged));

        /// <summary>
        /// The object initializer sets the close callback before the pad is added to the main
        /// window, so it is in place for OnCloseButtonClick.
        /// </summary>
        public static void CreateAndShowInkCanvas(IScrumItemViewModel<DomainBase> parent, Action onCloseAction = null)
        {
            ((AppScreen)Application.Current.MainWindow).AddItem(new ScrumInkCanvas(parent)
            {
                _onCloseAction = onCloseAction
            }, true);
        }

        /// <summary>
        /// Opens the attachment chosen in a list on a new pad; the list's choice is cleared.
        /// </summary>
        public static void ShowSelectedAttachment(ListBox attachments)
        {
            var attachment = attachments.SelectedItem as Attachment;
            if (attachment != null)
            {
                attachments.SelectedItem = null;
                CreateAndShowInkCanvas(new AttachmentViewModel(attachment));
            }
        }

        public static void CreateAndShowInkCanvas(AttachmentViewModel item, Action onCloseAction = null)
        {
            ((AppScreen)Application.Current.MainWindow).AddItem(new ScrumInkCanvas(item)
            {
                _onCloseAction = onCloseAction
            }, true);
        }

        /// <summary>
        /// Parameterless constructor used from XAML; the attachment must be supplied through
        /// AttachmentViewModel before Loaded fires.
        /// </summary>
        public ScrumInkCanvas()
        {
            DataContext = this;

            InitializeComponent();

            Loaded += OnDefaultConstructurLoaded;
            Unloaded += OnUnload;
        }

        /// <summary>
        /// This starts with an empty pad and no attachment; only the parent item is known. The
        /// drawing is saved under the name in the rename box.
        /// </summary>
        private ScrumInkCanvas(IScrumItemViewModel<DomainBase> parent)
        {
            InitializeComponent();
            DataContext = this;
            FileName.Text = NewDrawingName;

            _parent = (ScrumItemBase)parent.Original;
            _idParent = _parent.Id;

            Loaded += OnInkCanvasLoaded;
        }

        private ScrumInkCanvas(AttachmentViewModel item)
        {
            InitializeComponent();
            DataContext = this;

            InitValuesBasedOnAttachmentViewModel(item);
            Loaded += OnInkCanvasLoaded;
        }

        /// <summary>
        /// When the bound attachment changes, unsaved strokes are first saved to the current
        /// attachment, then the canvas is reloaded; nothing happens while the named canvas is not
        /// yet there.
        /// </summary>
        private static void OnAttachmentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var result = sender as ScrumInkCanvas;
            if (result != null && result.DrawingPadCanvas != null)
            {
                if (result.CanUndo)
                {
                    result.SaveSurfaceButtonClick(sender, null);
                }
                result.InitValuesBasedOnAttachmentViewModel(args.NewValue as AttachmentViewModel);
            }
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Resets the canvas and both stacks, then shows the attachment's image centered beneath
        /// the ink; a null item collapses the control instead of loading anything.
        /// </summary>
        private void InitValuesBasedOnAttachmentViewModel(AttachmentViewModel item)
        {
            DrawingPadCanvas.Strokes.Clear();
            DrawingPadCanvas.Children.Clear();
            SendUndoRedoChanged(clearStack: true);

            if (item != null)
            {
                _parent = item.Parent;
                _idParent = item.Parent.Id;
                Attachment = item;
                FileName.Text = item.Name;
                Background = Brushes.White;
                if (item.Uri != null)
                {
                    var grid = new Grid { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                    grid.Children.Add(new ScrumTable.UI.View.CustomControl.WebAsyncImage { UriBitmap = item.Uri });
                    DrawingPadCanvas.Children.Add(grid);
                }
                DrawingPadCanvas.Background = Brushes.White;
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Publishes the undo and redo state; the attachment counts as saved only when the undo
        /// stack is empty.
        /// </summary>
        private void SendUndoRedoChanged(bool clearStack = false)
        {
            if (clearStack)
            {
                _undostroke.Clear();
                _redostroke.Clear();
            }
            SendPropertyChanged("CanUndo");
            SendPropertyChanged("CanRedo");
            if (Attachment != null)
            {
                Attachment.IsSaved = !CanUndo;
            }
        }

        #region IPropertyNotifier
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SendPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        /// <summary>
        /// Starts a stroke at the touch or click point for the shape tools; Rotate, EraseByStroke
        /// and Select create no stroke here and leave the event unhandled.
        /// </summary>
        private void InputDown(InputEventArgs e)
        {
            Stroke stroke = null;
            var point = e.Device.GetPosition(DrawingPadCanvas);
            switch (SelectedPaintType)
            {
                case PaintType.Ink:
                    // Each stroke gets its own clone of the drawing attributes, so a later color
                    // change from the wheel affects only new strokes.
                    stroke = new ScrumStroke(point, point, DrawingPadCanvas.DefaultDrawingAttributes.Clone());
                    break;
                case PaintType.Line:
                    stroke = new LineStroke(point, point, DrawingPadCanvas.DefaultDrawingAttributes.Clone());
                    break;
                case PaintType.Rectangle:
                    stroke = new RectlangeStroke(point, point, DrawingPadCanvas.DefaultDrawingAttributes.Clone());
                    break;
                case PaintType.Text:
                    // An invalid text box stops the press and no text stroke is created.
                    if (!InkText.Validate())
                    {
                        e.Handled = true;
                        return;
                    }
                    // The text stroke spans a fixed 30 by 30 box from the press point; a press at
                    // (100, 50) gives an end point of (130, 80).
                    stroke = new TextStroke(point, new Point(point.X + 30, point.Y + 30), DrawingPadCanvas.DefaultDrawingAttributes.Clone())
                    {
                        Text = InkText.Text
                    };
                    break;
            }
            if (stroke != null)
            {
                e.Device.SetUserData(_strokeKey, stroke);
                DrawingPadCanvas.Strokes.Add(stroke);
                _undostroke.Push(stroke);

                // A text stroke is placed at once: the pad switches to select mode with the new
                // stroke selected, and InputUp clears the device's stroke so later moves add no
                // points to it.
                if (SelectedPaintType == PaintType.Text)
                {
                    SelectButtonClick(null, null);
                    DrawingPadCanvas.Select(new StrokeCollection() { stroke });
                    InputUp(e);
                }
                e.Handled = true;
                SendUndoRedoChanged();
            }
        }

        /// <summary>
        /// Ends the device's current stroke; freehand ScrumStroke instances are packed, then the
        /// device no longer refers to any stroke.
        /// </summary>
        private void InputUp(InputEventArgs e)
        {
            if (e.Device.GetUserData(_strokeKey) != null)
            {
                if (e.Device.GetUserData(_strokeKey) is ScrumStroke)
                {
                    ((ScrumStroke)e.Device.GetUserData(_strokeKey)).Pack();
                }
                e.Device.SetUserData(_strokeKey, null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds the current position to the stroke the device is drawing; moves with no stroke in
        /// progress are ignored and stay unhandled.
        /// </summary>
        private void InputChanged(InputEventArgs e)
        {
            var point = e.Device.GetPosition(DrawingPadCanvas);
            if (e.Device.GetUserData(_strokeKey) != null)
            {
                ((Stroke)e.Device.GetUserData(_strokeKey)).StylusPoints.Add(new StylusPoint(point.X, point.Y));
                e.Handled = true;
            }
        }


        /// <summary>
        /// Acts only for a device captured by WheelInputDown; it releases capture, takes the wheel
        /// pixel color under the release point as the new ink color, hides the wheel and returns to
        /// ink mode.
        /// </summary>
        private void WheelInputUp(InputEventArgs args)
        {
            if (args.Device.GetCaptured() == null)
            {
                return;
            }

            args.Device.Capture(null);
            var result = InkCanvasUtil.GetPixelColor(args.Device.GetPosition(ColorWheel), ColorWheel);

            DrawingPadCanvas.DefaultDrawingAttributes.Color = result;
            CurrentColor.Background = new SolidColorBrush(result);
            ColorWheel.Visibility = Visibility.Collapsed;
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.None;
            SelectedPaintType = ScrumInkCanvas.PaintType.Ink;
        }

        private void WheelInputDown(object sender, InputEventArgs args)
        {
            var capture = sender as IInputElement;
            if (capture != null && args.Device.Capture(capture))
            {
                args.Handled = true;
            }
        }


        /// <summary>
        /// Restores the window's adorner layer when the control's resources are released.
        /// </summary>
        protected override void ReleaseManagedResources()
        {
            SetAdornerVisible();
        }

        private void SetAdornerVisible()
        {
            // The field is cleared after restoring, so repeated calls from close and release do
            // nothing.
            if (_adornerLayer != null)
            {
                _adornerLayer.Visibility = Visibility.Visible;
                _adornerLayer = null;
            }
        }

        /// <summary>
        /// Saves the canvas under the given name, replacing a disposed parent with the item found
        /// again by its id.
        /// </summary>
        private void SaveAttachment(string fileName)
        {
            //_parent could be disposed
            if (_parent.IsDisposed)
            {
                _parent = ((AppScreen)Application.Current.MainWindow).ScrumData.FindScrumItem(_idParent);
            }

            //fix image rendering for selected objects
            if (DrawingPadCanvas.GetSelectedStrokes().Count > 0)
            {
                // Dispatcher.Invoke waits until SaveCanvas has run at SystemIdle priority, which
                // comes after pending higher-priority work such as rendering the cleared
                // selection.
                DrawingPadCanvas.Select(new StrokeCollection());
                //Write in Main DB takes time. We need wait until ui is released
                Dispatcher.Invoke(DispatcherPriority.SystemIdle, new Action<string>(SaveCanvas), fileName);
            }
            else
            {
                SaveCanvas(fileName);
            }
        }

        /// <summary>
        /// Saves only with a parent and a valid name; the returned attachment replaces the current
        /// one and clearing the stacks marks it saved.
        /// </summary>
        private void SaveCanvas(string fileName)
        {
            if (_parent != null && FileName.Validate())
            {
                Attachment = InkCanvasUtil.SaveImageToAttachment(fileName, DrawingPadCanvas, _parent, Attachment);
                SendUndoRedoChanged(clearStack: true);
            }
        }

        private void OnDefaultConstructurLoaded(object sender, RoutedEventArgs e)
        {
            //prevent this function calles double
            Loaded -= OnDefaultConstructurLoaded;

            //first init with param in xaml
            PreCondition.AssertNotNull(AttachmentViewModel, "AttachmentViewModel");

            //save new attachment item (by default the name is filename)
            if (Attachment.Uri == null)
            {
                // An attachment with no image yet is saved first, so it exists before the canvas
                // is loaded.
                SaveAttachment(Attachment.Name);
            }

            InitValuesBasedOnAttachmentViewModel(AttachmentViewModel);
            SendPropertyChanged("IsLowResolution");
        }

        private void OnInkCanvasLoaded(object sender, RoutedEventArgs e)
        {
            //prevent this function calles double
            Loaded -= OnInkCanvasLoaded;
            // The window's adorner layer is hidden while the pad is shown and restored on close or
            // release.
            _adornerLayer = AdornerLayer.GetAdornerLayer(this);
            _adornerLayer.Visibility = Visibility.Collapsed;
            SendPropertyChanged("IsLowResolution");
        }

        /// <summary>
        /// Strokes added in InputDown are already on the undo stack, so a stroke is pushed only if
        /// it is not there yet.
        /// </summary>
        private void OnStrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs args)
        {
            if (!_undostroke.Contains(args.Stroke))
            {
                _undostroke.Push(args.Stroke);
            }
            SendUndoRedoChanged();
        }

        /// <summary>
        /// The erased stroke is pushed so undo, finding it missing from the canvas, puts it back.
        /// </summary>
        private void OnStrokeErasing(object sender, InkCanvasStrokeErasingEventArgs e)
        {
            _undostroke.Push(e.Stroke);
            SendUndoRedoChanged();
        }

        #region Color Handling

        private void OnColorWheelContactTap(object sender, TouchEventArgs args)
        {
            WheelInputUp(args);

        }

        private void OnColorWheelContactTap(object sender, InputEventArgs args)
        {
            WheelInputUp(args);
        }
        private void OnColorSelectionPreviewContactDown(object sender, TouchEventArgs args)
        {
            WheelInputDown(sender, args);
        }
        private void OnColorSelectionPreviewContactDown(object sender, InputEventArgs args)
        {
            WheelInputDown(sender, args);
        }

        #endregion

        /// <summary>
        /// Undo toggles the popped stroke: a drawn stroke still on the canvas is removed, an erased
        /// one is added back, and the stroke moves to the redo stack.
        /// </summary>
        private void UndoStrokeSurfaceButtonClick(object sender, RoutedEventArgs e)
        {
            if (_undostroke.Count > 0)
            {
                var item = _undostroke.Pop();
                if (DrawingPadCanvas.Strokes.Contains(item))
                {
                    DrawingPadCanvas.Strokes.Remove(item);
                }
                else
                {
                    DrawingPadCanvas.Strokes.Add(item);
                }
                _redostroke.Push(item);
                SendUndoRedoChanged();
            }
        }

        /// <summary>
        /// Shows the rename box and moves focus into it.
        /// </summary>
        private void RenameButtonClick(object sender, RoutedEventArgs e)
        {
            RenamePanel.Visibility = Visibility.Visible;
            FileName.Focus();
        }

        /// <summary>
        /// Saves under the entered name, then shows the name of the attachment the save produced.
        /// </summary>
        private void RenameOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (FileName.Validate())
            {
                SaveAttachment(FileName.Text);
                FileName.Text = Attachment.Name;
                RenamePanel.Visibility = Visibility.Hidden;
            }
        }

        private void RenameCancelButtonClick(object sender, RoutedEventArgs e)
        {
            RenamePanel.Visibility = Visibility.Hidden;
        }

        private void SaveSurfaceButtonClick(object sender, RoutedEventArgs e)
        {
            // An existing attachment keeps its own name; a new pad uses the rename box text, which
            // starts as the default drawing name.
            SaveAttachment((Attachment != null) ? Attachment.Name : FileName.Text);
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Unsaved strokes are saved, not dropped. The adorner layer is restored before the
            // control leaves the window.
            if (CanUndo)
            {
                SaveSurfaceButtonClick(sender, e);
            }
            SetAdornerVisible();
            ((AppScreen)Application.Current.MainWindow).RemoveItem(this);

            // The callback runs only after the pad has been removed from the main window.
            if (_onCloseAction != null)
            {
                _onCloseAction();
            }
        }

        /// <summary>
        /// Redo mirrors undo: the popped stroke is removed if present or added back if absent, then
        /// returned to the undo stack.
        /// </summary>
        private void RedoStrokeButtonClick(object sender, RoutedEventArgs e)
        {
            if (_redostroke.Count > 0)
            {
                var item = _redostroke.Pop();
                if (DrawingPadCanvas.Strokes.Contains(item))
                {
                    DrawingPadCanvas.Strokes.Remove(item);
                }
                else
                {
                    DrawingPadCanvas.Strokes.Add(item);
                }
                _undostroke.Push(item);
                SendUndoRedoChanged();
            }
        }

        private void EreaserButtonClick(object sender, RoutedEventArgs e)
        {
            // Switches the canvas to the built-in erase-by-stroke mode; erased strokes reach the
            // undo stack through OnStrokeErasing.
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
            SelectedPaintType = PaintType.EraseByStroke;
        }

        private void SelectButtonClick(object sender, RoutedEventArgs e)
        {
            // Switches the canvas to the built-in selection mode; also called by InputDown to
            // select a new text stroke.
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.Select;
            SelectedPaintType = PaintType.Select;
        }

        private void LineButtonClick(object sender, RoutedEventArgs e)
        {
            // The line, text, rectangle and ink tools set EditingMode to None so the canvas adds
            // no ink itself and strokes come only from InputDown.
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.None;
            SelectedPaintType = PaintType.Line;
        }

        private void TextButtonClick(object sender, RoutedEventArgs e)
        {
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.None;
            SelectedPaintType = PaintType.Text;
            // Focus moves to the text box so the user can type the text before tapping the canvas.
            InkText.Focus();

        }

        private void TextCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Leaving text entry returns to the freehand ink tool.
            InkButtonClick(sender, e);
        }

        private void RectangleButtonClick(object sender, RoutedEventArgs e)
        {
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.None;
            SelectedPaintType = PaintType.Rectangle;
        }

        private void InkButtonClick(object sender, RoutedEventArgs e)
        {
            DrawingPadCanvas.EditingMode = InkCanvasEditingMode.None;
            SelectedPaintType = PaintType.Ink;
        }

        private void OnDrawingPadCanvasInputDown(object sender, TouchEventArgs e)
        {
            InputDown(e);
        }

        private void OnDrawingPadCanvasInputUp(object sender, TouchEventArgs e)
        {
            InputUp(e);
        }

        private void OnDrawingPadCanvasInputChanged(object sender, TouchEventArgs e)
        {
            InputChanged(e);
        }

        private void OnDrawingPadCanvasInputDown(object sender, MouseButtonEventArgs e)
        {
            InputDown(e);
        }

        private void OnDrawingPadCanvasInputUp(object sender, MouseButtonEventArgs e)
        {
            InputUp(e);
        }

        private void OnDrawingPadCanvasInputChanged(object sender, MouseEventArgs e)
        {
            InputChanged(e);
        }

        /// <summary>
        /// Shows the color wheel; the color is picked when touch or mouse input is released on it.
        /// </summary>
        private void OnColorButtonClick(object sender, RoutedEventArgs e)
        {
            ColorWheel.Visibility = Visibility.Visible;
        }

        #region FullScreen
        private void OnFullScreenClick(object sender, RoutedEventArgs e)
        {
            // Only image attachments can be opened full screen; a new pad has none yet.
            if (Attachment != null && Attachment.IsImage)
            {
                // A second pad opens on the same attachment while this canvas is disabled; its
                // close callback re-enables this canvas and reloads the attachment.
                CreateAndShowInkCanvas(Attachment, () => { DrawingPadCanvas.IsEnabled = true; InitValuesBasedOnAttachmentViewModel(Attachment); });
                DrawingPadCanvas.IsEnabled = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// InkCanvas subclass whose touch-down override only passes the event to the base class.
    /// </summary>
    public class ScrumTableInkCanvas : InkCanvas
    {
        protected override void OnTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            base.OnTouchDown(e);
        }
    }
}
