/*
 * Provides the command-bar user interface used when the ribbon GUI setting is off. ImageResources
 * is a process-wide cache that loads icons from embedded resources, turns each into a 16x16
 * picture plus a black-and-white mask, and gives the same COM picture objects to every button that
 * asks by name. ExplorerHandlerButtons extends ExplorerHandler: after the base constructor hooks
 * the explorer events, it finds the built-in reply, reply-all and forward controls, then finds or
 * creates its own toolbar and menu popup, showing entries according to the add-in's
 * FullyFunctional and CanBindAccount flags. Its overrides enable or disable the reply controls for
 * each selection and swap sync icons, and each button click is handed to an action on the add-in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using DeployOutlookAddIn.Forms;
using Zaltavex.OutlookConnectorCore;
using Zaltavex.OutlookConnectorCore.Core;
using Zaltavex.OutlookConnectorCore.Requests;
using Zaltavex.GarviTra.Log;
using stdole;

namespace DeployOutlookAddIn
{
    /// <summary>
    /// Singleton cache of icons and button pictures keyed by resource file name; the cached COM
    /// pictures are shared between buttons, so SetImage avoids releasing them when it replaces a
    /// button's image.
    /// </summary>
    public class ImageResources
    {
        #region Members
        /// <summary>
        /// Icons by name, filled on first request and never removed.
        /// </summary>
        private Dictionary<string, System.Drawing.Icon> m_icons = new Dictionary<string, System.Drawing.Icon>();
        /// <summary>
        /// Picture and mask pairs by name, built from the icon cache on first request.
        /// </summary>
        private Dictionary<string, ButtonPictures> m_pictures = new Dictionary<string, ButtonPictures>();
        private readonly object m_locker = new object();

        /// <summary>
        /// Holds the picture and mask pair for one icon name; Dispose releases whichever of the two
        /// is a COM object and clears it.
        /// </summary>
        private class ButtonPictures:IDisposable
        {
            public IPictureDisp Mask { get; set; }
            public IPictureDisp Picture { get; set; }

            public void Dispose()
            {
                if (Mask != null && System.Runtime.InteropServices.Marshal.IsComObject(Mask))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Mask);
                    Mask = null;
                }

                if (Picture != null && System.Runtime.InteropServices.Marshal.IsComObject(Picture))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(Picture);
                    Picture = null;
                }
            }
        }
        #endregion Members

        #region Singleton
        /// <summary>
        /// The instance is built the first time Instance is read; the empty static constructor
        /// keeps the runtime from initializing the field earlier than that.
        /// </summary>
        private class Nested 
        { 
            static Nested() 
            {  
            } 
            internal static readonly ImageResources instance = new ImageResources(); 
        }

        private ImageResources() 
        {

        }

        public static ImageResources Instance 
        {  
            get
            {  
                return Nested.instance; 
            } 
        }
        #endregion Singleton

        /// <summary>
        /// Returns the cached icon for a name, or loads it from the embedded resource whose name is
        /// the resource prefix plus that file name, caching it for later calls.
        /// </summary>
        public System.Drawing.Icon RequestIcon(string name)
        {
            System.Drawing.Icon icon = null;
            if (m_icons.TryGetValue(name, out icon) == false)
            {
                icon = Zaltavex.GarviTra.Images.ImageHelper.GetIconFromResources("DeployOutlookAddIn.Resources." + name);
                m_icons.Add(name, icon);
            }

            return icon;
        }

        /// <summary>
        /// Builds the pair once per name: the icon is drawn into a 16x16, 8-bit ImageList, that
        /// image becomes the picture, and a clone of it is turned into the mask.
        /// </summary>
        private ButtonPictures RequestButtonPicture(string name)
        {
            ButtonPictures pict = null;
            if (m_pictures.TryGetValue(name, out pict) == false)
            {
                pict = new ButtonPictures();

                System.Drawing.Icon icon = this.RequestIcon(name);

                using (ImageList imageList = new ImageList())
                {
                    imageList.ColorDepth = ColorDepth.Depth8Bit;
                    imageList.ImageSize = new System.Drawing.Size(16, 16);

                    imageList.Images.Add(icon);

                    pict.Picture = ConvertImage.Convert(imageList.Images[0]);
                    System.Drawing.Color col;
                    // Each of the 256 pixels becomes white when it equals Color.Transparent or its
                    // Name is "0", and black otherwise, so the mask traces the visible shape of
                    // the icon.
                    using (System.Drawing.Bitmap maskBitmap = (System.Drawing.Bitmap)imageList.Images[0].Clone())
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int y = 0; y < 16; y++)
                            {
                                maskBitmap.SetPixel(x, y, ((col = maskBitmap.GetPixel(x, y)) == System.Drawing.Color.Transparent || col.Name == "0") ? System.Drawing.Color.White : System.Drawing.Color.Black);
                            }
                        }

                        pict.Mask = ConvertImage.Convert(maskBitmap);
                    }
                    // The pair is cached only after both picture and mask were converted; an
                    // exception before this point leaves nothing cached for that name.
                    m_pictures.Add(name, pict);
                }
            }

            return pict;
        }

        /// <summary>
        /// Checks by reference identity whether an object is a picture or mask already held in the
        /// cache.
        /// </summary>
        private bool IsCachedPicture(object picture)
        {
            foreach (ButtonPictures cached in m_pictures.Values)
            {
                if (ReferenceEquals(cached.Picture, picture) || ReferenceEquals(cached.Mask, picture))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the named icon on a button, first releasing the button's previous picture and mask
        /// unless they came from this cache.
        /// </summary>
        public void SetImage(Office.CommandBarButton button, string resName)
        {
            try
            {
                ImageResources.ButtonPictures pictures = this.RequestButtonPicture(resName);

                // FinalReleaseComObject is skipped for cached pictures because the same objects
                // may still be in use on other buttons.
                if (button.Picture != null && System.Runtime.InteropServices.Marshal.IsComObject(button.Picture) && !IsCachedPicture(button.Picture))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(button.Picture);
                }

                if (button.Mask != null && System.Runtime.InteropServices.Marshal.IsComObject(button.Mask) && !IsCachedPicture(button.Mask))
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(button.Mask);
                }

                button.Picture = pictures.Picture;
                button.Mask = pictures.Mask;
            }
            catch (Exception exp)
            {
                // On failure only the message is logged; the button keeps whatever image it had.
                Logger.Instance.WriteLog(LogLevel.Error, exp.Message);
            }
        }

        /// <summary>
        /// Derives from AxHost solely to reach its protected static GetIPictureDispFromPicture; the
        /// private constructor keeps it from being instantiated.
        /// </summary>
        public sealed class ConvertImage : AxHost
        {
            private ConvertImage() : base(null)
            {
            }

            public static IPictureDisp Convert(System.Drawing.Image image)
            {
                return (IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }
        }
    }
    public partial class ExplorerHandlerButtons : ExplorerHandler
    {
        /// <summary>
        /// Built-in controls found by ID in LocateButtons; each stays null when the lookup finds
        /// nothing or throws, which the reply button code checks for.
        /// </summary>
        private Office.CommandBarControl m_replyButton;
        private Office.CommandBarControl m_replyAllButton;
        private Office.CommandBarControl m_forwardButton;
        private Office.CommandBarButton m_btnGlobalContextLicense;
        private Office.CommandBarButton m_btnGlobalContextCreateProfile;
        private Office.CommandBarButton m_btnGlobalContextBindProfile;
        private Office.CommandBarButton m_btnGlobalContextServerRules;
        private Office.CommandBarButton m_btnGlobalContextForwarder;
        private Office.CommandBarButton m_btnGlobalContextServerResponder;
        private Office.CommandBarButton m_btnGlobalContextSettings;
        /// <summary>
        /// Toolbar buttons created only when the add-in is FullyFunctional; their icons are changed
        /// through ChangeItemSyncIcon and ChangeFolderSyncIcon.
        /// </summary>
        private Office.CommandBarButton m_btnSynchronize;
        private Office.CommandBarButton m_btnFolderSync;
        private Office.CommandBarButton m_btnSettings;
        private Office.CommandBarButton m_btnNotificationCenter;
        /// <summary>
        /// Toolbar holding the sync, folder sync, settings and notification center buttons.
        /// </summary>
        private Office.CommandBar m_toolBar = null;
        /// <summary>
        /// The explorer's command bar collection, captured in CreateButtons and used for both the
        /// toolbar and the menu bar.
        /// </summary>
        private Office.CommandBars m_cmdBars = null;

        #region Factory and ctor, dtor
        /// <summary>
        /// Controls are located before the add-in's own buttons are created; both steps catch and
        /// log their own failures, so construction still completes.
        /// </summary>
        public ExplorerHandlerButtons(Outlook.Explorer explorer, SyncerCore syncerCore, ThisAddIn addin, int id) :
            base(explorer, syncerCore, addin, id)
        {
            LocateButtons();
            CreateButtons();
        }
        #endregion Factory and ctor, dtor

        #region Button handling functions
        /// <summary>
        /// An active state shows the "_off" icon: passing true sets sync_off.ico and false restores
        /// sync.ico.
        /// </summary>
        public override void ChangeItemSyncIcon(bool active)
        {
            string resname = active ? "sync_off.ico" : "sync.ico";
            ImageResources.Instance.SetImage(m_btnSynchronize, resname);
        }

        public override void ChangeFolderSyncIcon(bool active)
        {
            string resname = active ? "sync_folder_off.ico" : "sync_folder.ico";
            ImageResources.Instance.SetImage(m_btnFolderSync, resname);
        }

        #endregion Button handling

        #region Adding Buttons

        /// <summary>
        /// The three controls are looked up by ID across all command bars; an exception leaves the
        /// remaining fields null and is logged.
        /// </summary>
        private void LocateButtons()
        {
            try
            {
                m_replyAllButton = m_explorer.CommandBars.FindControl(Type.Missing, 355, Type.Missing, Type.Missing);
                m_replyButton = m_explorer.CommandBars.FindControl(Type.Missing, 354, Type.Missing, Type.Missing);
                m_forwardButton = m_explorer.CommandBars.FindControl(Type.Missing, 356, Type.Missing, Type.Missing);
            }
            catch (Exception exp)
            {
                Logger.Instance.WriteException("Explorer handler", exp);
            }
        }

        /// <summary>
        /// The sync toolbar is created only when the add-in is FullyFunctional, while the menu
        /// popup is always created and decides item by item what to show.
        /// </summary>
        private void CreateButtons()
        {
            m_cmdBars = m_explorer.CommandBars;
            if (m_cmdBars != null)
            {
                if (m_addin.FullyFunctional)
                {
                    CreateSyncButtons();
                }

                CreateGlobalPopupsInMenu();
            }
        }

        /// <summary>
        /// Reuses a popup entry found under its localized caption, which SetupCommandBarPopupButton
        /// writes into Caption and Tag, so a later explorer finds the entries an earlier one made.
        /// </summary>
        private Office.CommandBarButton GetPopupBarButton(Office.CommandBarPopup popupBar, string buttonIdentifier)
        {
            Office.CommandBarButton button = null;
            try
            {
                button = (Office.CommandBarButton)popupBar.Controls[Setup.Core.Localizer.Instance.GetText(buttonIdentifier)];
            }
            catch (System.Exception)
            {
                // When the lookup throws, a new temporary button is appended after the last
                // existing control.
                button = (Office.CommandBarButton)popupBar.Controls.Add(Office.MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, popupBar.Controls.Count + 1, true);
            }
            return button;
        }

        /// <summary>
        /// Same lookup by localized caption as GetPopupBarButton, but a missing button is added at
        /// the default position without the temporary flag.
        /// </summary>
        private Office.CommandBarButton GetCommandBarButton(Office.CommandBar commandBar, string buttonIdentifier)
        {
            Office.CommandBarButton button = null;
            try
            {
                button = (Office.CommandBarButton)commandBar.Controls[Setup.Core.Localizer.Instance.GetText(buttonIdentifier)];
            }
            catch (System.Exception)
            {
                button = (Office.CommandBarButton)commandBar.Controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            return button;
        }

        /// <summary>
        /// Without an icon name the button shows the built-in face given by faceId.
        /// </summary>
        internal static void SetupCommandBarPopupButton(Office.CommandBarButton button, int faceId, bool beginGroup, string caption, Office._CommandBarButtonEvents_ClickEventHandler handler)
        {
            SetupCommandBarPopupButton(button, faceId, beginGroup, caption, handler, null);
        }

        /// <summary>
        /// Sets the button's style, caption, tag, group separator and visibility, then its image,
        /// and finally attaches the click handler.
        /// </summary>
        internal static void SetupCommandBarPopupButton(Office.CommandBarButton button, int faceId, bool beginGroup, string caption, Office._CommandBarButtonEvents_ClickEventHandler handler, string iconName)
        {
            button.Style = Office.MsoButtonStyle.msoButtonIconAndCaption;
            button.Caption = caption;
            // Tag receives the caption as well, so caption and tag always hold the same localized
            // text.
            button.Tag = caption;
            button.BeginGroup = beginGroup;
            button.Visible = true;
            // A custom icon takes precedence; faceId is then ignored, which is why the sync
            // buttons pass 0.
            if (iconName != null)
            {
                ImageResources.Instance.SetImage(button, iconName);
            }
            else
            {
                button.FaceId = faceId;
            }
            button.Click += handler;
        }

        /// <summary>
        /// Finds or creates the add-in toolbar and sets up its four buttons in order; any exception
        /// is logged, leaving the buttons set up so far in place.
        /// </summary>
        private void CreateSyncButtons()
        {
            try
            {
                m_toolBar = GetCommandBar(m_cmdBars, "ZaltaVex Outlook Sync");

                m_btnSynchronize = GetCommandBarButton(m_toolBar, "RIBBON_SYNCHRONIZE");
                SetupCommandBarPopupButton(m_btnSynchronize, 0, false, Setup.Core.Localizer.Instance.GetText("RIBBON_SYNCHRONIZE"), OnBtnSynchronizeClick, "sync.ico");

                m_btnFolderSync = GetCommandBarButton(m_toolBar, "RIBBON_FOLDER_SYNC");
                SetupCommandBarPopupButton(m_btnFolderSync, 0, false, Setup.Core.Localizer.Instance.GetText("RIBBON_FOLDER_SYNC"), OnBtnFolderSyncClick, "sync_folder.ico");

                m_btnSettings = GetCommandBarButton(m_toolBar, "RIBBON_SETTINGS");
                // Settings starts a new group, separating it from the two sync buttons.
                SetupCommandBarPopupButton(m_btnSettings, 548, true, Setup.Core.Localizer.Instance.GetText("RIBBON_SETTINGS"), OnBtnSettingsClick);

                m_btnNotificationCenter = GetCommandBarButton(m_toolBar, "RIBBON_NOTIFICATION_CENTER");
                SetupCommandBarPopupButton(m_btnNotificationCenter, 22, false, Setup.Core.Localizer.Instance.GetText("RIBBON_NOTIFICATION_CENTER"), OnBtnNotificationCenterClick);

                // The toolbar is made visible only after all four buttons were set up without an
                // exception.
                m_toolBar.Visible = true;
            }
            catch (Exception exp)
            {
                Logger.Instance.WriteException("Explorer handler, sync buttons", exp);
            }
        }

        /// <summary>
        /// Finds or creates the add-in popup on the menu bar and fills it according to the add-in
        /// flags. For example, with CanBindAccount set and FullyFunctional unset, only the new
        /// profile and bind profile entries are added.
        /// </summary>
        private void CreateGlobalPopupsInMenu()
        {
            try
            {
                Office.CommandBar menuBar = GetCommandBar(m_cmdBars, "Menu Bar");
                string caption = Setup.Core.Localizer.Instance.GetText("RIBBON_MAIN");
                Office.CommandBarPopup popup = null;
                try
                {
                    popup = (Office.CommandBarPopup)menuBar.Controls[caption];
                }
                catch (System.Exception)
                {
                    // A missing popup is appended as a temporary control after the menu bar's last
                    // control.
                    popup = (Office.CommandBarPopup)menuBar.Controls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, menuBar.Controls.Count + 1, true);
                }
                // Caption and tag are written even on a reused popup, so it carries the current
                // localized text.
                popup.Caption = caption;
                popup.Tag = caption;
                popup.Visible = true;

                // Rules, forwarder and responder entries need a fully functional add-in.
                if (m_addin.FullyFunctional)
                {
                    m_btnGlobalContextServerRules = GetPopupBarButton(popup, "RIBBON_RULES");
                    SetupCommandBarPopupButton(m_btnGlobalContextServerRules, 2174, false, Setup.Core.Localizer.Instance.GetText("RIBBON_RULES"), OnBtnGlobalContextServerRulesClick);

                    m_btnGlobalContextForwarder = GetPopupBarButton(popup, "RIBBON_FORWARDER");
                    SetupCommandBarPopupButton(m_btnGlobalContextForwarder, 356, false, Setup.Core.Localizer.Instance.GetText("RIBBON_FORWARDER"), OnBtnGlobalContextForwarderClick);

                    m_btnGlobalContextServerResponder = GetPopupBarButton(popup, "RIBBON_RESPONDER");
                    SetupCommandBarPopupButton(m_btnGlobalContextServerResponder, 354, false, Setup.Core.Localizer.Instance.GetText("RIBBON_RESPONDER"), OnBtnGlobalContextServerResponderClick);
                }

                // New profile is offered in either mode and starts a separator group.
                if (m_addin.FullyFunctional || m_addin.CanBindAccount)
                {
                    m_btnGlobalContextCreateProfile = GetPopupBarButton(popup, "RIBBON_NEW_PROFILE");
                    SetupCommandBarPopupButton(m_btnGlobalContextCreateProfile, 18, true, Setup.Core.Localizer.Instance.GetText("RIBBON_NEW_PROFILE"), OnBtnGlobalContextCreateProfileClick);
                }

                // Bind profile appears only when the add-in can bind an account.
                if (m_addin.CanBindAccount)
                {
                    m_btnGlobalContextBindProfile = GetPopupBarButton(popup, "RIBBON_BIND_PROFILE");
                    SetupCommandBarPopupButton(m_btnGlobalContextBindProfile, 2308, false, Setup.Core.Localizer.Instance.GetText("RIBBON_BIND_PROFILE"), OnBtnGlobalContextBindProfileClick);
                }

                // License and settings need a fully functional add-in and are set up last.
                if (m_addin.FullyFunctional)
                {
                    m_btnGlobalContextLicense = GetPopupBarButton(popup, "RIBBON_LICENSE");
                    SetupCommandBarPopupButton(m_btnGlobalContextLicense, 225, false, Setup.Core.Localizer.Instance.GetText("RIBBON_LICENSE"), OnBtnGlobalContextLicenseClick);

                    m_btnGlobalContextSettings = GetPopupBarButton(popup, "RIBBON_SETTINGS");
                    SetupCommandBarPopupButton(m_btnGlobalContextSettings, 548, false, Setup.Core.Localizer.Instance.GetText("RIBBON_SETTINGS"), OnBtnGlobalContextSettingsClick);
                }
            }
            catch (Exception exp)
            {
                Logger.Instance.WriteException("Explorer handler, global popup", exp);
            }
        }

        /// <summary>
        /// Returns the named command bar, or creates it at the top when the name lookup throws; the
        /// new bar is not a menu bar and is temporary.
        /// </summary>
        private Office.CommandBar GetCommandBar(Office.CommandBars bars, string name)
        {
            Office.CommandBar result = null;
            try
            {
                Logger.Instance.WriteLog(string.Format("Trying to get command bar {0}", name));
                result = bars[name];
                Logger.Instance.WriteLog(string.Format("Command bar {0} loaded", name));
            }
            catch (Exception)
            {
                Logger.Instance.WriteLog(string.Format("Command bar {0} is not present, creating new one", name));
                result = bars.Add(name, Office.MsoBarPosition.msoBarTop, false, true);
                Logger.Instance.WriteLog(string.Format("Command bar {0} created", name));
            }

            return result;
        }
        #endregion Adding Buttons

        #region Reply buttons
        /// <summary>
        /// Enables whichever of the three reply controls were found; used when the current folder
        /// is not handled by this add-in.
        /// </summary>
        protected override void ShowReplyButtons()
        {
            if (m_forwardButton != null)
                m_forwardButton.Enabled = true;
            if (m_replyAllButton != null)
                m_replyAllButton.Enabled = true;
            if (m_replyButton != null)
                m_replyButton.Enabled = true;
        }

        /// <summary>
        /// Updates the reply controls for a selection in this add-in's folders; nothing happens
        /// unless all three controls were found and the selection is not null.
        /// </summary>
        protected override void ShowHideReplyButtons(Outlook.Selection selection)
        {
            try
            {
                if (m_addin.CurrentFolderIsOutbox(m_explorer) == false)
                {
                    if (m_forwardButton != null && m_replyAllButton != null && m_replyButton != null)
                    {
                        if (selection != null)
                        {
                            Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Testing download state of Selected items"));

                            // Undownloaded items or an empty selection disable all three controls.
                            // One downloaded item enables all three; for example, three downloaded
                            // mails enable only forward.
                            if (ExplorerHandler.EverythingFullyDownloaded(selection, m_syncerCore) == false || selection.Count == 0)
                            {
                                m_forwardButton.Enabled = false;
                                m_replyAllButton.Enabled = false;
                                m_replyButton.Enabled = false;
                            }
                            else if (selection.Count == 1)
                            {
                                m_forwardButton.Enabled = true;
                                m_replyAllButton.Enabled = true;
                                m_replyButton.Enabled = true;
                            }
                            else
                            {
                                m_forwardButton.Enabled = true;
                                m_replyAllButton.Enabled = false;
                                m_replyButton.Enabled = false;
                            }
                        }
                    }
                }
                else
                {
                    // In the Outbox no button state is changed here.
                    Logger.Instance.WriteLog(LogLevel.Debug, string.Format("Current folder is outbox so now buttons are hidden"));
                }
            }
            catch (Exception exp)
            {
                // Exceptions are logged and the controls keep their previous state.
                Logger.Instance.WriteLog(LogLevel.Error, string.Format("Exception occured: {0}", exp.Message));
            }
        }

        #endregion Reply buttons

        #region Button events
        /// <summary>
        /// Each handler passes the click straight to the matching action on the add-in.
        /// </summary>
        private void OnBtnGlobalContextLicenseClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionOpenLicenseDialog();
        }

        private void OnBtnGlobalContextCreateProfileClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionCreateProfileRequested();
        }

        private void OnBtnGlobalContextBindProfileClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionBindProfileRequested();
        }

        private void OnBtnGlobalContextServerRulesClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionOpenRulesDialog();
        }

        private void OnBtnGlobalContextForwarderClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionOpenForwarderDialog();
        }

        private void OnBtnGlobalContextServerResponderClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionOpenResponderDialog();
        }

        /// <summary>
        /// The menu settings entry and the toolbar settings button open the same dialog.
        /// </summary>
        private void OnBtnGlobalContextSettingsClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionShowSettingsDialog();
        }

        private void OnBtnSynchronizeClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Only this action receives the explorer, so it can act on this window.
            m_addin.ActionSynchronizationRequested(m_explorer);
        }
        
        private void OnBtnFolderSyncClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionFolderSyncRequested();
        }

        private void OnBtnSettingsClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ActionShowSettingsDialog();
        }

        private void OnBtnNotificationCenterClick(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            m_addin.ShowNotificationCenter();
        }
        #endregion Buton events
    }
}
