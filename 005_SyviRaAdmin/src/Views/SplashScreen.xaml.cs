using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SyviRa.Admin.Views;

/// <summary>
/// Splash screen con logo y barra de progreso animada.
/// </summary>
public partial class SplashScreen : Window
{
    /// <summary>
    /// Fires every 30 ms and adds 2 per tick, so the bar reaches 100 after 50 ticks, about 1.5
    /// seconds.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _timer;
    private int _progress;

    public SplashScreen()
    {
        InitializeComponent();

        // Timer para actualizar el progreso
        _timer = new System.Windows.Threading.DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(30)
        };
        _timer.Tick += Timer_Tick;
        _timer.Start();

        // Fade in del splash
        var fadeIn = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(500));
        // Show starts the window at opacity 0, so this fade runs from fully transparent.
        BeginAnimation(OpacityProperty, fadeIn);
    }

    private void Timer_Tick(object? sender, EventArgs e)
    {
        _progress += 2;

        // Actualizar barra de progreso
        var progressAnimation = new DoubleAnimation
        {
            To = (ActualWidth - 200) * (_progress / 100.0),
            Duration = TimeSpan.FromMilliseconds(30),
            EasingFunction = new QuadraticEase()
        };
        // Each tick replaces the running animation, so the width carries on from its current
        // animated value.
        LoadingBar.BeginAnimation(WidthProperty, progressAnimation);

        // Actualizar texto según progreso
        StatusText.Text = _progress switch
        {
            < 20 => "Initializing...",
            < 40 => "Loading modules...",
            < 60 => "Connecting to services...",
            < 80 => "Preparing workspace...",
            < 100 => "Almost ready...",
            _ => "Ready!"
        };

        // Al completar, hacer fade out y cerrar
        if (_progress >= 100)
        {
            // Stopping first keeps _progress from passing 100 and starting a second fade-out.
            _timer.Stop();
            
            var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(400));
            fadeOut.Completed += (s, args) =>
            {
                // DialogResult can only be set while the window is shown with ShowDialog, so Show
                // returns true.
                DialogResult = true;
                Close();
            };
            BeginAnimation(OpacityProperty, fadeOut);
        }
    }

    /// <summary>
    /// Muestra el splash de forma modal hasta que termina la animación.
    /// </summary>
    public static bool? Show()
    {
        var splash = new SplashScreen
        {
            Opacity = 0
        };
        return splash.ShowDialog();
    }
}
