using Zaltavex.OutlookConnectorDefs.Interfaces.Core;

namespace Zaltavex.OutlookConnectorDefs.Services
{
  /// <summary>
  ///Desing pattern Singleton.
  ///This class does not needs to be explicitly instatiated, while on first call it calls his own constructor.
  /// </summary>
  public class ServiceProvider
  {
    #region Singleton
    /// <summary>
    /// Instance is built the first time Nested is used; the static constructor runs once, even with
    /// concurrent callers.
    /// </summary>
    private class Nested
    {
      internal static readonly ServiceProvider instance;
      /// <summary>
      /// Static constructor needed for thread-safe
      /// </summary>
      static Nested()
      {
        instance = new ServiceProvider();
      }
    }
    /// <summary>
    /// Private constructor to restrict any instances to be create
    /// </summary>
    private ServiceProvider()
    {
    }
    /// <summary>
    /// Only method available to becace an instance
    /// </summary>
    public static ServiceProvider Instance { get { return Nested.instance; } }
    #endregion

    public ILoader GuiProvider
    {
      get;
      private set;
    }

    /// <summary>
    /// GuiProvider stays null until this is called; a later call replaces it.
    /// </summary>
    public void Initialize(ILoader gui)
    {
      GuiProvider = gui;
    }
  }
}
