// Stand-in for the tag visualization of the Microsoft Surface SDK: a plain Windows machine reads no
// tags, so a TagVisualizer shows its content and holds its definitions, and raises
// VisualizationInitialized only when a caller hands it a visualization.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Surface.Presentation.Controls
{
    public struct TagValue : IEquatable<TagValue>
    {
        private readonly long _value;

        public TagValue(long value) { _value = value; }

        public static explicit operator TagValue(long value) { return new TagValue(value); }

        public static implicit operator long(TagValue value) { return value._value; }

        public static bool operator ==(TagValue left, TagValue right) { return left._value == right._value; }

        public static bool operator !=(TagValue left, TagValue right) { return left._value != right._value; }

        public bool Equals(TagValue other) { return _value == other._value; }

        public override bool Equals(object obj) { return obj is TagValue && Equals((TagValue)obj); }

        public override int GetHashCode() { return _value.GetHashCode(); }
    }

    public class TagData
    {
        public TagData(long series, long value)
        {
            Series = series;
            Value = value;
        }

        public long Series { get; private set; }

        public long Value { get; private set; }
    }

    public enum TagRemovedBehavior { Disappear, Fade, Persist, Wait }

    public class TagVisualizationDefinition
    {
        public long Series { get; set; }
        public TagValue Value { get; set; }
        public Uri Source { get; set; }
        public int MaxCount { get; set; }
        public double LostTagTimeout { get; set; }
        public double OrientationOffsetFromTag { get; set; }
        public Vector PhysicalCenterOffsetFromTag { get; set; }
        public TagRemovedBehavior TagRemovedBehavior { get; set; }
        public bool UsesTagOrientation { get; set; }
    }

    public class TagVisualization : UserControl
    {
        public TagData VisualizedTag { get; set; }
    }

    public delegate void TagVisualizerEventHandler(object sender, TagVisualizerEventArgs e);

    public class TagVisualizerEventArgs : RoutedEventArgs
    {
        public TagVisualizerEventArgs(RoutedEvent routedEvent, TagVisualization visualization) : base(routedEvent)
        {
            TagVisualization = visualization;
        }

        public TagVisualization TagVisualization { get; private set; }
    }

    public class TagVisualizer : ContentControl
    {
        public static readonly RoutedEvent VisualizationInitializedEvent = EventManager.RegisterRoutedEvent("VisualizationInitialized", RoutingStrategy.Bubble, typeof(TagVisualizerEventHandler), typeof(TagVisualizer));

        public TagVisualizer()
        {
            Definitions = new Collection<TagVisualizationDefinition>();
        }

        /// <summary>
        /// The stub only stores these definitions and never reads them; in the Surface SDK the
        /// visualizer matches each placed tag against them to choose and create its visualization.
        /// </summary>
        public Collection<TagVisualizationDefinition> Definitions { get; private set; }

        public event TagVisualizerEventHandler VisualizationInitialized
        {
            add { AddHandler(VisualizationInitializedEvent, value); }
            remove { RemoveHandler(VisualizationInitializedEvent, value); }
        }
    }
}
