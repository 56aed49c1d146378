/*
 * Stores the main window's position, size and state in a "MainWindowSettings" section of the user
 * configuration, reaching the configuration services through the main window's Unity container.
 * Reload loads or creates the section and its five integer settings, then fills Position and
 * State. Save writes those properties back and persists them. Save writes nothing until Reload has
 * obtained the settings, so Reload has to run first.
 */
using CalneVio.Services.Configuration;

namespace CalneVio.Shell.ViewModel
{
  using System.Windows;
  using System.Windows.Interop;
  using Unity;
  using CalneVio.Shell.Views;

  public class WindowSettings
  {
    /// <summary>
    ///   This is the main window
    /// </summary>
    private Window _window;

    private ConfigurationService _configurationService;

    private ConfigurationManager _configurationManager;

    private ConfigurationSection _mainWindowSettingsSection;

    private ConfigurationSetting _positionLeft;

    private ConfigurationSetting _positionTop;

    private ConfigurationSetting _positionWidth;

    private ConfigurationSetting _positionHeight;

    private ConfigurationSetting _state;

    public WindowSettings( Window window )
    {
      _window = window;
      // The window passed in must be a MainWindow, since the cast is the only way the container is
      // reached.
      _configurationService = ((MainWindow)_window).UnityContainer.Resolve<ConfigurationService>();
      _configurationManager = ((MainWindow)_window).UnityContainer.Resolve<ConfigurationManager>();
    }

    public Rect Position { get; set; }

    public WindowState State { get; set; }

    /// <summary>
    /// Loads the main window position, size and state from the user configuration.
    /// </summary>
    public void Reload()
    {
      _mainWindowSettingsSection = _configurationManager.LoadOrCreateConfigurationSection( _configurationManager.UserConfiguration, "MainWindowSettings" );
      if( _mainWindowSettingsSection != null )
      {
        _positionLeft = _configurationManager.LoadOrCreateConfigurationSetting<int>( _mainWindowSettingsSection, "left", 0 );
        _positionTop = _configurationManager.LoadOrCreateConfigurationSetting<int>( _mainWindowSettingsSection, "top", 0 );
        _positionWidth = _configurationManager.LoadOrCreateConfigurationSetting<int>( _mainWindowSettingsSection, "width", 0 );
        _positionHeight = _configurationManager.LoadOrCreateConfigurationSetting<int>( _mainWindowSettingsSection, "height", 0 );
        _state = _configurationManager.LoadOrCreateConfigurationSetting<int>( _mainWindowSettingsSection, "state", 0 );

        var left = _positionLeft.GetValue( 0.0 );
        var top = _positionTop.GetValue( 0.0 );
        var width = _positionWidth.GetValue( 0.0 );
        var height = _positionHeight.GetValue( 0.0 );

        // All four values at zero is how Save records an empty position, so they read back as
        // Rect.Empty rather than as a zero-size rectangle at the origin.
        if( left == 0.0 && top == 0.0 && width == 0.0 && height == 0.0 )
        {
          Position = Rect.Empty;
        }
        else if( left > SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth ||
                 left + width < SystemParameters.VirtualScreenLeft || top > SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight ||
                 top + height < SystemParameters.VirtualScreenTop )
        {
          // The stored rectangle lies wholly outside the virtual screen. For example, with a
          // virtual screen from 0 to 1920 wide, a stored left of 3000 is beyond the right edge, so
          // no position is restored.
          Position = Rect.Empty;
        }
        else
        {
          Position = new Rect( left, top, width, height );
        }
        // The state is kept as the integer value of WindowState, so the default 0 reads back as
        // Normal.
        State = (WindowState)_state.GetValue( 0 );
      }
      else
      {
        Position = Rect.Empty;
        State = WindowState.Normal;
      }
    }

    public void Save()
    {
      LogService.Logger.InfoFormat( "Save the Desktop main window position." );
      // These settings stay null until Reload has found the section, and in that case nothing is
      // written.
      if( _positionLeft != null && _positionTop != null && _positionWidth != null && _positionHeight != null && _state != null )
      {
        // An empty position is written as four zeros, which Reload maps back to Rect.Empty.
        if( Position == Rect.Empty )
        {
          _positionLeft.SetValue( 0.0 );
          _positionTop.SetValue( 0.0 );
          _positionWidth.SetValue( 0.0 );
          _positionHeight.SetValue( 0.0 );
        }
        else
        {
          _positionLeft.SetValue( Position.Left );
          _positionTop.SetValue( Position.Top );
          _positionWidth.SetValue( Position.Width );
          _positionHeight.SetValue( Position.Height );
        }
        _state.SetValue( (int)State );
        _configurationManager.Commit();
        _configurationService.SaveConfiguration();
      }
    }
  }
}
