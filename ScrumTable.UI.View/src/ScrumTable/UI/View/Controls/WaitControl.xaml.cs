using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ScrumTable.UI.View.Controls
{
    /// <summary>
    /// Логика по работе с прогресс-барами
    /// </summary>
    public partial class WaitControl : UserControl
    {

        /// <summary>
        /// Конструктор по умолчанию для этого класса
        /// </summary>
        public WaitControl() {

            // Контекст данных для XAML
            this.DataContext = this;

            // Ивенты
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnVisibleChanged);
        }

        /// <summary>
        /// Пауза
        /// </summary>
        public void Pause() {
            // Before the first Loaded the Rotate resource is absent, so pausing does nothing.
            if (this.Resources != null && this.Resources.Contains("Rotate"))
                ((Storyboard)this.Resources["Rotate"]).Pause();
        }

        /// <summary>
        /// Возобновить
        /// </summary>
        public void Resume() {
            if (this.Resources != null && this.Resources.Contains("Rotate"))
                ((Storyboard) this.Resources["Rotate"]).Resume();
        }

        /// <summary>
        /// Ивент на загрузку
        /// </summary>
        /// <param name="sender">Кто бросил ивент</param>
        /// <param name="e">Параметры ивента</param>
        void OnLoaded(object sender, RoutedEventArgs e) {
            // XAML content, including GridRectangles and the Rotate storyboard, is built here
            // rather than in the constructor, so neither exists before the first Loaded.
            InitializeComponent();
            // Loaded fires again whenever the control re-enters the visual tree; detaching keeps
            // InitializeComponent to one run.
            this.Loaded -= new RoutedEventHandler(this.OnLoaded);

            // The size is taken once at load; later resizes of the control do not update it.
            this.GridRectangles.Width = this.ActualWidth;
            this.GridRectangles.Height = this.ActualHeight;

            this.StartStopAnimation(this.IsVisible, true);
        }
        /// <summary>
        /// Ивент на смену положения видимости контрола
        /// </summary>
        /// <param name="sender">Кто бросил ивент</param>
        /// <param name="e">Параметры ивента</param>
        void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (e.NewValue != null)
                StartStopAnimation((bool) e.NewValue);
            else
                StartStopAnimation(false);
        }

        /// <summary>
        /// Метод запускает либо останавливает анимацию
        /// </summary>
        /// <param name="isVisible">Отображать анимацию?</param>
        /// <param name="isLoaded">Только что загрузился?</param>
        private void StartStopAnimation(bool isVisible, bool isLoaded = false) {
            // Visibility changes before load are skipped; OnLoaded then starts or stops the
            // storyboard from the current IsVisible.
            if (isLoaded || this.IsLoaded) {
                var lStoryBoard = (Storyboard)this.Resources["Rotate"];
                if (lStoryBoard != null)
                    if (isVisible)
                        lStoryBoard.Begin();
                    else
                        lStoryBoard.Stop();
            }
        }
    }
}
