// Stand-in for the drag and drop of the Microsoft Surface SDK, on WPF's drag and drop: the data
// travels in a SurfaceDragCursor, and a WPF drop on an element raises the Surface PreviewDrop and
// Drop events there.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation
{
    public class SurfaceDragCursor
    {
        internal SurfaceDragCursor(object data, FrameworkElement visual, DragDropEffects allowedEffects)
        {
            Data = data;
            Visual = visual;
            AllowedEffects = allowedEffects;
            Effects = allowedEffects;
        }

        public object Data { get; private set; }

        public FrameworkElement Visual { get; private set; }

        public DragDropEffects AllowedEffects { get; private set; }

        public DragDropEffects Effects { get; set; }
    }

    public class SurfaceDragDropEventArgs : RoutedEventArgs
    {
        internal SurfaceDragDropEventArgs(RoutedEvent routedEvent, object source, SurfaceDragCursor cursor) : base(routedEvent, source)
        {
            Cursor = cursor;
        }

        public SurfaceDragCursor Cursor { get; private set; }

        public DragDropEffects Effects
        {
            get { return Cursor.Effects; }
            set { Cursor.Effects = value; }
        }
    }

    public static class SurfaceDragDrop
    {
        public static readonly RoutedEvent PreviewDropEvent = EventManager.RegisterRoutedEvent("PreviewDrop", RoutingStrategy.Tunnel, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));
        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent("Drop", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));

        static SurfaceDragDrop()
        {
            EventManager.RegisterClassHandler(typeof(Window), DragDrop.PreviewDropEvent, new DragEventHandler(OnWindowPreviewDrop), true);
        }

        public static void AddPreviewDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).AddHandler(PreviewDropEvent, handler); }

        public static void RemovePreviewDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).RemoveHandler(PreviewDropEvent, handler); }

        public static void AddDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).AddHandler(DropEvent, handler); }

        public static void RemoveDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler) { ((UIElement)element).RemoveHandler(DropEvent, handler); }

        /// <summary>
        /// Drags the data from the source until it is dropped; returns the cursor, or null where no
        /// drag could be started.
        /// </summary>
        public static SurfaceDragCursor BeginDragDrop(FrameworkElement dragSource, FrameworkElement draggedElement, FrameworkElement cursorVisual, object data, IEnumerable<InputDevice> inputDevices, DragDropEffects allowedEffects)
        {
            // This stub ignores draggedElement and inputDevices and only stores cursorVisual,
            // which is never drawn under the finger as in the Surface SDK. WPF's DoDragDrop blocks
            // until the drag ends, so the cursor that is returned already holds the Effects that
            // the drop handlers set.
            if (dragSource == null || data == null) return null;
            var cursor = new SurfaceDragCursor(data, cursorVisual, allowedEffects);
            DragDrop.DoDragDrop(dragSource, new DataObject(typeof(SurfaceDragCursor), cursor), allowedEffects);
            return cursor;
        }

        private static void OnWindowPreviewDrop(object sender, DragEventArgs e)
        {
            var cursor = e.Data.GetData(typeof(SurfaceDragCursor)) as SurfaceDragCursor;
            var target = e.OriginalSource as UIElement;
            if (cursor == null || target == null) return;
            target.RaiseEvent(new SurfaceDragDropEventArgs(PreviewDropEvent, target, cursor));
            target.RaiseEvent(new SurfaceDragDropEventArgs(DropEvent, target, cursor));
            e.Effects = cursor.Effects;
            e.Handled = true;
        }
    }
}
