/*
 * Wizard page that collects an Outlook profile name, email address, display name and a
 * groupware-only flag, and keeps them on the shared Installer singleton. Init copies the stored
 * values into the controls. CaptureSettings writes the edited values back before the page moves
 * forward in Next or back in SkipBack. ValidatePage checks the fields only while
 * Installer.CreateOutlookProfile is set. That flag is cleared by the "do not create" check box and
 * forced on by Init in new-profile mode.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Setup.Core;


namespace Setup.Forms.WizardPages
{
  public class PageProfile : Base.Page
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.CheckBox cbOutlookProfile;
    private System.Windows.Forms.Label lbProfileName;
    private System.Windows.Forms.Label lbEmailAddress;
    private System.Windows.Forms.Label lbDisplayName;
    private Setup.Controls.CustomTextBox tbProfileName;
    private Setup.Controls.CustomTextBox tbEmailAddress;
    private Setup.Controls.CustomTextBox tbDisplayName;
    private System.Windows.Forms.CheckBox cbGroupwareOnlyProfile;
    public PageProfile()
    {
      InitializeComponent();
      m_caption = "Outlook Profile ...";
      // Gives the profile name box the initial focus, matching its tab index of 0.
      tbProfileName.Select();
    }


    /// <summary>
    /// Wants to move to next page
    /// </summary>
    public override void Next()
    {
      // Stores the current field values on the Installer before routing, so the next page sees
      // them.
      CaptureSettings();

      // With the opt-out box checked, no profile is created, so the credentials page is skipped
      // and the folder page comes next.
      if ( !cbOutlookProfile.Checked )
        PageManager.Instance.SetCurrentPage( PageManager.Pages.Credentials );
      else
        PageManager.Instance.SetCurrentPage( PageManager.Pages.Folder );
    }

    public override bool ValidatePage()
    {
      // Errors accumulate rather than returning early, so every bad field shows its own message in
      // one pass.
      bool ret = true;

      // When profile creation is switched off, no field is checked and the page always passes.
      if ( Installer.Instance.CreateOutlookProfile )
      {
        if ( string.IsNullOrEmpty( tbDisplayName.Text ) )
        {
          tbDisplayName.ShowError( Localizer.Instance.GetText( "EMPTY_VALUE" ) );
          ret = false;
        }

        // The empty check comes first, so an empty address gets only the empty-value message and
        // never reaches the pattern match.
        if ( string.IsNullOrEmpty( tbEmailAddress.Text ) )
        {
          tbEmailAddress.ShowError( Localizer.Instance.GetText( "EMPTY_VALUE" ) );
          ret = false;
        }
        else if ( !RgxEmail.IsMatch( tbEmailAddress.Text ) )
        {
          tbEmailAddress.ShowError( Localizer.Instance.GetText( "INVALID_EMAIL" ) );
          ret = false;
        }

        // The profile name checks are chained: empty, then already existing, then invalid
        // characters. Only the first failing check is reported.
        if ( string.IsNullOrEmpty( tbProfileName.Text ) )
        {
          tbProfileName.ShowError( Localizer.Instance.GetText( "EMPTY_VALUE" ) );
          ret = false;
        }
        else if ( Profile.ProfileExists( tbProfileName.Text ) )
        {
          tbProfileName.ShowError( Localizer.Instance.GetText( "PROFILE_ALREADYEXISTS" ) );
          ret = false;
        }
        else if ( !Tools.CheckProfileChars( tbProfileName.Text ) )
        {
          tbProfileName.ShowError( Localizer.Instance.GetText( "PROFILE_INVALIDCHARS" ) );
          ret = false;
        }
      }

      return ret;
    }

    public override bool SkipBack()
    {
      // Saves the edits before going back, so returning to this page later shows them again.
      CaptureSettings();
      return base.SkipBack();
    }

    public override void Localize()
    {
      m_caption = Dots( Localizer.Instance.GetText( "PP_CAPTION" ) );
      lbProfileName.Text = Colon( Localizer.Instance.GetText( "PP_PROFILE_NAME" ) );
      lbEmailAddress.Text = Colon( Localizer.Instance.GetText( "PP_EMAIL_ADDRESS" ) );
      lbDisplayName.Text = Colon( Localizer.Instance.GetText( "PP_DISPLAY_NAME" ) );
      lbProfileName.Text = Colon( Localizer.Instance.GetText( "PP_PROFILE_NAME" ) );
      cbOutlookProfile.Text = Localizer.Instance.GetText( "PP_DO_NOT_CREATE_PROFILE" );
      cbGroupwareOnlyProfile.Text = Localizer.Instance.GetText( "PP_GW_ONLY_PROFILE" );
    }

    public override void Init()
    {
      base.Init();

      Installer.Initialization init = Installer.Instance.InitializeAs;
      // In new-profile mode the opt-out box stays hidden and creation is forced on, so validation
      // always runs.
      if ( init == Installer.Initialization.NewProfile )
      {
        cbOutlookProfile.Visible = false;
        Installer.Instance.CreateOutlookProfile = true;
      }

      // Fills the controls from the Installer, which also restores values saved by an earlier
      // CaptureSettings.
      tbProfileName.Text = Installer.Instance.OutlookProfile;
      tbEmailAddress.Text = Installer.Instance.EmailAddress;
      tbDisplayName.Text = Installer.Instance.DisplayName;
      cbGroupwareOnlyProfile.Checked = Installer.Instance.GroupwareOnlyProfile;
    }

    /// <summary>
    /// Checking the box disables every input and clears CreateOutlookProfile; unchecking re-enables
    /// them and sets it again.
    /// </summary>
    private void OnCbOutlookProfileCheckedChanged( object sender, System.EventArgs e )
    {
      tbProfileName.Enabled = !cbOutlookProfile.Checked;
      tbEmailAddress.Enabled = !cbOutlookProfile.Checked;
      tbDisplayName.Enabled = !cbOutlookProfile.Checked;
      cbGroupwareOnlyProfile.Enabled = !cbOutlookProfile.Checked;
      Installer.Instance.CreateOutlookProfile = !cbOutlookProfile.Checked;
    }


    private void CaptureSettings()
    {
      // Only spaces, CR, LF and tabs are trimmed from both ends, so " Work\t" is stored as "Work".
      Installer.Instance.OutlookProfile = tbProfileName.Text.Trim( new char[] { ' ', '\r', '\n', '\t' } );
      Installer.Instance.EmailAddress = tbEmailAddress.Text.Trim( new char[] { ' ', '\r', '\n', '\t' } );
      Installer.Instance.DisplayName = tbDisplayName.Text.Trim( new char[] { ' ', '\r', '\n', '\t' } );
      Installer.Instance.GroupwareOnlyProfile = cbGroupwareOnlyProfile.Checked;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      // Only managed components are released here, and only when called from Dispose rather than a
      // finalizer.
      if ( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      cbOutlookProfile = new System.Windows.Forms.CheckBox();
      lbProfileName = new System.Windows.Forms.Label();
      tbProfileName = new Setup.Controls.CustomTextBox();
      lbEmailAddress = new System.Windows.Forms.Label();
      tbEmailAddress = new Setup.Controls.CustomTextBox();
      lbDisplayName = new System.Windows.Forms.Label();
      tbDisplayName = new Setup.Controls.CustomTextBox();
      cbGroupwareOnlyProfile = new System.Windows.Forms.CheckBox();
      tableLayoutPanel1.SuspendLayout();
      tableLayoutPanel2.SuspendLayout();
      SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      tableLayoutPanel1.ColumnCount = 1;
      tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      tableLayoutPanel1.Controls.Add( tableLayoutPanel2, 0, 9 );
      tableLayoutPanel1.Controls.Add( lbProfileName, 0, 1 );
      tableLayoutPanel1.Controls.Add( tbProfileName, 0, 2 );
      tableLayoutPanel1.Controls.Add( lbEmailAddress, 0, 4 );
      tableLayoutPanel1.Controls.Add( tbEmailAddress, 0, 5 );
      tableLayoutPanel1.Controls.Add( lbDisplayName, 0, 6 );
      tableLayoutPanel1.Controls.Add( tbDisplayName, 0, 7 );
      tableLayoutPanel1.Controls.Add( cbGroupwareOnlyProfile, 0, 3 );
      tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
      tableLayoutPanel1.Name = "tableLayoutPanel1";
      tableLayoutPanel1.RowCount = 10;
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 50F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 30F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 30F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 30F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 20F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 30F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 50F ) );
      tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 50F ) );
      tableLayoutPanel1.Size = new System.Drawing.Size( 392, 338 );
      tableLayoutPanel1.TabIndex = 0;
      // 
      // tableLayoutPanel2
      // 
      tableLayoutPanel2.ColumnCount = 2;
      tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Absolute, 240F ) );
      tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      tableLayoutPanel2.Controls.Add( cbOutlookProfile, 0, 0 );
      tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      tableLayoutPanel2.Location = new System.Drawing.Point( 3, 291 );
      tableLayoutPanel2.Name = "tableLayoutPanel2";
      tableLayoutPanel2.RowCount = 1;
      tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
      tableLayoutPanel2.Size = new System.Drawing.Size( 386, 44 );
      tableLayoutPanel2.TabIndex = 0;
      // 
      // cbOutlookProfile
      // 
      cbOutlookProfile.AutoSize = true;
      cbOutlookProfile.Location = new System.Drawing.Point( 3, 3 );
      cbOutlookProfile.Name = "cbOutlookProfile";
      cbOutlookProfile.Size = new System.Drawing.Size( 163, 17 );
      cbOutlookProfile.TabIndex = 3;
      cbOutlookProfile.Text = "Do not create Outlook Profile";
      cbOutlookProfile.UseVisualStyleBackColor = true;
      cbOutlookProfile.Visible = false;
      cbOutlookProfile.CheckedChanged += new System.EventHandler( OnCbOutlookProfileCheckedChanged );
      // 
      // lbProfileName
      // 
      lbProfileName.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      lbProfileName.AutoSize = true;
      lbProfileName.Location = new System.Drawing.Point( 3, 61 );
      lbProfileName.Name = "lbProfileName";
      lbProfileName.Size = new System.Drawing.Size( 68, 13 );
      lbProfileName.TabIndex = 1;
      lbProfileName.Text = "Profile name:";
      // 
      // tbProfileName
      // 
      tbProfileName.Dock = System.Windows.Forms.DockStyle.Top;
      tbProfileName.Location = new System.Drawing.Point( 3, 77 );
      tbProfileName.Name = "tbProfileName";
      tbProfileName.Size = new System.Drawing.Size( 386, 20 );
      tbProfileName.TabIndex = 0;
      // 
      // lbEmailAddress
      // 
      lbEmailAddress.AutoSize = true;
      lbEmailAddress.Location = new System.Drawing.Point( 3, 137 );
      lbEmailAddress.Margin = new System.Windows.Forms.Padding( 3 );
      lbEmailAddress.Name = "lbEmailAddress";
      lbEmailAddress.Size = new System.Drawing.Size( 75, 13 );
      lbEmailAddress.TabIndex = 3;
      lbEmailAddress.Text = "Email address:";
      // 
      // tbEmailAddress
      // 
      tbEmailAddress.Dock = System.Windows.Forms.DockStyle.Top;
      tbEmailAddress.Location = new System.Drawing.Point( 3, 157 );
      tbEmailAddress.Name = "tbEmailAddress";
      tbEmailAddress.Size = new System.Drawing.Size( 386, 20 );
      tbEmailAddress.TabIndex = 1;
      // 
      // lbDisplayName
      // 
      lbDisplayName.AutoSize = true;
      lbDisplayName.Location = new System.Drawing.Point( 3, 187 );
      lbDisplayName.Margin = new System.Windows.Forms.Padding( 3 );
      lbDisplayName.Name = "lbDisplayName";
      lbDisplayName.Size = new System.Drawing.Size( 73, 13 );
      lbDisplayName.TabIndex = 4;
      lbDisplayName.Text = "Display name:";
      // 
      // tbDisplayName
      // 
      tbDisplayName.Dock = System.Windows.Forms.DockStyle.Top;
      tbDisplayName.Location = new System.Drawing.Point( 3, 207 );
      tbDisplayName.Name = "tbDisplayName";
      tbDisplayName.Size = new System.Drawing.Size( 386, 20 );
      tbDisplayName.TabIndex = 2;
      // 
      // cbGroupwareOnlyProfile
      // 
      cbGroupwareOnlyProfile.AutoSize = true;
      cbGroupwareOnlyProfile.Location = new System.Drawing.Point( 3, 107 );
      cbGroupwareOnlyProfile.Name = "cbGroupwareOnlyProfile";
      cbGroupwareOnlyProfile.Size = new System.Drawing.Size( 80, 17 );
      cbGroupwareOnlyProfile.TabIndex = 5;
      cbGroupwareOnlyProfile.Text = "checkBox1";
      cbGroupwareOnlyProfile.UseVisualStyleBackColor = true;
      // 
      // PageProfile
      // 
      AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      Controls.Add( tableLayoutPanel1 );
      Name = "PageProfile";
      Size = new System.Drawing.Size( 392, 338 );
      tableLayoutPanel1.ResumeLayout( false );
      tableLayoutPanel1.PerformLayout();
      tableLayoutPanel2.ResumeLayout( false );
      tableLayoutPanel2.PerformLayout();
      ResumeLayout( false );

    }

    #endregion
  }
}
