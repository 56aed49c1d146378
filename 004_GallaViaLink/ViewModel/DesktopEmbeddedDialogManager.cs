namespace CalneVio.Shell.ViewModel
{
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.Linq;
  using CalneVio.Common.Dialogs;
  using CalneVio.Common.ViewModel;

  /// <summary>
  /// a class to manage all of the diaglos to show
  /// </summary>
  public class DesktopEmbeddedDialogManager
  {
    /// <summary>
    /// The view-models of the embedded dialogs to show.
    /// </summary>
    private readonly ObservableCollection<EmbeddedContentViewModel> _dialogCollection;

    /// <summary>
    /// a list of dialog obsevable collection to find out if they are removed.
    /// </summary>
    private readonly List<ObservableCollection<DesktopEmbeddedViewModelBase>> _listCollections;

    /// <summary>
    /// The dialog collection.
    /// </summary>
    public ObservableCollection<EmbeddedContentViewModel> DialogCollection
    {
      get
      {
        return _dialogCollection;
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DesktopEmbeddedDialogManager()
    {
      _dialogCollection = new ObservableCollection<EmbeddedContentViewModel>();
      _listCollections = new List<ObservableCollection<DesktopEmbeddedViewModelBase>>();
    }

    /// <summary>
    /// Subscribes before wrapping the dialogs already in the collection, then recomputes which
    /// wrapper is topmost.
    /// </summary>
    public void AddDialogCollection( ObservableCollection<DesktopEmbeddedViewModelBase> collection )
    {
      _listCollections.Add( collection );
      collection.CollectionChanged += OnMonitoredDeviceCollectionChanged;
      foreach( var dcvm in collection )
      {
        _dialogCollection.Add( new EmbeddedContentViewModel( dcvm ) );
      }
      UpdateTopmost();
    }

    public void RemoveDialogCollection( ObservableCollection<DesktopEmbeddedViewModelBase> collection )
    {
      // Unknown collections are ignored. Each dialog loses its wrapper, matched by Content
      // equality; dialogs without a wrapper are skipped.
      if( !_listCollections.Contains( collection ) )
      {
        return;
      }
      _listCollections.Remove( collection );
      foreach( var dcvm in collection )
      {
        var ecvm = _dialogCollection.FirstOrDefault( ecvm1 => ecvm1.Content.Equals( dcvm ) );
        if( ecvm != null )
        {
          _dialogCollection.Remove( ecvm );
        }
      }
      collection.CollectionChanged -= OnMonitoredDeviceCollectionChanged;
      UpdateTopmost();
    }

    /// <summary>
    /// Updates the view-model collection when a monitored dialog collection changes.
    /// </summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="args">The event arguments.</param>
    public void OnMonitoredDeviceCollectionChanged( object sender, NotifyCollectionChangedEventArgs args )
    {
      // Replace falls into both branches: wrappers for the new items are appended first, then the
      // wrappers of the old items are removed.
      if( args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace )
      {
        foreach( var objViewModel in args.NewItems )
        {
          _dialogCollection.Add( new EmbeddedContentViewModel( objViewModel as DesktopEmbeddedViewModelBase ) );
        }
      }
      if( args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace )
      {
        foreach( var objViewModel in args.OldItems )
        {
          var ecvm = _dialogCollection.FirstOrDefault( ecvm1 => ecvm1.Content.Equals( objViewModel ) );
          if( ecvm != null )
          {
            _dialogCollection.Remove( ecvm );
          }
        }
      }
      else if( args.Action == NotifyCollectionChangedAction.Reset )
      {
        // a cleared collection: the dialogs that no monitored collection holds any more go
        foreach( var ecvm in _dialogCollection.Where( ecvm1 => !_listCollections.Any( c => c.Contains( ecvm1.Content ) ) ).ToList() )
        {
          _dialogCollection.Remove( ecvm );
        }
      }
      // Runs for every action, including Move, which otherwise changes nothing here.
      UpdateTopmost();
    }

    /// <summary>
    /// The last wrapper in the collection is the topmost one, and every other wrapper has IsTopMost
    /// cleared. An empty collection leaves all flags unchanged.
    /// </summary>
    private void UpdateTopmost()
    {
      if( _dialogCollection.Count == 0 )
        return;
      var ecvm1 = _dialogCollection.Last();
      if( ecvm1 == null ) return;
      foreach( var ecvm in _dialogCollection )
      {
        ecvm.IsTopMost = ecvm1.Equals( ecvm );
      }
    }
  }
}
