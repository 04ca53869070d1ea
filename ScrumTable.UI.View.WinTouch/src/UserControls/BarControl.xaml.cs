namespace ScrumTable.UI.View.WinTouch.UserControls
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	
	/// <summary>
	/// Interaction logic for BarControl.xaml
	/// </summary>	
	public partial class BarControl : UserControl
	{
		/// <summary>
		/// Identifies the FirstValue dependency property.
		/// </summary>
		public static readonly DependencyProperty FirstValueProperty = DependencyProperty.Register("FirstValue", typeof(double), typeof(BarControl), new PropertyMetadata(1.0));
		
		/// <summary>
		/// Identifies the SecondValue dependency property.
		/// </summary>
		public static readonly DependencyProperty SecondValueProperty = DependencyProperty.Register("SecondValue", typeof(double), typeof(BarControl), new PropertyMetadata(0.0));
		
		/// <summary>
		/// Identifies the BackColor dependency property.
		/// </summary>
		public static readonly DependencyProperty BackColorProperty = DependencyProperty.Register("BackColor", typeof(System.Windows.Media.Brush), typeof(BarControl), new PropertyMetadata(Brushes.White));
		
		/// <summary>
		/// Identifies the FirstColor dependency property.
		/// </summary>
		public static readonly DependencyProperty FirstColorProperty = DependencyProperty.Register("FirstColor", typeof(System.Windows.Media.Brush), typeof(BarControl), new PropertyMetadata(Brushes.Red));
		
		/// <summary>
		/// Identifies the SecondColor dependency property.
		/// </summary>
		public static readonly DependencyProperty SecondColorProperty = DependencyProperty.Register("SecondColor", typeof(System.Windows.Media.Brush), typeof(BarControl), new PropertyMetadata(Brushes.Green));
		
		/// <summary>
		/// Identifies the FirstColorText dependency property.
		/// </summary>
		public static readonly DependencyProperty FirstColorTextProperty = DependencyProperty.Register("FirstColorText", typeof(System.Windows.Media.Brush), typeof(BarControl), new PropertyMetadata(Brushes.Black));
		
		/// <summary>
		/// Identifies the SecondColorText dependency property.
		/// </summary>
		public static readonly DependencyProperty SecondColorTextProperty = DependencyProperty.Register("SecondColorText", typeof(System.Windows.Media.Brush), typeof(BarControl), new PropertyMetadata(Brushes.Black));
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BarControl"/> class.
		/// </summary>
		public BarControl()
		{
			// In design mode InitializeComponent is skipped, so the designer never loads the XAML
			// content and shows an empty control.
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				this.InitializeComponent();
			}
		}
		
		/// <summary>
		/// Gets or sets the first value.
		/// </summary>
		public double FirstValue
		{
			// These CLR wrappers only forward to GetValue and SetValue; bindings, styles and XAML
			// set the dependency property directly and bypass them, so no extra logic belongs
			// here.
			get { return (double)GetValue(FirstValueProperty); }
			set { SetValue(FirstValueProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the second value.
		/// </summary>
		public double SecondValue
		{
			// With nothing set or bound, reads fall back to the registered defaults: 0.0 here and
			// 1.0 for FirstValue.
			get { return (double)GetValue(SecondValueProperty); }
			set { SetValue(SecondValueProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the back color.
		/// </summary>
		public Brush BackColor
		{
			// The brush defaults are the shared, frozen Brushes instances, so changing a brush
			// read from any of these properties throws unless the caller assigned an unfrozen
			// brush of its own.
			get { return (Brush)GetValue(BackColorProperty); }
			set { SetValue(BackColorProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the first color.
		/// </summary>
		public Brush FirstColor
		{
			get { return (Brush)GetValue(FirstColorProperty); }
			set { SetValue(FirstColorProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the second color.
		/// </summary>
		public Brush SecondColor
		{
			get { return (Brush)GetValue(SecondColorProperty); }
			set { SetValue(SecondColorProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the first color text.
		/// </summary>
		public Brush FirstColorText
		{
			get { return (Brush)GetValue(FirstColorTextProperty); }
			set { SetValue(FirstColorTextProperty, value); }
		}
		
		/// <summary>
		/// Gets or sets the second color text.
		/// </summary>
		public Brush SecondColorText
		{
			get { return (Brush)GetValue(SecondColorTextProperty); }
			set { SetValue(SecondColorTextProperty, value); }
		}
	}
}
